/*
 * Shows one level unlock of an inventory item. The item and level passed in locate the unlock
 * data, which is looked up fresh on each refresh. Two static helpers turn an unlock into its
 * description text and image name, and other code can call them too. OnUpdateUI hides the control
 * when there is no unlock, and otherwise fills the text, the image and the progress toward the
 * required crafts.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// One level-up unlock of an item (UnlockInfo: the level and the item): what it gives, and
	/// the crafts it needs with the progress toward them.
	/// </summary>
	public class InventoryItemUnlockControl : ObjectControl {
		public class UnlockInfo {
			public long level;
			public InventoryItem inventoryItem;

			public UnlockInfo(long level, InventoryItem inventoryItem) {
				this.level = level;
				this.inventoryItem = inventoryItem;
			}

			public ItemUnlockData unlockData {
				// Null when there is no item. Otherwise the unlock is looked up by the item's uid
				// and this level.
				get { return inventoryItem != null ? Game.instance.data.FindItemUnlock(inventoryItem.Uid, level) : null; }
			}
		}

		public ImageLoader unlockImage;
		public TextMeshProUGUI descriptionText;
		public TextMeshProUGUI requiredText;
		public Slider progress;
		public Image doneImage;

		public UnlockInfo info {
			get { return data as UnlockInfo; }
		}

		/// <summary>
		/// The text of what an unlock gives.
		/// </summary>
		public static string GetDescription(ItemUnlockData unlock) {
			switch (unlock.type) {
				case ItemUnlockData.Type.Time:
				case ItemUnlockData.Type.TimeReduced:
					// Time kinds show the bonus as a percent off, and Price as a percent added.
					// Resource instead uses bonusQuantity as a plain amount removed.
					return string.Format("{0} -{1}%", Game.instance.text.GetText("item_level_up_time_description"), unlock.bonus);
				case ItemUnlockData.Type.Price:
					return string.Format("{0} +{1}%", Game.instance.text.GetText("item_level_up_price_description"), unlock.bonus);
				case ItemUnlockData.Type.Resource:
					return string.Format("{0} -{1}", Game.instance.text.GetText("item_level_up_resource_description"), unlock.bonusQuantity);
				case ItemUnlockData.Type.Quality:
					return Game.instance.text.GetText("item_level_up_quality_description");
				case ItemUnlockData.Type.Recipe:
					return string.Format("{0} {1}", Game.instance.text.GetText("blueprint_unlocked"), Utils.FormatTitle(Game.instance.text.GetItemNameByUid(unlock.bonus), false));
				case ItemUnlockData.Type.Power:
					// The localized format gets the quality text chosen by bonusQuantity and the
					// power's name. The PvP case falls back to the raw bonus when that power is
					// unknown.
					return string.Format(Game.instance.text.GetText("item_level_up_power_description2"), Game.instance.text.GetText("item_quality_" + unlock.bonusQuantity), Game.instance.text.GetPowerName(unlock.bonus));
				case ItemUnlockData.Type.PvPPower:
					PvpPowerData pvp = Game.instance.data.FindPvPPower(unlock.bonus);
					return string.Format(Game.instance.text.GetText("item_level_up_power_description2"), Game.instance.text.GetText("item_quality_" + unlock.bonusQuantity), pvp != null ? Game.instance.text.GetPvpPowerName(pvp) : unlock.bonus);
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// The image of an unlock: the bonus resource or item, or the kind's icon.
		/// </summary>
		public static string GetImageName(ItemUnlockData unlock) {
			switch (unlock.type) {
				case ItemUnlockData.Type.Time:
				case ItemUnlockData.Type.TimeReduced:
					return "icon_time";
				case ItemUnlockData.Type.Price:
					return "icon_coin";
				case ItemUnlockData.Type.Resource:
					// A bonus that names a known item uses that item's icon name. Any other bonus
					// is used as an image name as it is.
					return Game.instance.data.FindItem(unlock.bonus) != null ? unlock.bonus + "_icon" : unlock.bonus;
				case ItemUnlockData.Type.Recipe:
					return unlock.bonus + "_icon";
				case ItemUnlockData.Type.Quality:
					return "icon_quality";
				default:
					return unlock.bonus;
			}
		}

		protected override void OnUpdateUI() {
			ItemUnlockData unlock = info != null ? info.unlockData : null;
			// The control hides itself when no unlock exists for this item and level.
			gameObject.SetActive(unlock != null);
			if (unlock == null) {
				return;
			}

			descriptionText.text = GetDescription(unlock);
			unlockImage.LoadAsync(GetImageName(unlock));

			long crafted = info.inventoryItem.Crafted;
			// The count is capped at the requirement: 130 crafted of 100 shows "100/100". The
			// slider gets the raw count with a maximum of required.
			requiredText.text = string.Format("{0}/{1}", Utils.FormatNumber(System.Math.Min(crafted, unlock.required), ','), Utils.FormatNumber(unlock.required, ','));
			progress.minValue = 0;
			progress.maxValue = unlock.required;
			progress.value = crafted;
			// The done mark depends on the item's level, not on the craft count.
			doneImage.gameObject.SetActive(info.inventoryItem.Level >= info.level);
		}
	}
}
