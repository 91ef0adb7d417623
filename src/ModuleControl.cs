/*
 * Builds the module shop screen from prefabs and wires its parts together. Start clones a card
 * list frame, places the card grid in its cards panel and the filter bar in its context panel,
 * routes filter changes to moduleCards.RefreshItems, and forwards card picks through
 * onModuleCardSelected. The cards control gets its back-reference to this control before the
 * filters are created, because it reads the current filter through moduleFilters. Either exit
 * button closes the screen through ViewModules.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;

namespace Bellanor
{
    public class ModuleControl : Control
    {
        public CardsListControl cardsListPrefab;
        private CardsListControl cardsList;

        public ModuleCardsControl moduleCardsPrefab;

        public ModuleFiltersControl moduleFiltersPrefab;

        public Action<object> onModuleCardSelected;

        public Material normalMat;
        public Material negativeMat;

        /// <summary>
        /// Copied into the card list's mode during Start, so it must be set before then.
        /// </summary>
        public CardsListControl.AnimMode animMode { get; set; }
        public ModuleCardsControl moduleCards { get; set; }
        public ModuleFiltersControl moduleFilters { get; set; }

        protected override void Start()
        {
            base.Start();

            cardsList = Clone(cardsListPrefab, false);
            cardsList.SetParent(this);

            cardsList.backgroundExitButton.onClick.AddListener(OnCloseClick);
            cardsList.exitButton.onClick.AddListener(OnCloseClick);

            moduleCards = Clone(moduleCardsPrefab, false);
            moduleCards.SetParent(cardsList.cardsPanel);
            moduleCards.onModuleCardSelected += OnModuleCardSelected;
            moduleCards.moduleControl = this;

            moduleFilters = Clone(moduleFiltersPrefab, false);
            moduleFilters.SetParent(cardsList.contextPanel);
            moduleFilters.RefreshCallback += OnRefreshCallback;

            cardsList.view = Game.instance.views.GetView<ViewModules>();
            cardsList.mode = animMode;

            // The header shows owned modules against the current shop level's maximumFurniture.
            // Both numbers switch to negativeMat once the count reaches the cap, for example 12
            // owned with a maximum of 12.
            var shopLVL = Game.instance.data.GetShopLevelData(Game.instance.user.ShopLevel.value);
            var userModulesCount = Game.instance.user.ModulesCount;
            cardsList.infoTextCount.text = userModulesCount.ToString();
            cardsList.infoTextCount.fontSharedMaterial = userModulesCount < shopLVL.maximumFurniture ? normalMat : negativeMat;
            cardsList.infoTextMaxSlots.text = shopLVL.maximumFurniture.ToString();
            cardsList.infoTextMaxSlots.fontSharedMaterial = userModulesCount < shopLVL.maximumFurniture ? normalMat : negativeMat;
            cardsList.infoTextSeparation.text = Game.instance.text.GetText("furnitures", true) + " /";
            cardsList.infoText.text = Game.instance.text.GetText("max_furnitures", true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Closes the view when this control is destroyed, provided the view is still
            // registered.
            var view = Game.instance.views.GetView<ViewModules>();
            if (view != null)
            {
                view.ViewClose();
            }

            cardsList.backgroundExitButton.onClick.RemoveListener(OnCloseClick);
            cardsList.exitButton.onClick.RemoveListener(OnCloseClick);

            moduleCards.onModuleCardSelected -= OnModuleCardSelected;
        }

        private void OnCloseClick()
        {
            Game.instance.views.GetView<ViewModules>().ViewClose();
        }

        private void OnModuleCardSelected(object iiCardData)
        {
            if (onModuleCardSelected != null)
            {
                onModuleCardSelected.Fire(iiCardData);
            }
        }

        private void OnRefreshCallback()
        {
            moduleCards.RefreshItems();
        }
    }
}
