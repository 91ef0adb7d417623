/*
 * A message popup with OK and Cancel, created by ShowDialog from the WindowManager prefab and
 * shown either as a normal popup or as a system popup. The buttons set result to true or false and
 * remove this popup. OnDestroy then hands result to the optional onClose once and clears it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class ErrorPopupControl : Control
    {
        public TextMeshProUGUI topTitle;
        public Image contextImage;
        public Image contextShadow;
        public TextMeshProUGUI description;
        public ButtonController okButton;
        public ButtonController cancelButton;
        private Action<bool> _onClose;

        public bool result { get; private set; }

        public static ErrorPopupControl ShowDialog(string description, Action<bool> onClose = null, bool systemPopup = false)
        {
            var popupWindow = Clone(WindowManager.instance.PopupsControls.ErrorPopupControl);
            popupWindow.description.text = description;
            popupWindow._onClose = onClose;

            // When game data is not loaded yet, fixed English labels are used instead of localized
            // text.
            if (Game.instance.data == null)
            {
                popupWindow.okButton.text = "Ok";
                popupWindow.cancelButton.text = "Cancel";
            }
            else
            {
                popupWindow.okButton.text = Game.instance.text.GetText("ok", true);
                popupWindow.cancelButton.text = Game.instance.text.GetText("cancel", true);
            }

            if (systemPopup)
                WindowManager.instance.SetSystemPopupWindow(popupWindow);
            else
                WindowManager.instance.SetPopupWindow(popupWindow);

            return popupWindow;
        }

        protected override void Start()
        {   
            base.Start();
            // Start resets result to false, so a popup removed without any button press reports
            // false.
            result = false;
            okButton.onClick.AddListener(TriggerOk);
            cancelButton.onClick.AddListener(TriggerCancel);
        }

        protected override void OnDestroy()
        {
            // onClose is cleared after its single call.
            if (_onClose != null)
                _onClose(result);
            _onClose = null;
            okButton.onClick.RemoveListener(TriggerOk);
            cancelButton.onClick.RemoveListener(TriggerCancel);
            base.OnDestroy();
        }

        void TriggerOk()
        {
            result = true;
            WindowManager.instance.RemovePopupWindow(this);
        }

        void TriggerCancel()
        {
            result = false;
            WindowManager.instance.RemovePopupWindow(this);
        }
    }
} //namespace
