/*
 * Shows the daily gems reward with a localized title, body and OK button. The optional callback
 * from Init is fired once, either when OK is pressed or when the popup is destroyed, whichever
 * comes first.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class DailyGemsPopupControl : Control
    {
        public TextMeshPro topTitle;
        public TextMeshProUGUI description;
        public TextMeshProUGUI gems;
        public ButtonController okButton;

        protected override void Start()
        {
            base.Start();

            topTitle.text = Game.instance.text.GetText("daily_gems_title", true);
            description.text = Game.instance.text.GetText("daily_gems_body", true);
            okButton.text = Game.instance.text.GetText("ok", true).ToUpper();
            okButton.onClick.AddListener(OnExit);
        }

        public void Init(long gems, Action callback = null)
        {
            // The amount is formatted by Utils.FormatNumber with ',' as separator and prefixed
            // with "x".
            this.gems.text = string.Format("x{0}", Utils.FormatNumber(gems, ','));
            this._callback = callback;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            okButton.onClick.RemoveListener(OnExit);
            Utils.Fire(_callback);
            _callback = null;
        }

        void OnExit()
        {
            Utils.Fire(_callback);
            // Clearing after firing keeps OnDestroy from running the callback a second time when
            // the popup is later destroyed.
            _callback = null;
            WindowManager.instance.RemovePopupWindow();
        }

        private Action _callback;
    }
}
