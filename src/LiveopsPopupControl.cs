/*
 * Popup announcing a live event. Its data is an Info, whose cookieName builds the localization
 * keys and icon name, and whose begin and end give the shown date range. Any of the close buttons
 * removes the popup, and the HUD counters raised in Start are lowered in OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace Bellanor
{
    public class LiveopsPopupControl : ObjectControl
    {
        public Button[] closeButtons;
        public TextMeshProUGUI title;
        public TextMeshProUGUI text;
        public TextMeshProUGUI dateText;
        public ImageLoader icon;

        /// <summary>
        /// Null when data is not an Info, so OnUpdateUI needs an Info assigned.
        /// </summary>
        private Info info { get { return data as Info; } }

        protected override void Start()
        {
            base.Start();

            for (int i = 0; i < closeButtons.Length; i++)
            {
                closeButtons[i].onClick.AddListener(OnAccept);
            }

            Game.instance.playerHud.shortMenu++;
            Game.instance.playerHud.showGemsMode++;
            Game.instance.playerHud.showGoldMode++;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            for (int i = 0; i < closeButtons.Length; i++)
            {
                closeButtons[i].onClick.RemoveListener(OnAccept);
            }
            
            Game.instance.playerHud.shortMenu--;
            Game.instance.playerHud.showGemsMode--;
            Game.instance.playerHud.showGoldMode--;
        }

        protected override void OnUpdateUI()
        {
            // Text keys are cookieName plus "_title" and "_text"; the icon is "icon_liveops_" plus
            // cookieName.
            title.text = Game.instance.text.GetText(string.Format("{0}_title", info.cookieName), true, true);
            text.text = Game.instance.text.GetText(string.Format("{0}_text", info.cookieName), true, true);
            icon.LoadAsync(string.Format("icon_liveops_{0}", info.cookieName));
            // Dates use the current culture's short date format.
            dateText.text = string.Format("{0} - {1}", info.begin.ToShortDateString(), info.end.ToShortDateString());
        }

        private void OnAccept()
        {
            WindowManager.instance.RemovePopupWindow();
        }

        public class Info
        {
            public string cookieName;
            public System.DateTime begin;
            public System.DateTime end;
        }
    }
}
