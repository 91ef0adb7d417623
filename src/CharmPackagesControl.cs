/*
 * Drives the charm selection screen for a fusion: it shows the current and new success rates, a
 * charm card list and a shop banner, and applies the chosen charm to the FusionControl fc. Start
 * builds the banner and card list, gives the list each charm's rate increase before its cards are
 * created, and subscribes to charm inventory changes so the counts stay current. Picking a charm
 * the user owns selects it on fc and updates the new rate; Continue keeps that choice, while
 * opening the shop or closing any other way unselects it. OnDestroy also closes the view and
 * undoes Start's subscriptions and shortMenu increment.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bellanor {
    public class CharmPackagesControl : Control {

        public RectTransform cardsListPanel;

        public CharmPackagesBannerControl bannerPrefab;
        public CharmPackageCardsControl charmPackageCardsPrefab;

        public ImageLoader selectedCharmImage;
        public Material clearMat;

        public TextMeshProUGUI currentRateText;
        public TextMeshProUGUI newRateText;
        public TextMeshProUGUI currentPercentText;
        public TextMeshProUGUI newPercentText;

        public ButtonController continueButton;
        public ButtonController exitButton;

        public CharmPackagesBannerControl bannerControl { get; set; }
        public CharmPackageCardsControl charmPackageCards { get; set; }

        public FusionControl fc;
        /// <summary>
        /// Set only by OnContinue; OnDestroy unselects the charm on fc unless it is true.
        /// </summary>
        private bool _useCharm = false;

        protected override void Start() {
            base.Start();
            bannerControl = Clone<CharmPackagesBannerControl>(bannerPrefab);
            bannerControl.SetParent(this);
            bannerControl.bundlePurchaseButton.onClick.AddListener(OnShopOpen);

            charmPackageCards = Clone<CharmPackageCardsControl>(charmPackageCardsPrefab);
            // Must run before InitItems, which reads these rates to label each card.
            UpdateCharmsRateDict();
            charmPackageCards.SetParent(cardsListPanel);
            charmPackageCards.onObjectSelected += OnObjectSelected;
            // Incremented here and decremented in OnDestroy, so the two must stay paired.
            Game.instance.playerHud.shortMenu++;
            // The mythic toggle on fc is passed as isEnchanting, which disables the charm0 card.
            charmPackageCards.InitItems(fc.mythicButton.isToggled);

            continueButton.onClick.AddListener(OnContinue);
            exitButton.onClick.AddListener(OnCloseClick);
            continueButton.text = Game.instance.text.GetText("continue");

            currentRateText.text = Game.instance.text.GetText("current_success_rate");
            newRateText.text = Game.instance.text.GetText("new_success_rate");

            UpdateCurrentSuccessRate();
            UpdateNewSuccessRate();
            Game.instance.user.charms.onChange += OnCharmsUpdated;
            Game.instance.user.charms.onChildChange += OnCharmsUpdated;
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            if (!_useCharm) {
                fc.UnselectCharm();
            }
            var view = Game.instance.views.GetView<ViewCharmPackages>();

            if (view != null) {
                view.ViewClose();
            }

            Game.instance.user.charms.onChange -= OnCharmsUpdated;
            Game.instance.user.charms.onChildChange -= OnCharmsUpdated;
            Game.instance.playerHud.shortMenu--;
        }

        /// <summary>
        /// The window is removed from the popup stack or the fullscreen stack depending on how the
        /// view was opened; with no view present nothing happens.
        /// </summary>
        private void OnCloseClick() {
            var view = Game.instance.views.GetView<ViewCharmPackages>();
            if (view == null) return;
            if (view.isPopup) {
                WindowManager.instance.stacksManager.popupStack.RemoveWindow();
            } else {
                WindowManager.instance.stacksManager.fullscreenStack.RemoveWindow();
            }
        }

        private void OnCharmsUpdated(object sender, CallbackArg e) {
            if (charmPackageCards != null) {
                charmPackageCards.UpdateData();
            }
        }

        public void UpdateCurrentSuccessRate() {
            // Rates are fractions that are summed and clamped before display, so 0.6 plus 0.5
            // shows 100% and a negative sum shows 0%.
            float rate = fc.GetSuccessRate() + fc.GetModifierRate();
            currentPercentText.text = string.Format("{0:0}%", Mathf.Clamp01(rate) * 100f);
        }

        public void UpdateNewSuccessRate() {
            // Adds the selected charm's bonus to the current rate; e.g. 0.4 + 0.1 + 0.2 shows 70%.
            float rate = fc.GetSuccessRate() + fc.GetModifierRate() + fc.GetCharmRate();
            newPercentText.text = string.Format("{0:0}%", Mathf.Clamp01(rate) * 100f);
        }

        private void OnObjectSelected(object data) {
            var charmData = data as CharmsData;
            // A missing charm record counts as zero owned, which shows the warning instead of
            // selecting.
            int quantity = Game.instance.user.FindCharmByUid(charmData.uid) != null ? (int)Game.instance.user.FindCharmByUid(charmData.uid).Total : 0;
            if (quantity > 0) {
                fc.SelectCharm(charmData.uid);
                UpdateNewSuccessRate();
                selectedCharmImage.SetMaterial(null);
                selectedCharmImage.LoadAsync(charmData.uid);
            } else {
                Game.instance.infoPanel.PushMessage(string.Format(Game.instance.text.GetText("warning_no_charms"), new object[] { }), InfoPanel.MessageType.Error);
            }
        }

        private void UpdateCharmsRateDict() {
            Dictionary<string, float> charmRateDict = new Dictionary<string, float>();
            foreach (string uid in Game.instance.data.charms.Keys) {
                // Each charm's bonus is computed for the quality one above fc.highestQuality.
                charmRateDict.Add(uid, fc.GetCharmRateIncrease(fc.highestQuality + 1, uid));
            }
            charmPackageCards.UpdateCharmsRateDict(charmRateDict);
        }

        private void OnContinue() {
            _useCharm = true;
            OnCloseClick();
        }

        private void OnShopOpen() {
            // Opening the shop drops any current selection and clears the preview image before the
            // new rate is recomputed.
            selectedCharmImage.SetMaterial(clearMat);
            fc.UnselectCharm();
            UpdateNewSuccessRate();
        }
    }
}
