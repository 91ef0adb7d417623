/*
 * A popup with user and password fields, created by ShowDialog from the AuthenticationManager
 * prefab and shown as a system popup. The action button sets accepted from whether the user field
 * has text, and both buttons remove this popup. OnDestroy then passes the control to the close
 * callback, so the caller reads accepted and the input fields there.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class DevLinkPopupControl : Control
    {
        public bool accepted { get; private set; }
        public ButtonController actionButton;
        public ButtonController exitButton;
        public InputField userInput;
        public InputField pwInput;
        private Action<DevLinkPopupControl> _onClose;

        /// <summary>
        /// The close callback is stored before the window is shown and is invoked from OnDestroy,
        /// so it runs however the popup is removed.
        /// </summary>
        public static DevLinkPopupControl ShowDialog(Action<DevLinkPopupControl> closeCallback)
        {
            var popupWindow = Clone(AuthenticationManager.instance.DevLinkPopupControlPrefab);
            popupWindow._onClose = closeCallback;
            WindowManager.instance.SetSystemPopupWindow(popupWindow);
            return popupWindow;
        }

        protected override void Start()
        {   
            base.Start();
            // Start resets accepted, so leaving through the exit button reports false.
            accepted = false;
            exitButton.onClick.AddListener(OnExit);
            actionButton.onClick.AddListener(OnAction);
            Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen, null, eSoundId.eInvalidSoundId, 1f, 1f);
        }

        protected override void OnDestroy()
        {
            _onClose(this);
            actionButton.onClick.RemoveListener(OnAction);
            exitButton.onClick.RemoveListener(OnExit);
            base.OnDestroy();
        }

        void OnAction()
        {
            // Only the user field decides acceptance; the password field is not checked here.
            if (!string.IsNullOrEmpty(userInput.text))
            {
                accepted = true;
            }
            else
            {
                accepted = false;
            }
            WindowManager.instance.RemovePopupWindow(this);
        }

        void OnExit()
        {
            WindowManager.instance.RemovePopupWindow(this);
        }

    }
}
