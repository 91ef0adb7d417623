/*
 * First-purchase gem offer popup: Start shows the bonus percentage and, for each pack button, the
 * pack's gem count and bonus gems. The show button closes the popup and opens the gem packages
 * view, with a gems filter stored in the game cookie. Two HUD counters raised in Start are lowered
 * in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

namespace Bellanor
{
    public class PackageFirstGemsPopupControl : Control
    {
        #region editor members

        public TextMeshProUGUI subTitle;
        public TextMeshProUGUI description;
        public ButtonController laterButton;
        public ButtonController exitButton;
        public ButtonController showButton;
        public ButtonController[] packButtons;
        public TextMeshProUGUI[] packPrices;
        public TextMeshProUGUI[] packBonus;

        #endregion

        #region MonoBehavior callbacks

        protected override void Start()
        {
            laterButton.onClick.AddListener(OnExit);
            exitButton.onClick.AddListener(OnExit);
            showButton.onClick.AddListener(ShowPackage);
            // promotionFirstTimeGem is a fraction; 0.2 gives 20 for the percentage text.
            subTitle.text = string.Format(Game.instance.text.GetText("first_time_subtitle", true, true), Utils.RealRound(100f * Game.instance.data.constants.promotionFirstTimeGem));
            description.text = string.Format(Game.instance.text.GetText("first_time_desc", true, true), Utils.RealRound(100f * Game.instance.data.constants.promotionFirstTimeGem));

            // Button i uses the gem package keyed "offer" plus i + 1, so packPrices and packBonus
            // must be at least as long as packButtons.
            for (int i = 0; i < packButtons.Length; i++)
            {
                var offerPackage = Game.instance.data.gemPackages[string.Format("offer{0}", (i + 1))];
                packButtons[i].title = Game.instance.text.GetGemPackagesText(offerPackage);
                packPrices[i].text = offerPackage.gems.ToString();
                // Bonus gems are the pack's gems times the fraction, rounded; 500 gems at 0.2 show
                // "+100".
                packBonus[i].text = string.Format("+{0}", Utils.RealRound(offerPackage.gems * Game.instance.data.constants.promotionFirstTimeGem));
            }

            Game.instance.playerHud.shortMenu++;
            Game.instance.playerHud.showGoldMode++;
        }

        protected override void OnDestroy()
        {
            laterButton.onClick.RemoveListener(OnExit);
            exitButton.onClick.RemoveListener(OnExit);
            showButton.onClick.RemoveListener(ShowPackage);

            Game.instance.playerHud.shortMenu--;
            Game.instance.playerHud.showGoldMode--;
        }

        #endregion

        #region jobs

        public void ShowPackage()
        {
            ShowPackages();
        }

        public void ShowPackages(int index = 0)
        {
            OnExit();
            // The filter is stored per user id and flushed before the view is created.
            Game.instance.gameCookie.SetString(Game.instance.user.Id + ":PackagesFilter", "gems");
            Game.instance.gameCookie.Flush();
            var packagesView = Game.instance.views.ViewCreate<ViewGemPackages>();
            packagesView.ViewShow();
            // Index 0 is the default and skips focusing a gem entry.
            if (index > 0)
            {
                packagesView.FocusToGemIndex(index);
            }
        }

        private void OnExit()
        {
            WindowManager.instance.RemovePopupWindow();
        }

        #endregion
    }
}
