/*
 * Banner above the inventory grid whose icon, colours, title and bottom totals line depend on the
 * inventory mode. Setting mode restyles the banner, shows the bottom line only for Inventory and
 * Craft, and refreshes it. The attached filters control triggers the same refresh through
 * RefreshCallback. In Craft mode the bound data is a crafting slot: a non-premium slot gets an
 * upgrade button that opens a premium-slot popup, and otherwise the upgraded colour scheme is
 * used.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Linq;

namespace Bellanor
{
	public class InventoryBannerControl : ObjectControl
	{
		public TextMeshProUGUI topText;
		public TextMeshProUGUI bottomText;
		public ImageLoader topImage;
		public Image bannerImage;
		public Color inventoryColor;
		public Color tradeColor;
		public Color craftColor;
		public Color upgradedColor;
		public Color totalCraftColor;
		public Color totalUpgradedCraftColor;
		public Color totalInventoryColor;

		public Material inventoryMat, tradeMat, craftMat, upgradedMat;
		public ButtonController upgradeButton;

		Slot craftingSlot
		{
			get { return data as Slot; }
			set { data = value; }
		}

		InventoryFiltersControl _inventoryFilters;

		public InventoryFiltersControl inventoryFilters
		{
			get { return _inventoryFilters; }
			set
			{
				// The handler moves from the old filters control to the new one. Assigning null,
				// as Detach does, therefore only unsubscribes.
				if (_inventoryFilters != null)
					_inventoryFilters.RefreshCallback -= OnChangedFilters;
				_inventoryFilters = value;
				if (_inventoryFilters != null)
					_inventoryFilters.RefreshCallback += OnChangedFilters;
			}
		}

		InventoryControl.Mode _mode;

		public InventoryControl.Mode mode
		{
			get { return _mode; }

			set
			{
				_mode = value;
				// _isDefaultLayout is true while the bottom line is hidden. The line is shown and
				// refreshed on entering Inventory or Craft, hidden on leaving them, and refreshed
				// again when switching between the two.
				if (_isDefaultLayout && (value == InventoryControl.Mode.Inventory || value == InventoryControl.Mode.Craft))
				{
					bottomText.gameObject.SetActive(true);
					_isDefaultLayout = false;
					UpdateText();
				}
				else if (!_isDefaultLayout && value != InventoryControl.Mode.Inventory && value != InventoryControl.Mode.Craft)
				{
					bottomText.gameObject.SetActive(false);
					_isDefaultLayout = true;
				}
				else if (!_isDefaultLayout)
				{
					UpdateText();
				}

				// Trade modes and Transmuter set only the top text material. Their bottom line is
				// hidden, so its styling is left unchanged.
				switch (value)
				{
					case InventoryControl.Mode.Craft:
						topImage.LoadAsync("icon_crafting");
						bannerImage.color = craftColor;
						topText.text = Utils.FormatTitle(Game.instance.text.GetText("crafting_title", true, true));
						topText.fontSharedMaterial = craftMat;
						bottomText.fontSharedMaterial = craftMat;
						bottomText.color = totalCraftColor;
						break;
					case InventoryControl.Mode.QuestTrade:
					case InventoryControl.Mode.TradeRequest:
					case InventoryControl.Mode.TradeCity:
					case InventoryControl.Mode.Trade:
						topImage.LoadAsync("icon_trade");
						bannerImage.color = tradeColor;
						topText.text = Utils.FormatTitle(Game.instance.text.GetText("trade_title", true, true));
						topText.fontSharedMaterial = tradeMat;
						break;
					case InventoryControl.Mode.Transmuter:
						topImage.LoadAsync("icon_transmuter");
						bannerImage.color = inventoryColor;
						topText.text = Utils.FormatTitle(Game.instance.text.GetText("int_transmuter2019_transmuter01", true, true));
						topText.fontSharedMaterial = inventoryMat;
						break;
					default:
						topImage.LoadAsync("icon_chest");
						bannerImage.color = inventoryColor;
						topText.text = Utils.FormatTitle(Game.instance.text.GetText("inventory_title", true, true));
						topText.fontSharedMaterial = inventoryMat;
						bottomText.fontSharedMaterial = inventoryMat;
						bottomText.color = totalInventoryColor;
						break;
				}

				// Restyling runs before UpdateUI so that OnUpdateUI can override the Craft colours
				// for a premium or missing slot.
				UpdateUI();
			}
		}

		public override void Attach()
		{
			base.Attach();
			upgradeButton.onClick.AddListener(OnUpgrade);
		}

		public override void Detach()
		{
			upgradeButton.onClick.RemoveListener(OnUpgrade);
			inventoryFilters = null;
		
			base.Detach();
		}

		/// <summary>
		/// Starts true, so the first Inventory or Craft mode turns the bottom line on.
		/// </summary>
		bool _isDefaultLayout = true;

		void OnChangedFilters()
		{
			// Filter changes are ignored while the bottom line is hidden.
			if (!_isDefaultLayout)
			{
				UpdateText();
			}
		}

		void UpdateText()
		{
			if (inventoryFilters != null)
			{
				if (mode == InventoryControl.Mode.Inventory)
				{
					if (inventoryFilters.currentFilter == "all")
					{
						// With the all filter, the line shows used over total storage, such as
						// "<label>: 1,234/2000". Only the count is comma-grouped.
						bottomText.text = string.Format(Game.instance.text.GetText("inventory_total", true, true) + ": {0}/{1}", Utils.FormatNumber((long)Game.instance.user.InventoryCount, ','), Game.instance.user.StorageCapacity);
					}
					else
					{
						// Any other filter sums TotalQuantity over items whose type matches, with
						// fav mapped to type ch. No capacity is shown in this case.
						string filter = inventoryFilters.currentFilter == "fav" ? "ch" : inventoryFilters.currentFilter;
						long total = 0;
						foreach (InventoryItem itm in Game.instance.user.Inventory.Where(x => x.itemData.type == filter))
						{
							total += itm.TotalQuantity();
						}

						bottomText.text = string.Format(Game.instance.text.GetText("inventory_total", true, true) + ": {0}", Utils.FormatNumber(total, ','));
					}
				}
				else if (mode == InventoryControl.Mode.Craft)
				{
					// In Craft mode the line is only a label: recent for all, the proficiency
					// title for fav, and otherwise the filter name itself used as a text key.
					if (inventoryFilters.currentFilter == "all")
					{
						bottomText.text = Game.instance.text.GetText("recent", true, true);
					}
					else
					{
						if (inventoryFilters.currentFilter == "fav")
						{
							bottomText.text = Game.instance.text.GetText("proficiency_title", true, true);
						}
						else
						{
							bottomText.text = Game.instance.text.GetText(inventoryFilters.currentFilter, true, true);
						}
					}
				}
			}
		}

		private void OnUpgrade()
		{
			// Always resolves to the prefab PremiumSlot_slots.
			string prefabName = string.Format("PremiumSlot_{0}", "slots");
			var go = Game.instance.assets.CloneGameObject(prefabName);

			if (go != null)
			{
				var popup = go.GetComponent<PremiumSlotsPopupControl>();

				if (popup != null)
				{
					popup.data = craftingSlot;
					// After a purchase the banner reruns UpdateUI, so the button and colours
					// follow the slot's Premium state at that time.
					popup.OnBuyNow += () => { UpdateUI(); };

					WindowManager.instance.SetPopupWindow(popup);
				}
			}
		}

		protected override void OnUpdateUI()
		{
			if (mode == InventoryControl.Mode.Craft && craftingSlot != null && !craftingSlot.Premium)
			{
				upgradeButton.gameObject.SetActive(true);
				// Index is zero-based, so slot 0 appears as 1 in the upgrade text.
				upgradeButton.text = string.Format(Game.instance.text.GetText("premium_slot_upgrade", true, true), craftingSlot.Index + 1);
			}
			else
			{
				upgradeButton.gameObject.SetActive(false);
				// The upgraded scheme is applied both for a premium slot and when no slot is
				// bound.
				if (mode == InventoryControl.Mode.Craft)
				{
					bannerImage.color = upgradedColor;
					topText.fontSharedMaterial = upgradedMat;
					bottomText.fontSharedMaterial = upgradedMat;
					bottomText.color = totalUpgradedCraftColor;
				}
			}
		}
	}
}
