/*
 * Builds the gem shop panel from three prefabs: a half-screen card list with two close buttons, a
 * special-offers toggle in its info area, and the card list control in its cards panel. Flipping
 * the toggle rebuilds the cards. A selected card starts a purchase through the payments manager,
 * using the Facebook path when inside the Facebook canvas, and then closes the ViewGemPackages
 * view. Handlers added in Start are removed in OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


namespace Bellanor
{
    public class GemPackagesControl : Control
    {
        public CardsListHalfControl cardsListPrefab;
        CardsListHalfControl cardsList;
        public GemPackageCardsControl gemsCardsPrefab;
        GemPackageCardsControl gemsCards;
        public StarterPackageToggleControl starterToggleprefab;
        StarterPackageToggleControl starterToggleControl;

        public Action<object> onGemsPackageSelected;

        /// <summary>
        /// Valid only after Start has created the toggle; GemPackageCardsControl reads it each time
        /// it refreshes.
        /// </summary>
        public bool isSpecialOffer { get { return starterToggleControl.toggleController.isToggled; } }

        protected override void Start()
        {
            base.Start();

            //initialize cards list
            cardsList = Clone<CardsListHalfControl>(cardsListPrefab);
            cardsList.SetParent(this);
            cardsList.backgroundExitButton.onClick.AddListener(OnCloseClick);
            cardsList.exitButton.onClick.AddListener(OnCloseClick);
            
            // starter toggle
            starterToggleControl = Clone<StarterPackageToggleControl>(starterToggleprefab);
            starterToggleControl.SetParent(cardsList.infoContent);
            starterToggleControl.toggleController.text = Game.instance.text.GetText("special_offers");
            starterToggleControl.toggleController.onToggled += OnSpecialOfferToggled;
            // Special offers can be switched on only when the user can buy them.
            starterToggleControl.toggleController.interactable = Game.instance.user.CanBuySpecialOffers();
            
            // gem cards
            gemsCards = Clone<GemPackageCardsControl>(gemsCardsPrefab);
            gemsCards.SetParent(cardsList.cardsPanel);
            gemsCards.onGemsCardSelected += OnGemsCardSelected;
            // Set right after cloning, before the cards' own Start reads isSpecialOffer through
            // it; the toggle already exists at that point.
            gemsCards.packagesControl = this;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Destroying the panel also closes its view if that view is still open.
            var view = Game.instance.views.GetView<ViewGemPackages>();
            if( view != null )
            {
                view.ViewClose();
            }
            starterToggleControl.toggleController.onToggled -= OnSpecialOfferToggled;
            cardsList.backgroundExitButton.onClick.RemoveListener(OnCloseClick);
            cardsList.exitButton.onClick.RemoveListener(OnCloseClick);
            gemsCards.onGemsCardSelected -= OnGemsCardSelected;
        }

        void OnCloseClick()
        {
            var view = Game.instance.views.GetView<ViewGemPackages>();
            if( view != null )
            {
                view.ViewClose();
            }
        }

        void OnGemsCardSelected(object data)
        {
            if (data is GemPackageData)
            {
                GemPackageData packageData = (GemPackageData)data;
                // While dailyGems is above 0, the "offer0" package asks for confirmation first.
                // The purchase and the close happen only on Confirm, so cancelling leaves the shop
                // open.
                if ( packageData.uid == "offer0" && Game.instance.user.dailyGems > 0 )
                {
                    _confirmPopupControl = Clone<ConfirmPopupControl>(confirmPopupPrefab);
                    _confirmPopupControl.Init(Game.instance.text.GetText("confirm_gems_fountain_title"),
                                             Game.instance.text.GetText("confirm_gems_fountain_description"),
                                             Game.instance.text.GetText("confirm"),
                                             result =>
                                             {
                                                 if(result == ConfirmPopupControl.DialogResult.Confirm)
                                                 {
                                                     if(AuthenticationManager.instance.insideFacebookCanvas)
                                                     {
                                                         Game.instance.paymentsManager.FacebookPurchase(packageData.uid);
                                                     }
                                                     else
                                                     {
                                                         Game.instance.paymentsManager.Purchase(packageData.uid);
                                                     }
                                                     OnCloseClick();
                                                 }
                                             });
                    
                    WindowManager.instance.SetPopupWindow(_confirmPopupControl, false, false);
                }
                else if (AuthenticationManager.instance.insideFacebookCanvas)
                {
                    Game.instance.paymentsManager.FacebookPurchase(packageData.uid);
                    OnCloseClick();
                }
                else
                {
                    Game.instance.paymentsManager.Purchase(packageData.uid);
                    OnCloseClick();
                }
            }
            else if (data is StarterPackageData)
            {
                // Starter packages are bought the same way, without confirmation.
                StarterPackageData packageData = (StarterPackageData) data;
                if (AuthenticationManager.instance.insideFacebookCanvas)
                {
                    Game.instance.paymentsManager.FacebookPurchase(packageData.uid);
                }
                else
                {
                    Game.instance.paymentsManager.Purchase(packageData.uid);
                }
                OnCloseClick();
            }
        }

        /// <summary>
        /// Holds the popup for the daily-gems confirmation; confirmPopupPrefab must be assigned for
        /// that path to work.
        /// </summary>
        ConfirmPopupControl _confirmPopupControl;
        public ConfirmPopupControl confirmPopupPrefab;

        private void OnSpecialOfferToggled()
        {
            // Rebuilds the cards so the list matches the toggle's new state.
            gemsCards.RefreshItems();
        }
    }
}
