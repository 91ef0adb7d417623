using System;
using System.Collections.Generic;

namespace Bellanor {
	/// <summary>
	/// The avatar editor (ViewAvatar, which nothing opens). What the avatar and customization cards
	/// use of it: the family tabs (filters), the customization chosen per family (equiped), the
	/// events a card fires (onUnselect, onUnequip), the families in order and their part colours.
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

		/// <summary>
		/// The customization chosen per family.
		/// </summary>
		public Dictionary<string, ShopkeeperCustomizationData> equiped = new Dictionary<string, ShopkeeperCustomizationData>();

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
	}
}
