/*
 * Shows one trade offer as a selectable card. On each UI update it builds the item view once,
 * shows gold or gems as the price, and in Request mode shows how many of the item the user holds.
 * Selecting the card opens a confirmation popup. When the popup exits, the card marks itself
 * selected and fires the static disableItem event, which turns off the button of every subscribed
 * card. Data updates reported by the popup are merged into the trade data and the card is redrawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace Bellanor {
public class TradeItemControl : SelectableObjectControl {
	/// <summary>
	/// Shared by all live cards: each one subscribes in Start and unsubscribes in OnDestroy.
	/// </summary>
	public static Action disableItem;

	public ButtonController selectionButton;
	public ItemControl itemPrefab;
	private ItemControl itemControl;
	public RectTransform itemContent;
	public Image goldIcon;
	public Image gemsIcon;
	public TextMeshProUGUI itemQuantity;
	public TextMeshProUGUI itemPrice;

	public RectTransform inventoryPanel;
	public TextMeshProUGUI inventoryQuantity;

	public TradeConfirmation buyConfirmationPrefab;

	public Material desaturate;
	private Material _desaturate;

	public Material redMat;
	public Material defaultMat;

	public struct CardData {
		public TradeControl.Mode mode;
		public TradeItemData tData;

		public CardData (TradeControl.Mode mode, TradeItemData tData) {
			this.mode = mode;
			this.tData = tData;
		}
	}
	/// <summary>
	/// data holds a boxed CardData. tData returns null when no data is set, but mode casts
	/// directly, so it needs data to be set.
	/// </summary>
	private TradeItemData tData { get { return data == null ? null : ((CardData)data).tData; } }
	private TradeControl.Mode mode { get { return ((CardData)data).mode; } }

	protected override void Start () {
		base.Start();

		disableItem += OnDisableItem;

		selectionButton.onClick.AddListener(OnSelection);
	}

	protected override void OnDestroy () {
		base.OnDestroy();

		disableItem -= OnDisableItem;

		selectionButton.onClick.RemoveListener(OnSelection);
	}

	protected override void Initialize () {
		base.Initialize();
	}

	protected override void Shutdown () {
		base.Shutdown();

		data = null;
		if (itemControl != null)
			itemControl.data = null;
	}

	private void OnDisableItem () {
		selectionButton.interactable = false;
	}

	protected override void OnUpdateUI () {
		if (tData != null) {
			if (_desaturate == null)
				_desaturate = Instantiate(desaturate) as Material;

			if (itemControl == null) {
				itemControl = Clone<ItemControl>(itemPrefab);
				itemControl.SetParent(itemContent);
				itemControl.fxSize = ItemControl.FxSize.Small;
			}
			itemControl.data = tData;

			// Gold takes priority. For example, Gold 0 and Gems 50 shows the gems icon and a price
			// of 50.
			goldIcon.gameObject.SetActive(tData.Gold > 0);
			gemsIcon.gameObject.SetActive(tData.Gold == 0);
			itemQuantity.text = "x"+Utils.FormatNumber(tData.Count, ',');
			itemPrice.text = Utils.abreviateNumber((tData.Gold > 0 ? tData.Gold : tData.Gems), 1);

			InventoryItemProxy item = Game.instance.user.FindInventoryItemProxy(tData.ItemUid, tData.Quality, 1L);
			long price = InventoryItem.FindItemPriceByQuality(Game.instance.data.FindItem(tData.ItemUid), tData.Quality);

			if (mode == TradeControl.Mode.Request) {
				inventoryPanel.gameObject.SetActive(true);
				if (item != null) {
					inventoryQuantity.text = item.Quantity+"";
					inventoryQuantity.fontSharedMaterial = defaultMat;
				} else {
					inventoryQuantity.text = "0";
					inventoryQuantity.fontSharedMaterial = redMat;
				}
			} else {
				inventoryPanel.gameObject.SetActive(false);
			}
			// In Request mode a held quantity of zero, or no matching item, also disables the
			// button, matching the red "0" shown above.
			selectionButton.interactable = tData != null && tData.Count > 0 && (mode != TradeControl.Mode.Request || (item != null && item.Quantity != 0));
		}
	}

	private void OnSelection () {
		TradeConfirmation confirmation = Clone(buyConfirmationPrefab, false);
		confirmation.tradeMode = mode;
		// This fires for every subscribed card, including this one, so no further offer can be
		// chosen.
		confirmation.onExit += () => { selected = true; Utils.Fire(disableItem); };
		confirmation.onTradeItemDataChange += (Dictionary<string, object> dataUpdate) => { tData.UpdateFrom(dataUpdate); UpdateUI(); };
		confirmation.data = tData;
		WindowManager.instance.SetPopupWindow(confirmation, true, false);
	}
}

}
