/*
 * Drives the panel where a player sets up or inspects one trade slot: offering an inventory stack,
 * or requesting an item, for gold or gems. The bound Trade in data decides the layout. An empty
 * slot (Creation 0) lets the player pick an item through an inventory view, while a created trade
 * is shown read-only with a cancel button. Offer picks land in _inventoryItemProxy and request
 * picks in _itemData; a mode switch, a trade change or a second tap on the item area clears both
 * and redraws. Typed price and quantity are committed into realPrice and realQuantity, clamped
 * against funds, stock and game constants, and written back with input listeners detached. Create
 * and cancel send server commands keyed by the trade's index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
	public class TradeDetailControl : ObjectControl
	{
		#region Types

		public enum Mode
		{
			Offer,
			Request,
		}

		#endregion

		#region Public

		/// <summary>
		/// Current side of the trade; its default, Offer, matches the offer button that Start
		/// toggles on.
		/// </summary>
		private Mode _mode;
		public ButtonToggleController offerButton;
		public ButtonToggleController requestButton;
		public ItemControl itemPrefab;
		/// <summary>
		/// Preview of the chosen item, built from itemPrefab on the first redraw and reused
		/// afterwards.
		/// </summary>
		private ItemControl itemControl;
		public RectTransform itemContent;
		/// <summary>
		/// Hint label shown while no item is chosen; during a slot cooldown it shows the cooldown
		/// title instead.
		/// </summary>
		public TextMeshProUGUI addItem;
		public Image removeItem;
		public ButtonController itemContentButton;
		public TextMeshProUGUI priceText;
		public InputField priceInput;
		/// <summary>
		/// Revealed only when the player's level is below the minimum for trading in gems.
		/// </summary>
		public RectTransform gemsMinLevelContent;
		public TextMeshProUGUI gemsMinLevel;
		public TextMeshProUGUI taxText;
		public TextMeshProUGUI quantityText;
		public InputField quantityInput;
		public ButtonToggleController gemsToggleButton;
		public ButtonToggleController goldToggleButton;
		public Image gemImage;
		public Image goldImage;
		public TextMeshProUGUI qualityText;
		public TextMeshProUGUI qualityTextOverSlider;
		/// <summary>
		/// Font materials indexed by quality number; the slider handler and the read-only view both
		/// index this array directly, so every quality value must be a valid index.
		/// </summary>
		public Material[] qualitiesFont;
		public Slider qualitySlider;
		public ButtonController createButton;
		public ButtonController cancelButton;
		public ConfirmPopupControl confirmPrefab;
		#endregion

		#region Private

		/// <summary>
		/// Committed quantity and price, clamped by _UpdateQuantity and _UpdatePrice and written
		/// back into the inputs; _OnCreate sends the fields' text, not these values.
		/// </summary>
		private long realQuantity;
		private long realPrice;
		/// <summary>
		/// Offer pick; request picks go to _itemData, and both are always cleared together.
		/// </summary>
		private InventoryItemProxy _inventoryItemProxy;
		private ItemData _itemData;

		#endregion

		#region Property
			
		public Mode mode
		{
			get { return _mode; }
			set
			{
				// Any pick is dropped on a side switch, because an inventory stack chosen for an
				// offer and an item chosen for a request are kept in different fields.
				if (_mode != value)
				{
					_itemData = null;
					_inventoryItemProxy = null;
					_mode = value;
					UpdateUI();
				}
			}
		}

		public override object data
		{
			get { return base.data; }
			set
			{
				if (trade != value)
				{
					if (trade != null)
					{
						// Detach from the old trade first so its later changes stop redrawing this
						// panel.
						trade.callbackContext.onChanges -= _OnTradeChanges;
						// Only a new trade that is an empty slot off cooldown clears the old choice.
						if (value is Trade && (value as Trade).Creation == 0 && (value as Trade).CooldownLocalCompleteAt <= System.DateTime.Now)
						{
							// Runs while the old trade is still bound, because base.data is
							// replaced only below.
							_OnItem();
						}
					}
					// Any pick belonged to the previous slot, so it is discarded before the new
					// trade is stored.
					_itemData = null;
					_inventoryItemProxy = null;
					base.data = value;
					if (trade != null)
					{
						trade.callbackContext.onChanges += _OnTradeChanges;
					}
				}
				else if (trade != null)
				{
					// Assigning the same trade again acts like a tap on the item area: it clears
					// the current pick or opens the inventory picker.
					_OnItem();
				}
			}
		}

		private Trade trade
		{
			get { return data as Trade; }
		}

		public InventoryItemProxy inventoryItemProxy
		{
			get { return _inventoryItemProxy; }
			set
			{
				_inventoryItemProxy = value;
				UpdateUI();
			}
		}

		public ItemData itemData
		{
			get
			{
				// An explicit request pick wins; otherwise the offered stack's item is returned,
				// so in Offer mode this still yields the item being offered.
				if (_itemData != null)
				{
					return _itemData;
				}
				if (inventoryItemProxy != null)
				{
					return inventoryItemProxy.InventoryItem.itemData;
				}

				return null;
			}
			set
			{
				_itemData = value;
				UpdateUI();
			}
		}

		/// <summary>
		/// Reads the typed text directly; empty, non-numeric or out-of-range text yields 0 instead
		/// of throwing.
		/// </summary>
		private long price
		{
			get
			{
				try
				{
					return Convert.ToInt64(priceInput.text);
				}
				catch (Exception)
				{
					return 0;
				}
			}
		}

		private long quantity
		{
			get
			{
				try
				{
					return Convert.ToInt64(quantityInput.text);
				}
				catch (Exception)
				{
					return 0;
				}
			}
		}

		#endregion

		#region Lifecycle

		protected override void Start()
		{
			base.Start();
			// Static labels are looked up by key in the game's text table.
			offerButton.text = Game.instance.text.GetText("offer");
			requestButton.text = Game.instance.text.GetText("request");
			quantityText.text = Game.instance.text.GetText("quantity");
			qualityText.text = Game.instance.text.GetText("quality");
			createButton.text = Game.instance.text.GetText("create");
			cancelButton.text = Game.instance.text.GetText("cancel");
			qualityTextOverSlider.text = Game.instance.text.GetText("item_quality_0");
			qualityTextOverSlider.fontSharedMaterial = qualitiesFont[0];
			qualitySlider.onValueChanged.AddListener(_OnQualitySlider);
			createButton.onClick.AddListener(_OnCreate);
			cancelButton.onClick.AddListener(_OnCancel);
			offerButton.onClick.AddListener(_OnOffer);
			requestButton.onClick.AddListener(_OnRequest);
			itemContentButton.onClick.AddListener(_OnItem);
			gemsToggleButton.onClick.AddListener(_OnGemsToggle);
			goldToggleButton.onClick.AddListener(_OnGoldToggle);
			// Attached here and detached around every programmatic text write; _UnregisterInputs
			// in OnDestroy removes them for good.
			_RegisterInputs();
			offerButton.isToggled = true;
			UpdateUI();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			qualitySlider.onValueChanged.RemoveListener(_OnQualitySlider);
			createButton.onClick.RemoveListener(_OnCreate);
			cancelButton.onClick.RemoveListener(_OnCancel);
			offerButton.onClick.RemoveListener(_OnOffer);
			requestButton.onClick.RemoveListener(_OnRequest);
			itemContentButton.onClick.RemoveListener(_OnItem);
			gemsToggleButton.onClick.RemoveListener(_OnGemsToggle);
			goldToggleButton.onClick.RemoveListener(_OnGoldToggle);
			_UnregisterInputs();
			if (trade != null)
			{
				trade.callbackContext.onChanges -= _OnTradeChanges;
			}
		}

		#endregion

		#region UI

		/// <summary>
		/// With no trade bound only the item area is reset.
		/// </summary>
		protected override void OnUpdateUI()
		{
			// Built once, then only its quality and data change on later redraws.
			if (itemControl == null)
			{
				itemControl = Control.Clone(itemPrefab);
				itemControl.SetParent(itemContent);
				itemControl.fxSize = ItemControl.FxSize.Big;
			}
			// Both action buttons are hidden on every redraw; the branches below show whichever
			// applies.
			createButton.gameObject.SetActive(false);
			cancelButton.gameObject.SetActive(false);
			gemsMinLevelContent.gameObject.SetActive(false);
			addItem.text = Game.instance.text.GetText("tap_to_trade");
			_UpdateTaxes();

			// Nothing more to show while no trade is bound.
			if (trade == null)
			{
				return;
			}

			// Creation 0 marks an empty, editable slot; any other value is an existing trade shown
			// read-only.
			if (trade.Creation == 0)
			{
				// While the cooldown runs, the hint shows the cooldown title, and _OnItem refuses
				// to open the picker until the local completion time has passed.
				if (trade.CooldownLocalCompleteAt > DateTime.Now)
				{
					Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericClick);
					addItem.text = Game.instance.text.GetText("trade_slot_cooldown_title");
				}
				offerButton.interactable = true;
				requestButton.interactable = true;
				goldToggleButton.interactable = true;
				// Gems pricing unlocks at tradeGemsMinLevel; below it the toggle is disabled and
				// the required level is displayed.
				gemsToggleButton.interactable = Game.instance.user.Level >= Game.instance.data.constants.tradeGemsMinLevel;
				
				if (!gemsToggleButton.interactable)
				{
					gemsMinLevelContent.gameObject.SetActive(true);
					gemsMinLevel.text = Game.instance.data.constants.tradeGemsMinLevel.ToString();
				}

				if (mode == Mode.Offer)
				{
					if (inventoryItemProxy != null)
					{
						createButton.gameObject.SetActive(true);
						removeItem.gameObject.SetActive(true);
						addItem.gameObject.SetActive(false);
						itemControl.quality = 0;
						itemControl.data = inventoryItemProxy;
						qualitySlider.value = (int)inventoryItemProxy.Quality;
						priceInput.interactable = true;

						if (goldToggleButton.isToggled)
						{
							// Items of type "si" or "ch" start without a suggested gold price,
							// leaving the field empty; other stacks start at their own price.
							if (inventoryItemProxy.ItemData.type != "si" && inventoryItemProxy.ItemData.type != "ch")
							{
								realPrice = inventoryItemProxy.Price;
							}
							else
							{
								realPrice = 0;
							}
						}
						else if (gemsToggleButton.isToggled)
						{
							// A gems price starts at the minimum allowed gem price.
							realPrice = Game.instance.data.Constants.tradeMinGems;
						}
						// Every new pick starts at one unit; _UpdateQuantity then applies the
						// caps.
						realQuantity = 1;
						quantityInput.interactable = true;
						// An offered stack keeps its own quality, so the slider only displays it.
						qualitySlider.interactable = false;
					}
					else
					{
						itemControl.quality = 0;
						itemControl.data = null;
						removeItem.gameObject.SetActive(false);
						addItem.gameObject.SetActive(true);
						priceInput.interactable = false;
						quantityInput.interactable = false;
						qualitySlider.interactable = false;
						qualitySlider.value = 0;
						// Also resets the quality label and font to level 0.
						_OnQualitySlider(0);
						realPrice = 0;
						realQuantity = 0;
					}
				}
				else if (mode == Mode.Request)
				{
					if (itemData != null)
					{
						createButton.gameObject.SetActive(true);
						removeItem.gameObject.SetActive(true);
						addItem.gameObject.SetActive(false);
						// For requests, the preview shows the quality currently set on the slider.
						itemControl.quality = Convert.ToInt32(qualitySlider.value);
						itemControl.data = itemData;
						priceInput.interactable = true;

						if (goldToggleButton.isToggled)
						{
							if (itemData.type != "si" && itemData.type != "ch")
							{
								realPrice = itemData.price;
							}
							else
							{
								realPrice = 0;
							}
						}else if (gemsToggleButton.isToggled)
						{
							realPrice = Game.instance.data.Constants.tradeMinGems;
						}
						realQuantity = 1;
						quantityInput.interactable = true;
						// Requests for "ch" or "si" items have no selectable quality.
						qualitySlider.interactable = itemData.type != "ch" && itemData.type != "si";
					}
					else
					{
						itemControl.quality = 0;
						itemControl.data = null;
						removeItem.gameObject.SetActive(false);
						addItem.gameObject.SetActive(true);
						priceInput.interactable = false;
						quantityInput.interactable = false;
						qualitySlider.interactable = false;
						realPrice = 0;
						realQuantity = 0;
						qualitySlider.value = 0;
						_OnQualitySlider(0);
					}
				}
				// Create starts disabled; _UpdatePrice and _UpdateQuantity below enable it once
				// both price and quantity are above zero.
				createButton.interactable = false;
			}
			else
			{
				addItem.gameObject.SetActive(false);
				removeItem.gameObject.SetActive(false);
				offerButton.interactable = false;
				requestButton.interactable = false;
				// The read-only view mirrors the stored trade: its type selects the side, and
				// whichever of gold or gems is positive selects the currency.
				offerButton.isToggled = trade.Data.Type == "offer";
				requestButton.isToggled = trade.Data.Type == "request";
				cancelButton.gameObject.SetActive(true);
				itemControl.quality = 0;
				itemControl.data = trade.Data;
				priceInput.interactable = false;
				quantityInput.interactable = false;
				qualitySlider.interactable = false;

				if (trade.Data.Gold > 0)
				{
					realPrice = trade.Data.Gold;
					goldToggleButton.isToggled = true;
					gemsToggleButton.isToggled = false;
				}
				else if(trade.Data.Gems >0)
				{
					realPrice = trade.Data.Gems;
					gemsToggleButton.isToggled = true;
					goldToggleButton.isToggled = false;
				}

				goldToggleButton.interactable = false;
				gemsToggleButton.interactable = false;

				realQuantity = trade.Data.Quantity;
				qualitySlider.value = (int)trade.Data.Quality;
				_UpdateTaxes();
				String value = Game.instance.text.GetText("item_quality_" + trade.Data.Quality);
				qualityTextOverSlider.text = value;
				// The stored quality is used as an index into qualitiesFont.
				qualityTextOverSlider.fontSharedMaterial = qualitiesFont[Convert.ToInt32(trade.Data.Quality)];
			}

			// Price is clamped before quantity, so a Request price cap uses the quantity at that
			// moment, which is 1 for a fresh pick.
			_UpdatePrice();
			_UpdateQuantity();
		}

		#endregion

		#region Callbacks

		/// <summary>
		/// Any reported change to the bound trade discards the local pick and redraws from the
		/// trade's new state.
		/// </summary>
		private void _OnTradeChanges(object sender, CallbackArgs e)
		{
			_itemData = null;
			_inventoryItemProxy = null;
			UpdateUI();
		}

		/// <summary>
		/// The two currency toggles act as a radio pair; the price is clamped again because gold
		/// and gems have different limits.
		/// </summary>
		private void _OnGoldToggle()
		{
			gemsToggleButton.isToggled = false;
			goldToggleButton.isToggled = true;
			_UpdatePrice();
		}

		private void _OnGemsToggle()
		{
			goldToggleButton.isToggled = false;
			gemsToggleButton.isToggled = true;
			_UpdatePrice();
		}

		/// <summary>
		/// Runs when editing ends; a differing value is committed and then clamped and written back
		/// by _UpdatePrice.
		/// </summary>
		private void _OnPriceChange(String value)
		{
			if (String.IsNullOrEmpty(value))
			{
				if (realPrice != 0)
				{
					realPrice = 0;
					_UpdatePrice();
				}
			}
			else
			{
				if (realPrice != Convert.ToInt64(value))
				{
					realPrice = Convert.ToInt64(value);
					_UpdatePrice();
				}
			}
		}

		/// <summary>
		/// Same commit pattern for quantity, clamped and written back by _UpdateQuantity.
		/// </summary>
		private void _OnValidateQuantity(String value)
		{
			if (String.IsNullOrEmpty(value))
			{
				if (realQuantity != 0)
				{
					realQuantity = 0;
					_UpdateQuantity();
				}
			}
			else
			{
				if (realQuantity != Convert.ToInt64(value))
				{
					realQuantity = Convert.ToInt64(value);
					_UpdateQuantity();
				}
			}
		}

		/// <summary>
		/// Runs on each keystroke and caps the field at tradeMaxQuantity; listeners are detached so
		/// writing the capped text does not re-enter this handler.
		/// </summary>
		private void _MaxQuantityInput(String value)
		{
			if (!String.IsNullOrEmpty(value))
			{
				if (Convert.ToInt64(value) > Game.instance.data.Constants.tradeMaxQuantity)
				{
					_UnregisterInputs();
					quantityInput.text = Game.instance.data.Constants.tradeMaxQuantity.ToString();
					_RegisterInputs();
				}
			}
		}

		/// <summary>
		/// Keystroke cap for price, using the gold or gems maximum for the active toggle.
		/// </summary>
		private void _MaxPriceInput(String value)
		{
			if (!String.IsNullOrEmpty(value))
			{
				_UnregisterInputs();
				if (goldToggleButton.isToggled && Convert.ToInt64(value) > Game.instance.data.Constants.tradeMaxGold)
				{
					priceInput.text = Game.instance.data.Constants.tradeMaxGold.ToString();
				}
				else if (gemsToggleButton.isToggled && Convert.ToInt64(value) > Game.instance.data.Constants.tradeMaxGems)
				{
					priceInput.text = Game.instance.data.Constants.tradeMaxGems.ToString();
				}
				_RegisterInputs();
			}
		}

		/// <summary>
		/// Clamps realPrice for the active currency. In Request mode the total must be affordable:
		/// with 500 gold, quantity 4 and price 200, 4 × 200 = 800 exceeds 500, so the price becomes
		/// 500 / 4 = 125. The currency maximum applies next, and for gems also the minimum.
		/// </summary>
		private void _UpdatePrice()
		{
			createButton.interactable = false;

			if (realPrice <= 0)
			{
				realPrice = 0;
			}
			else
			{
				if (goldToggleButton.isToggled)
				{
					if (realQuantity > 0 && mode == Mode.Request && Game.instance.user.Gold < realQuantity * realPrice)
					{
						realPrice = Mathf.FloorToInt(Utils.RealRound(Game.instance.user.Gold / realQuantity));
					}
					if (goldToggleButton.isToggled && realPrice > Game.instance.data.Constants.tradeMaxGold)
					{
						realPrice = Game.instance.data.Constants.tradeMaxGold;
					}
				}
				else if (gemsToggleButton.isToggled)
				{
					if (realQuantity > 0 && mode == Mode.Request && Game.instance.user.Gems < realQuantity * realPrice)
					{
						realPrice = Mathf.FloorToInt(Utils.RealRound(Game.instance.user.Gems / realQuantity));
					}
					if (realPrice > Game.instance.data.Constants.tradeMaxGems)
					{
						realPrice = Game.instance.data.Constants.tradeMaxGems;
					}
					if (realPrice < Game.instance.data.Constants.tradeMinGems)
					{
						realPrice = Game.instance.data.Constants.tradeMinGems;
					}
				}
			}
			createButton.interactable = realPrice > 0 && realQuantity > 0;
			_UpdateTaxes();
			_UnregisterInputs();
			// Zero is shown as an empty field rather than "0".
			priceInput.text = realPrice == 0 ? string.Empty : realPrice.ToString();
			_RegisterInputs();
		}

		/// <summary>
		/// Clamps realQuantity. An offer cannot exceed the stack: 10 typed against a stack of 7
		/// becomes 7. A request must be affordable: 5 at 30 gems costs 150, so with 90 gems it
		/// becomes 90 / 30 = 3. tradeMaxQuantity caps every case.
		/// </summary>
		private void _UpdateQuantity()
		{
			createButton.interactable = false;

			if (realQuantity <= 0)
			{
				realQuantity = 0;
			}
			else
			{
				if (mode == Mode.Offer && inventoryItemProxy != null)
				{
					if (realQuantity > inventoryItemProxy.Quantity)
					{
						realQuantity = inventoryItemProxy.Quantity;
					}
				}
				else if (mode == Mode.Request)
				{
					if (goldToggleButton.isToggled && realPrice > 0 && Game.instance.user.Gold < realQuantity * realPrice)
					{
						realQuantity = Mathf.FloorToInt(Utils.RealRound(Game.instance.user.Gold / realPrice));
					}
					else if (gemsToggleButton.isToggled && realPrice > 0 && Game.instance.user.Gems < realQuantity * realPrice)
					{
						realQuantity = Mathf.FloorToInt(Utils.RealRound(Game.instance.user.Gems / realPrice));
					}
				}
			}
			
			if (realQuantity > Game.instance.data.Constants.tradeMaxQuantity)
			{
				realQuantity = Game.instance.data.Constants.tradeMaxQuantity;
			}

			createButton.interactable = realPrice > 0 && realQuantity > 0;
			_UpdateTaxes();
			_UnregisterInputs();
			quantityInput.text = realQuantity == 0 ? string.Empty : realQuantity.ToString();
			_RegisterInputs();
		}

		/// <summary>
		/// Shows the currency label, icon and tax line, with gold shown when neither toggle is on.
		/// The displayed tax is 100 minus the constant times 100, rounded; a constant of 0.95 is
		/// shown as 5.
		/// </summary>
		private void _UpdateTaxes()
		{
			if (goldToggleButton.isToggled)
			{
				taxText.text = string.Format(Game.instance.text.GetText("trade_gold_tax"), Math.Round(100-(100*Game.instance.data.constants.tradeTaxGold)));
				priceText.text = Game.instance.text.GetText("price_gold");
				gemImage.gameObject.SetActive(false);
				goldImage.gameObject.SetActive(true);
			
			}else if (gemsToggleButton.isToggled)
			{
				taxText.text = string.Format(Game.instance.text.GetText("trade_gems_tax"), Math.Round(100-(100*Game.instance.data.constants.tradeTaxGems)));
				priceText.text = Game.instance.text.GetText("price_gems");
				gemImage.gameObject.SetActive(true);
				goldImage.gameObject.SetActive(false);
			}
			else
			{
				taxText.text = string.Format(Game.instance.text.GetText("trade_gold_tax"), Math.Round(100-(100*Game.instance.data.constants.tradeTaxGold)));
				priceText.text = Game.instance.text.GetText("price_gold");
				gemImage.gameObject.SetActive(false);
				goldImage.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Shows the quality name and font for the slider value; the preview is refreshed only
		/// while a trade is bound and an item is chosen.
		/// </summary>
		private void _OnQualitySlider(float value)
		{
			String qualityName = Game.instance.text.GetText("item_quality_" + value);
			qualityTextOverSlider.text = qualityName;
			qualityTextOverSlider.fontSharedMaterial = qualitiesFont[Convert.ToInt32(value)];
			if (trade != null && itemData != null && itemControl != null)
			{
				itemControl.quality = Mathf.RoundToInt(value);
				itemControl.data = itemData;
			}
		}

		private void _OnOffer()
		{
			mode = Mode.Offer;
		}

		private void _OnRequest()
		{
			mode = Mode.Request;
		}

		/// <summary>
		/// One command object serves both create and cancel requests.
		/// </summary>
		private ServerCommand _command = new ServerCommand();

		/// <summary>
		/// Only an empty slot can be created. The currency not toggled is sent as 0; offers send
		/// the stack's uid and own quality, requests the item uid and the slider's quality.
		/// </summary>
		private void _OnCreate()
		{
			if (trade != null && trade.Creation == 0)
			{
				if (mode == Mode.Offer)
				{
					_command.Send("command", "TradeCreateOffer",
						"trade", trade.Index,
						"itemQuantity", quantity,
						"itemUid", inventoryItemProxy.Uid,
						"itemQuality", inventoryItemProxy.Quality,
						"gold", goldToggleButton.isToggled ? price : 0,
						"gems", gemsToggleButton.isToggled ? price : 0);
				}
				else if (mode == Mode.Request)
				{
					_command.Send("command", "TradeCreateRequest",
						"trade", trade.Index,
						"itemQuantity", quantity,
						"itemUid", itemData.uid,
						"itemQuality", qualitySlider.value,
						"gold", goldToggleButton.isToggled ? price : 0,
						"gems", gemsToggleButton.isToggled ? price : 0);
				}
			}
		}

		/// <summary>
		/// Only an existing trade can be cancelled, and only after the player confirms in a popup.
		/// </summary>
		private void _OnCancel()
		{
			if (trade != null && trade.Creation > 0)
			{
				ConfirmPopupControl popup = Control.Clone(confirmPrefab, false);
				string itemUid = trade.Data.Uid;
				InventoryItemProxy invEntry = Game.instance.user.FindInventoryItemProxyByUid(itemUid, 0);
				String message = String.Empty;
				// If cancelling an "si" offer would return more than storage capacity allows
				// alongside what is already held, an overload warning is put before the usual
				// question.
				if (invEntry != null && mode == Mode.Offer && invEntry.ItemData.type == "si" && invEntry.Quantity + trade.Data.Quantity > Game.instance.user.StorageCapacity)
				{
					message = string.Format("{0} {1}", Game.instance.text.GetText("trade_cancel_si_overload"), Game.instance.text.GetText("trade_cancel"));
				}
				else
				{
					message = Game.instance.text.GetText("trade_cancel");
				}
				if (trade.willBeInCooldown)
				{
					message = message + "\n" + Game.instance.text.GetText("trade_will_be_in_cooldown");
				}
				popup.Init(Game.instance.text.GetText("trade_cancel_title"),
					message,
					Game.instance.text.GetText("yes"),
					result =>
					{
						if (result == ConfirmPopupControl.DialogResult.Confirm)
						{
							// trade is read again when the callback runs, so the command targets
							// whichever trade is bound when the player confirms.
							_inventoryItemProxy = null;
							_itemData = null;
							_command.Send("command", "TradeCancel", "trade", trade.Index);
						}
					},
					null, Game.instance.text.GetText("no"));

				WindowManager.instance.SetPopupWindow(popup);
			}

		}

		/// <summary>
		/// On an editable slot, a tap clears the current pick if there is one; otherwise it opens
		/// the inventory view for the current side. The chosen entry goes through the public
		/// setters, which redraw. Existing or cooling-down slots only play a click.
		/// </summary>
		private void _OnItem()
		{
			if (trade != null && trade.Creation == 0 && trade.CooldownLocalCompleteAt <= DateTime.Now)
			{
				if (itemData != null || inventoryItemProxy != null)
				{
					Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericClick);
					_itemData = null;
					_inventoryItemProxy = null;
					UpdateUI();
				}
				else
				{
					Game.instance.soundManager.PlaySound(eSoundId.eSFX_CardListOpen);
					ViewInventory view = Game.instance.views.ViewCreate<ViewInventory>();
					if (mode == Mode.Offer)
					{
						view.contextObject = "offer";
						view.onInventoryItemProxySelected += (iip) =>
						{
							inventoryItemProxy = iip;
							view.ViewClose();
						};
					}
					else
					{
						view.contextObject = "request";
						view.onItemDataSelected += (iData) =>
						{
							itemData = iData;
							view.ViewClose();
						};
					}

					view.ViewShow();
				}
			}
			else
			{
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericClick);
			}
            
		}

		public void PlaySoundOnSliderClick()
		{
			Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericClick);
		}

		public void PlaySoundOnWriting()
		{
			Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericClick);
		}

		/// <summary>
		/// Keep this list in step with _UnregisterInputs so each detach removes exactly what was
		/// attached.
		/// </summary>
		private void _RegisterInputs()
		{
			quantityInput.onEndEdit.AddListener(_OnValidateQuantity);
			quantityInput.onValueChange.AddListener(_MaxQuantityInput);
			priceInput.onEndEdit.AddListener(_OnPriceChange);
			priceInput.onValueChange.AddListener(_MaxPriceInput);
		}

		private void _UnregisterInputs()
		{
			quantityInput.onEndEdit.RemoveListener(_OnValidateQuantity);
			quantityInput.onValueChange.RemoveListener(_MaxQuantityInput);
			priceInput.onEndEdit.RemoveListener(_OnPriceChange);
			priceInput.onValueChange.RemoveListener(_MaxPriceInput);
		}

		#endregion
	}
}
