/*
 * Full-screen prompt leading to an offer wall: the free button fires onFree and closes the window,
 * while exit only closes it. Start raises three HUD display counters that OnDestroy lowers again,
 * so the increments and decrements must stay paired.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

namespace Bellanor
{
    public class OfferWallPopupControl : Control
    {
        #region editor members

        public TextMeshProUGUI topText;
        public TextMeshProUGUI dialogText;
        public TextMeshProUGUI offerButtonText;
        public ButtonController freeButton;
        public ButtonController exitButton;

        #endregion

        #region public members
        /// <summary>
        /// Optional action for the offer button, raised just before the window closes.
        /// </summary>
        public System.Action onFree { get; set; }
        #endregion

        #region MonoBehavior callbacks

        protected override void Start()
        {
            base.Start();

            //Loading all the texts
            topText.text = Game.instance.text.GetText("get_free_gems_title", true, true);
            dialogText.text = Game.instance.text.GetText("offerwall_speech", true, true);
            offerButtonText.text = Game.instance.text.GetText("offerwall_entry_button", true, true);

            freeButton.onClick.AddListener(OnFree);
            exitButton.onClick.AddListener(OnExit);

            Game.instance.playerHud.shortMenu++;
            Game.instance.playerHud.showGoldMode++;
            Game.instance.playerHud.showGemsMode++;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            freeButton.onClick.RemoveListener(OnFree);
            exitButton.onClick.RemoveListener(OnExit);

            Game.instance.playerHud.shortMenu--;
            Game.instance.playerHud.showGoldMode--;
            Game.instance.playerHud.showGemsMode--;
        }

        #endregion

        #region jobs
        private void OnFree()
        {
            // onFree runs first, while this is still the current full-screen window, then OnExit
            // removes it.
            Utils.Fire(onFree);
            OnExit();
        }

        private void OnExit()
        {
            // Removes the current full-screen window rather than a named one.
            WindowManager.instance.RemoveCurrentFullScreenWindow();
        }

        #endregion
    }
}
