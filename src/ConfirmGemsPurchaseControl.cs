/*
 * A gem-purchase confirm dialog that reports one DialogResult to the callback given through Init.
 * It runs in one of two modes, chosen by whether cancelButton is assigned. As a popup, the cancel
 * and exit buttons report Cancel and remove the popup window. Without a cancel button, the exit
 * button acts as a click catcher that reports Cancel and deactivates the object. Start attaches
 * the listeners and OnDestroy detaches the same set, sending Cancel if the popup path never marked
 * a result as sent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class ConfirmGemsPurchaseControl : Control
    {
        public enum DialogResult
        {
            Confirm,
            Cancel
        }

        public Button exitButton;
        public ButtonController cancelButton;
        public ButtonController confirmButton;

        public TMPro.TextMeshProUGUI confirmText;

        /// <summary>
        /// The mode comes from the inspector: an instance with no cancelButton takes the non-popup
        /// path in Start, OnConfirmClick and OnDestroy.
        /// </summary>
        public bool isPopup { get { return cancelButton != null; } }

        private Action<DialogResult> callback;
        /// <summary>
        /// Only Close sets this, so after a popup closes, OnDestroy skips its fallback Cancel; the
        /// non-popup path clears callback for the same effect.
        /// </summary>
        private bool _hasResultBeenSent = false;

        protected override void Start()
        {
            base.Start();

            confirmButton.text = Game.instance.text.GetText("confirm", true);

            if (isPopup)
            {
                confirmText.text = Game.instance.text.GetText("gems_purchase_confirm_title", true);
                cancelButton.text = Game.instance.text.GetText("cancel", true);

                cancelButton.onClick.AddListener(OnCancelClick);
                exitButton.onClick.AddListener(OnCancelClick);
            }
            else
                exitButton.onClick.AddListener(OnClickCatcher);

            confirmButton.onClick.AddListener(OnConfirmClick);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericClick, null, eSoundId.eInvalidSoundId, 1f, 1f);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (isPopup)
            {
                cancelButton.onClick.RemoveListener(OnCancelClick);
                exitButton.onClick.RemoveListener(OnCancelClick);
            }
            else
                exitButton.onClick.RemoveListener(OnClickCatcher);

            confirmButton.onClick.RemoveListener(OnConfirmClick);

            // A popup destroyed without any button press still gives the caller a Cancel.
            if (!_hasResultBeenSent && callback != null)
                callback(DialogResult.Cancel);

            callback = null;
        }

        /// <summary>
        /// Call this before the user can click; a second call replaces the previous callback, so a
        /// reused embedded instance needs a fresh Init each time it is shown.
        /// </summary>
        public void Init(Action<DialogResult> callback)
        {
            this.callback = callback;
        }

        void OnConfirmClick()
        {
            if (callback != null)
            {
                callback(DialogResult.Confirm);
            }

            // After Confirm, a popup is removed through the window manager, while an embedded
            // instance goes through Cancel, which clears the callback and hides the object without
            // reporting anything more.
            if (isPopup)
                Close();
            else
                Cancel();
        }

        void OnCancelClick()
        {
            if (callback != null)
            {
                callback(DialogResult.Cancel);
            }

            Close();
        }

        void OnClickCatcher()
        {
            if (callback != null)
            {
                callback(DialogResult.Cancel);
            }

            Cancel();
        }

        /// <summary>
        /// Clearing callback first keeps OnDestroy from later sending Cancel for a dialog that has
        /// already answered; reactivating the object also plays a click through OnEnable.
        /// </summary>
        void Cancel()
        {
            callback = null;
            gameObject.SetActive(false);
            Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericClick, null, eSoundId.eInvalidSoundId, 1f, 1f);
        }

        void Close()
        {
            _hasResultBeenSent = true;
            WindowManager.instance.RemovePopupWindow();
        }
    }
}
