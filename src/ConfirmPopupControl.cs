/*
 * A generic confirm popup whose titles, button labels and callback come from Init, with an
 * optional action run every frame while it is open. Either button passes its result to the
 * callback, then Close marks the popup as closing and removes it through the window manager.
 * OnDestroy sends Cancel only when the popup goes away without Close being called.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class ConfirmPopupControl : Control
    {
        public enum DialogResult
        {
            Confirm,
            Cancel
        }

        public ButtonController cancelButton;
        public ButtonController confirmButton;

        public TextMeshProUGUI topText;
        public TextMeshProUGUI middleText;

        public TextMeshProUGUI qualityExceedText;
        public TextMeshProUGUI quality;

        public Material[] qualityMaterials;

        private Action<DialogResult> callback;
        private Action update;
        /// <summary>
        /// Set only by Close; it stops the per-frame update and suppresses the fallback Cancel in
        /// OnDestroy.
        /// </summary>
        private bool _isClosing = false;

        protected override void Start()
        {
            base.Start();

            cancelButton.onClick.AddListener(OnCancelClick);
            confirmButton.onClick.AddListener(OnConfirmClick);

            Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen, null, eSoundId.eInvalidSoundId, 1f, 1f);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            cancelButton.onClick.RemoveListener(OnCancelClick);
            confirmButton.onClick.RemoveListener(OnConfirmClick);

            if (!_isClosing && callback != null)
                callback(DialogResult.Cancel);

            callback = null;
        }

        public void Init(string topText,
                         string middleText,
                         string confirmText,
                         Action<DialogResult> callback,
                         Action update = null,
                         string cancelText = null)
        {
            this.topText.text = topText;
            this.middleText.text = middleText;
            this.confirmButton.text = confirmText;
            // Only a null cancelText falls back to the localized "cancel"; an empty string is used
            // as given.
            this.cancelButton.text = cancelText != null ? cancelText : Game.instance.text.GetText("cancel", true);
            this.callback = callback;
            this.update = update;
        }

        void OnConfirmClick()
        {
            if (callback != null)
            {
                callback(DialogResult.Confirm);
            }

            Close();
        }

        void OnCancelClick()
        {
            if (callback != null)
            {
                callback(DialogResult.Cancel);
            }

            Close();
        }

        void Close()
        {
            _isClosing = true;
            WindowManager.instance.RemovePopupWindow();
        }

        void Update()
        {
            if (!_isClosing)
                Utils.Fire(update);
        }
    }
} //namespace
