/*
 * A banner that labels the charm section and offers a button for buying charms. A click stores
 * "extras" under this user's PackagesFilter key in the game cookie, flushes it, and then opens the
 * gem packages view.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bellanor {
    public class CharmPackagesBannerControl : Control {

        public TextMeshProUGUI topText;

        public ButtonController bundlePurchaseButton;

        protected override void Start() {
            base.Start();
            bundlePurchaseButton.onClick.AddListener(OnBundleClick);
            bundlePurchaseButton.text = Game.instance.text.GetText("buy_charms");
            topText.text = Game.instance.text.GetText("charms");
        }

        private void OnBundleClick() {
            Game.instance.gameCookie.SetString(Game.instance.user.Id + ":PackagesFilter", "extras");
            Game.instance.gameCookie.Flush();
            Game.instance.views.ViewCreate<ViewGemPackages>().ViewShow();
        }
    }
}
