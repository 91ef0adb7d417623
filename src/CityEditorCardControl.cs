/*
 * Renders one city customization as a selectable card and reports deselection to the editor. Awake
 * prepares the pressed-sprite states. Initialize and Shutdown add and remove the button and
 * selection-change subscriptions as a pair. OnUpdateUI picks sprites, the cost or owned labels,
 * the icons and the level from the bound CityCustomizationData. A click flips the selection and
 * records it in _wasSelected, which the selection-change handler reads to decide whether to fire
 * CityEditorControl.onUnselect.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class CityEditorCardControl : CardControl
    {
        public TextMeshProUGUI notificationText;
        public ImageLoader typeIcon;
        public ImageLoader customizationImage;
        public Image cardPanelBackground;

        public RectTransform coinCostPanel;
        public TextMeshProUGUI coinCostText;
        public TextMeshProUGUI ownedText;

        public Image costBackground;
        public Color costBackgroundColor;
        public Color ownedBackgroundColor;

        // Selected
        public Sprite cardUpNormal;
        public Sprite cardDownNormal;
        SpriteState ssCardUpNormal;
        SpriteState ssCardDownNormal;

        // Owned
        public Sprite cardUpOwned;
        public Sprite cardDownOwned;
        SpriteState ssCardDownOwned;

        public TextMeshProUGUI level;

        /// <summary>
        /// Selection state this card last set through its own button. Shutdown clears it so a
        /// reused card starts without it.
        /// </summary>
        private bool _wasSelected;

        protected override void Awake()
        {
            base.Awake();
            // Both normal states use cardDownNormal as the pressed sprite; only the resting
            // sprite, set in OnUpdateUI, differs between up and selected.
            ssCardUpNormal = new SpriteState() { pressedSprite = cardDownNormal };
            ssCardDownNormal = new SpriteState() { pressedSprite = cardDownNormal };
            ssCardDownOwned = new SpriteState() { pressedSprite = cardDownOwned };
        }

        /// <summary>
        /// Null when the bound data is not a CityCustomizationData, in which case OnUpdateUI draws
        /// nothing.
        /// </summary>
        private CityCustomizationData cData { get { return data as CityCustomizationData; } }

        protected override void Initialize()
		{
			base.Initialize();
			selectionButton.onClick.AddListener(OnSelection);
			onSelectedChange += OnSelectionChange;
        }

		protected override void Shutdown()
		{
			base.Shutdown();
            _wasSelected = false;
            selectionButton.onClick.RemoveListener(OnSelection);
			onSelectedChange -= OnSelectionChange;
		}

        private void OnSelectionChange()
        {
            // When the card's own click had left it selected, fires the static editor event with
            // this card's data; the card is redrawn in either case.
            if (_wasSelected)
            {
                Utils.Fire(CityEditorControl.onUnselect, cData);
            }
            UpdateUI();
        }

		protected override void OnUpdateUI()
		{
            if (cData != null)
            {
                // A card counts as owned when it is free or already unlocked, and owned overrides
                // the selected look. For example, cost 0 shows as owned even if it was never
                // unlocked.
                bool isOwned = cData.cost == 0 || Game.instance.user.City.IsCustomizationUnlocked(cData);
                selectionButton.spriteState = isOwned ? ssCardDownOwned : ( selected ? ssCardDownNormal : ssCardUpNormal);
                selectionButton.image.sprite = isOwned ? cardDownOwned : (selected ? cardDownNormal : cardUpNormal);

                costBackground.color = isOwned ? ownedBackgroundColor : costBackgroundColor;
                // The cost strip shows for owned cards and for unselected ones, so it hides only
                // on a selected card not yet owned. The coin amount inside it shows only while not
                // owned.
                costBackground.gameObject.SetActive(isOwned || !selected);
                coinCostPanel.gameObject.SetActive(!isOwned);
                if (!isOwned)
                {
                    coinCostText.text = Utils.FormatNumber(cData.cost, ',');
                }
                ownedText.text = isOwned ? Game.instance.text.GetText("customization_owned") : string.Empty;
                customizationImage.LoadAsync("icon_building_" + cData.family);
                // Reads the first upgrade entry, so upgrades must hold at least one element.
                typeIcon.LoadAsync(cData.upgrades[0].assetName);
                level.text = string.Format("{0} {1}", Game.instance.text.GetText("level_short"), cData.level);
            }
        }

        private void OnSelection()
        {
            // Toggling lets a second click on the same card clear its selection.
            selected = !selected;
            _wasSelected = selected;
        }
    }
}
