/*
 * A small confirm dialog with localized labels that reports Confirm or Cancel through its public
 * callback property. Each button fires the callback and then clears it, so the Cancel sent from
 * OnDestroy is passed a null callback after a click. Neither handler removes the dialog itself.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class ConfirmSmallControl : Control
    {
        public enum DialogResult
        {
            Confirm,
            Cancel
        }

        public TextMeshProUGUI topTitle;
        public ButtonController confirmButton;
        public ButtonController cancelButton;
        /// <summary>
        /// Assigned directly by the owner instead of through an Init method.
        /// </summary>
        public Action<DialogResult> callback { get; set; }

        protected override void Start()
        {
            base.Start();
            confirmButton.text = Game.instance.text.GetText("confirm", true);
            cancelButton.text = Game.instance.text.GetText("cancel", true);
            confirmButton.onClick.AddListener(OnConfirm);
            cancelButton.onClick.AddListener(OnCancel);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            confirmButton.onClick.RemoveListener(OnConfirm);
            cancelButton.onClick.RemoveListener(OnCancel);
            // An unanswered dialog reports Cancel when destroyed; after a button press the
            // callback is already null here.
            Utils.Fire(callback, DialogResult.Cancel);
        }

        void OnConfirm()
        {
            Utils.Fire(callback, DialogResult.Confirm);
            callback = null;
        }

        void OnCancel()
        {
            Utils.Fire(callback, DialogResult.Cancel);
            callback = null;   
        }
    }
} //namespace
