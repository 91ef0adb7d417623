/*
 * Full-screen prompt offering free gems: the free button fires onFree and then closes the window,
 * while exit only closes it.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

namespace Bellanor
{
    public class FreeGemsPopupControl : Control
    {
        #region editor members

        public TextMeshProUGUI topText;
        public TextMeshProUGUI middleText;
        public ButtonController freeButton;
        public ButtonController exitButton;

        #endregion

        #region public members
        /// <summary>
        /// Optional action raised when the player picks the free option; the popup closes right
        /// after it runs.
        /// </summary>
        public System.Action onFree { get; set; }
        #endregion

        #region MonoBehavior callbacks

        protected override void Start()
        {
            base.Start();

            //Loading all the texts
            topText.text = Game.instance.text.GetText("get_free_gems_title", true, true);
            middleText.text = Game.instance.text.GetText("get_free_gems_body", true, true);
            freeButton.text = Game.instance.text.GetText("free", true, true);

            freeButton.onClick.AddListener(OnFree);
            exitButton.onClick.AddListener(OnExit);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            freeButton.onClick.RemoveListener(OnFree);
            exitButton.onClick.RemoveListener(OnExit);
        }

        #endregion

        #region jobs
        private void OnFree()
        {
            // The action runs before the window is removed, so it executes while this popup is
            // still the current full-screen window.
            Utils.Fire(onFree);
            OnExit();
        }

        private void OnExit()
        {
            // Removes whatever full-screen window is current rather than naming this control.
            WindowManager.instance.RemoveCurrentFullScreenWindow();
        }

        #endregion
    }
}
