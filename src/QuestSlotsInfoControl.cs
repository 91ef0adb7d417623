/*
 * Shows the summed remaining time of the user's running quests and offers a button that finishes
 * all of them for gems with one command. The filtered quest list is cached, dropped on any quest
 * list child change, and rebuilt on the next read. Update recomputes the total every frame. The
 * info button opens a speed-up dialog whose Instant result sends FinishAllQuests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Bellanor
{
    public class QuestSlotsInfoControl : Control
    {
        public TextMeshProUGUI timeLeft;
        public ButtonController infoButton;
        public PaySpeedUpControl speedUpPrefab;

        private List<Quest> _quests;

        private List<Quest> quests
        {
            get
            {
                if (_quests == null)
                    _quests = Game.instance.user.Quests.Where(x => !string.IsNullOrEmpty(x.Uid) && !x.Locked && x.State != "done").ToList();
                return _quests;
            }
        }

        protected override void Start()
        {
            base.Start();
            // The control starts hidden, and Update does not run while its object is inactive.
            gameObject.SetActive(false);
            infoButton.onClick.AddListener(OnInfo);
            Game.instance.user.Quests.onChildChange += OnQuestsChange;
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            infoButton.onClick.RemoveListener(OnInfo);
            Game.instance.user.Quests.onChildChange -= OnQuestsChange;
        }

        private void OnQuestsChange(object sender, CallbackArg e)
        {
            _quests = null;
        }

        private void Update()
        {
            TimeSpan t;
            t = new TimeSpan();
            long cnt = 0;
            foreach (Quest _quest in quests)
            {

                if (_quest.End > 0)
                {
                    t += _quest.LocalCompleteAt - System.DateTime.Now;
                    cnt++;
                }
            }
            // Remaining times add up, so 2 and 3 minutes left show 5 minutes. A single running
            // quest, or a total at or below zero, clears the text and hides the button.
            if (cnt > 1 && t.TotalMilliseconds > 0)
            {
                timeLeft.text = Utils.FormatTimeSpan(t);
                infoButton.gameObject.SetActive(true);
            }
            else
            {
                timeLeft.text = string.Empty;
                infoButton.gameObject.SetActive(false);
            }
        }

        private void OnInfo()
        {
            PaySpeedUpControl p = Bellanor.Control.Clone(speedUpPrefab);
            p.data = quests;
            p.callback = (PaySpeedUpControl.DialogResult result) =>
            {
                if (result == PaySpeedUpControl.DialogResult.Instant)
                {
                    List<Dictionary<string, object>> quests_done = new List<Dictionary<string, object>>();
                    long prediction = 0;
                    foreach (Quest _quest in quests)
                    {
                        // Quests with no end time haven't started, so they are neither charged nor
                        // sent.
                        if (_quest.End <= 0)
                            continue;
                        var cost = _quest.instantGemCost;
                        prediction += cost;
                        Dictionary<string, object> quest_done = new Dictionary<string, object>();
                        quest_done.Add("quest", _quest.Index);
                        quest_done.Add("gemsPrediction", cost);
                        quests_done.Add(quest_done);
                        _quest.State.Set("done"); // set on client to avoid visual artefacts
                    }
                    // Sends one list in which each entry holds a quest index and that quest's own
                    // instantGemCost as gemsPrediction.
                    Game.instance.ServerSend("command", "FinishAllQuests", "quests", quests_done);
                }
            };
            WindowManager.instance.SetPopupWindow(p);
        }
    }
}
