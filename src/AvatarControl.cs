using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// The avatar editor: a preview of the player's shopkeeper, tabs of customization families
	/// (filters), the cards of the current tab (AvatarCardsControl) and a save button. Picking a
	/// card equips it on the preview (one per family: the other cards of the family are unselected
	/// through onUnselect); a card tapped again is taken off (onUnequip). Save sends the changes:
	/// EquipShopkeeperCustomization for each family changed to a customization (bought with gems
	/// when not owned), UnequipShopkeeperCustomization for each family taken off.
	/// </summary>
	public class AvatarControl : Control {
		/// <summary>
		/// The family tabs; the selected toggle's userData is the tab ("skin", "hair", "head"...).
		/// </summary>
		[Serializable]
		public class Filters {
			public ButtonsToggleController toggleGroup;
			public string defaultFilter = "skin";

			public string currentFilter {
				get {
					if (toggleGroup == null || toggleGroup.selected == null || string.IsNullOrEmpty(toggleGroup.selected.userData)) {
						return defaultFilter;
					}
					return toggleGroup.selected.userData;
				}
			}
		}

		public static Action<ShopkeeperCustomizationData> onUnselect;
		public static Action<ShopkeeperCustomizationData> onUnequip;

		public static readonly string[] FAMILIES = { "color_skin", "color_hair", "color_eyes", "color_shirt", "color_pants", "hair", "hat", "face", "tattoo", "cape", "wings", "leftArm" };

		public Filters filters = new Filters();
		public ShopkeeperPartsContainer preview;
		public RectTransform cardsContent;
		public AvatarCardsControl avatarCardsPrefab;
		public TextMeshProUGUI titleText;
		public TextMeshProUGUI costText;
		public ButtonController saveButton;
		public ButtonController exitButton;

		/// <summary>
		/// The customization chosen per family (the edit, not yet saved).
		/// </summary>
		public Dictionary<string, ShopkeeperCustomizationData> equiped = new Dictionary<string, ShopkeeperCustomizationData>();

		private AvatarCardsControl _cards;

		protected override void Start() {
			base.Start();

			ResetEquiped();

			_cards = Clone<AvatarCardsControl>(avatarCardsPrefab);
			_cards.SetParent(cardsContent);
			_cards.avatarControl = this;
			_cards.onAvatarCardSelected += OnCardSelected;

			onUnequip += OnUnequip;
			if (filters.toggleGroup != null) {
				filters.toggleGroup.OnChange += OnFilterChange;
			}
			saveButton.onClick.AddListener(OnSave);
			exitButton.onClick.AddListener(OnExit);
			titleText.text = Game.instance.text.GetText("shopkeeper_avatar", true);
			saveButton.text = Game.instance.text.GetText("save", true);

			_cards.RefreshItems();
			UpdateCost();
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			onUnequip -= OnUnequip;
			if (_cards != null) {
				_cards.onAvatarCardSelected -= OnCardSelected;
			}
			if (filters.toggleGroup != null) {
				filters.toggleGroup.OnChange -= OnFilterChange;
			}
			saveButton.onClick.RemoveListener(OnSave);
			exitButton.onClick.RemoveListener(OnExit);

			ViewAvatar view = Game.instance != null ? Game.instance.views.GetView<ViewAvatar>() : null;
			if (view != null) {
				view.ViewClose();
			}
		}

		/// <summary>
		/// The shopkeeper's customization uid for a family (the Shopkeeper field of that name).
		/// </summary>
		public static string GetEquipedUid(Shopkeeper shopkeeper, string family) {
			FieldInfo field = typeof(Shopkeeper).GetField(family);
			return field != null ? field.GetValue(shopkeeper) as string : null;
		}

		public static ShopkeeperPartsContainer.PartColor GetPartColor(string family) {
			switch (family) {
				case "color_skin": return ShopkeeperPartsContainer.PartColor.Skin;
				case "color_hair": return ShopkeeperPartsContainer.PartColor.Hair;
				case "color_shirt": return ShopkeeperPartsContainer.PartColor.Shirt;
				case "color_pants": return ShopkeeperPartsContainer.PartColor.Pants;
				case "color_eyes": return ShopkeeperPartsContainer.PartColor.Eyes;
				default: return ShopkeeperPartsContainer.PartColor.Invalid;
			}
		}

		/// <summary>
		/// The edit starts from what the shopkeeper wears.
		/// </summary>
		public void ResetEquiped() {
			equiped.Clear();
			Shopkeeper shopkeeper = Game.instance.user.Shopkeeper;
			foreach (string family in FAMILIES) {
				string uid = GetEquipedUid(shopkeeper, family);
				ShopkeeperCustomizationData cData;
				if (!string.IsNullOrEmpty(uid) && Game.instance.data.shopkeeperCustomizationsData.TryGetValue(uid, out cData)) {
					equiped[family] = cData;
				}
			}
		}

		/// <summary>
		/// Gems the save costs: the chosen customizations not owned yet.
		/// </summary>
		public long GetCost() {
			long cost = 0;
			foreach (ShopkeeperCustomizationData cData in equiped.Values) {
				if (cData.cost > 0 && !Game.instance.user.Shopkeeper.IsCustomizationUnlocked(cData)) {
					cost += cData.cost;
				}
			}
			return cost;
		}

		private void UpdateCost() {
			long cost = GetCost();
			costText.gameObject.SetActive(cost > 0);
			costText.text = Utils.FormatNumber(cost, ',');
		}

		public void OnCardSelected(object data) {
			AvatarCardControl.AvatarCustomization customization = data as AvatarCardControl.AvatarCustomization;
			if (customization == null || customization.cData == null) {
				return;
			}
			ShopkeeperCustomizationData cData = customization.cData;
			equiped[cData.family] = cData;
			Utils.Fire(onUnselect, cData);

			if (preview != null) {
				ShopkeeperPartsContainer.PartColor color = GetPartColor(cData.family);
				if (color != ShopkeeperPartsContainer.PartColor.Invalid) {
					preview.ChangeColor(color, cData.uid);
				} else {
					preview.ChangePart(cData);
				}
			}
			UpdateCost();
		}

		public void OnUnequip(ShopkeeperCustomizationData cData) {
			if (cData == null) {
				return;
			}
			equiped.Remove(cData.family);
			if (preview != null) {
				preview.UnEquipPart(cData);
			}
			UpdateCost();
		}

		private void OnFilterChange() {
			_cards.RefreshItems();
		}

		/// <summary>
		/// Sends what differs from the shopkeeper; not enough gems opens the gems shop.
		/// </summary>
		public void OnSave() {
			if ((long)Game.instance.user.Gems < GetCost()) {
				PopupUtils.MissingGemsShow();
				return;
			}

			Shopkeeper shopkeeper = Game.instance.user.Shopkeeper;
			foreach (string family in FAMILIES) {
				string current = GetEquipedUid(shopkeeper, family);
				ShopkeeperCustomizationData chosen;
				equiped.TryGetValue(family, out chosen);
				if (chosen != null && chosen.uid != current) {
					Game.instance.ServerSend("command", "EquipShopkeeperCustomization", "customization", chosen.uid);
				} else if (chosen == null && !string.IsNullOrEmpty(current)) {
					Game.instance.ServerSend("command", "UnequipShopkeeperCustomization", "family", family);
				}
			}
			OnExit();
		}

		private void OnExit() {
			WindowManager.instance.RemoveCurrentFullScreenWindow();
		}
	}
}
