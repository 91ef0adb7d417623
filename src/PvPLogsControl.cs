/*
 * Keeps a short stack of battle-feed lines: each AddLog clones the prefab, gives it fadeOut data,
 * and registers a callback that drops the line once it has faded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bellanor
{
    public class PvPLogsControl : Control
    {
        public RectTransform logsContent;
        public PvPLogControl PvPLogPrefab;
        public int maxLog = 4;
        private List<PvPLogControl> pvpLogsList = new List<PvPLogControl>();

        protected override void Start()
        {
            base.Start();

            if(WindowManager.instance.shouldHandleNotch)
            {
                WindowManager.instance.HandleNotchAnchorPos(45, 0, rectTransform);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void AddLog(PvPHero hero, PvPHeroView.FightStance stance, object data)
        {
            // Only the surplus past maxLog fades, oldest first; with maxLog 4 and six lines, the
            // first two fade and stay listed until OnFadedOut removes them.
            if (pvpLogsList.Count > maxLog)
            {
                foreach (var log in pvpLogsList.GetRange(0, pvpLogsList.Count - maxLog))
                {
                    log.LogFadeOut();
                }
            }

            var pvpLog = Clone(PvPLogPrefab, true);
            // Battle type with fadeOut set, so each line runs its hold-and-fade timer.
            pvpLog.data = new PvPLogControl.PvPLogData(hero, PvPLogControl.Type.Battle, stance, data, true, OnFadedOut);
            pvpLog.SetParent(logsContent);
            pvpLogsList.Add(pvpLog);
        }
        
        private void OnFadedOut(PvPLogControl lControl)
        {
            pvpLogsList.Remove(lControl);
        }
    }
}
