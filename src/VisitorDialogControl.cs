using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// The talk with a visitor in the shop. A buyer wants an item of the player's stock: the player
	/// sells it, refuses, or first haggles (surcharge, discount, compliment) or suggests another
	/// item. A seller offers an item: the player buys it, refuses, or bargains the price down.
	/// Every choice is applied to the local model at once (energy, visitor flags, the request) and
	/// queued as a dialog; the queue goes to the server in one VisitorDialog command when the talk
	/// ends (sell, buy, refuse, closing) or when FlushCommandStack is called (energy refill).
	/// Dialog entries are strings ("surcharge", "discount", "compliment", "bargain", "sell", "buy",
	/// "refuse"); a suggestion is {"suggest": itemUid, "quality": quality}.
	/// </summary>
	public class VisitorDialogControl : Control {
		public const string SURCHARGE = "surcharge";
		public const string DISCOUNT = "discount";
		public const string COMPLIMENT = "compliment";
		public const string SUGGEST = "suggest";
		public const string BARGAIN = "bargain";
		public const string SELL = "sell";
		public const string BUY = "buy";
		public const string REFUSE = "refuse";

		public TextMeshProUGUI visitorName;
		public TextMeshProUGUI visitorLevel;
		public ImageLoader visitorImage;
		public TextMeshProUGUI requestText;
		public TextMeshProUGUI priceText;
		public TextMeshProUGUI stockText;
		public RectTransform itemContent;
		public ItemControl itemPrefab;

		public ButtonController exitButton;
		public ButtonController sellButton;
		public ButtonController refuseButton;
		public TextMeshProUGUI sellEnergyText;
		public TextMeshProUGUI refuseEnergyText;

		public DialogButtonControl surchargeButton;
		public DialogButtonControl discountButton;
		public DialogButtonControl complimentButton;
		public DialogButtonControl suggestButton;
		public DialogButtonControl bargainButton;

		public ViewDialog view { get; set; }

		private Visitor _visitor;
		private ItemControl _itemControl;
		private readonly List<object> _commandStack = new List<object>();
		private bool _ended;

		public Visitor visitor {
			get { return _visitor; }
			set {
				_visitor = value;
				UpdateUI();
			}
		}

		public bool isSeller {
			get { return _visitor != null && _visitor.Type == Visitor.SELLER; }
		}

		/// <summary>
		/// The player's stock of the requested item at the requested quality (null if none).
		/// </summary>
		public InventoryItemProxy requestedItem {
			get {
				if (_visitor == null || string.IsNullOrEmpty(_visitor.RequestedUid)) {
					return null;
				}
				return Game.instance.user.FindInventoryItemProxyByUid(_visitor.RequestedUid, _visitor.RequestedQuality);
			}
		}

		public ItemData requestedItemData {
			get { return _visitor != null ? Game.instance.data.FindItem(_visitor.RequestedUid) : null; }
		}

		/// <summary>
		/// What the visitor pays (buyer) or asks (seller) now.
		/// </summary>
		public long price {
			get {
				ItemData itemData = requestedItemData;
				if (itemData == null) {
					return 0;
				}
				return isSeller ? _visitor.GetBuyPrice(itemData) : _visitor.GetSellPrice(itemData, requestedItem);
			}
		}

		protected override void Start() {
			base.Start();

			exitButton.onClick.AddListener(OnExit);
			sellButton.onClick.AddListener(OnSellOrBuy);
			refuseButton.onClick.AddListener(OnRefuse);

			surchargeButton.Init(Game.instance.text.GetText("dialog_surcharge", true));
			discountButton.Init(Game.instance.text.GetText("dialog_discount", true));
			complimentButton.Init(Game.instance.text.GetText("dialog_compliment", true));
			suggestButton.Init(Game.instance.text.GetText("dialog_suggest", true));
			bargainButton.Init(Game.instance.text.GetText("dialog_bargain", true));

			surchargeButton.onClick = OnSurcharge;
			discountButton.onClick = OnDiscount;
			complimentButton.onClick = OnCompliment;
			suggestButton.onClick = OnSuggest;
			bargainButton.onClick = OnBargain;

			Game.instance.user.Energy.onChange += OnUserChange;
			Game.instance.user.Gold.onChange += OnUserChange;

			UpdateUI();
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			exitButton.onClick.RemoveListener(OnExit);
			sellButton.onClick.RemoveListener(OnSellOrBuy);
			refuseButton.onClick.RemoveListener(OnRefuse);

			if (Game.instance != null && Game.instance.user != null) {
				Game.instance.user.Energy.onChange -= OnUserChange;
				Game.instance.user.Gold.onChange -= OnUserChange;
			}

			// Choices made and not sent still reach the server.
			FlushCommandStack();

			if (view != null) {
				view.hasBeenDestroyed = true;
				view.ViewClose();
			}
		}

		/// <summary>
		/// Sends the queued dialogs (if any) in one VisitorDialog command.
		/// </summary>
		public void FlushCommandStack() {
			if (_commandStack.Count == 0 || _visitor == null || Game.instance == null) {
				return;
			}

			List<object> dialogs = new List<object>(_commandStack);
			_commandStack.Clear();
			Game.instance.ServerSend("command", "VisitorDialog", "visitor", _visitor.Index, "dialogs", dialogs);
		}

		public void UpdateUI() {
			if (_visitor == null || sellButton == null) {
				return;
			}

			Customer customer = _visitor.Customer;
			ItemData itemData = requestedItemData;
			InventoryItemProxy stock = requestedItem;
			long energy = (long)Game.instance.user.Energy;
			bool canHaggle = Game.instance.user.CanDialog();

			if (customer != null) {
				visitorName.text = customer.data != null ? customer.data.name : (string)_visitor.Uid;
				visitorImage.LoadAsync(customer.headTextureName);
			}
			visitorLevel.text = _visitor.Level.ToString();

			if (itemData != null) {
				string quality = _visitor.RequestedQuality > 0 ? Game.instance.data.GetText("item_quality_" + _visitor.RequestedQuality) + " " : string.Empty;
				requestText.text = string.Format(Game.instance.text.GetText(isSeller ? "dialog_seller_request" : "dialog_buyer_request"), quality + Utils.FormatTitle(itemData.name, false));
				if (_itemControl == null) {
					_itemControl = Control.Clone<ItemControl>(itemPrefab, true);
					_itemControl.SetParent(itemContent);
				}
				_itemControl.quality = (int)_visitor.RequestedQuality;
				_itemControl.data = itemData;
			}
			priceText.text = Utils.FormatNumber(price, ',');
			stockText.text = isSeller ? string.Empty : Utils.FormatNumber(stock != null ? stock.Quantity : 0, ',');

			if (isSeller) {
				sellButton.text = Game.instance.text.GetText("dialog_buy", true);
				sellEnergyText.text = _visitor.BuyEnergyCost.ToString();
				sellButton.interactable = !_ended && itemData != null && (long)Game.instance.user.Gold >= price && energy >= _visitor.BuyEnergyCost;
			} else {
				sellButton.text = Game.instance.text.GetText("dialog_sell", true);
				sellEnergyText.text = _visitor.SellEnergyCost.ToString();
				sellButton.interactable = !_ended && stock != null && stock.Quantity > 0 && energy >= _visitor.SellEnergyCost;
			}
			refuseButton.text = Game.instance.text.GetText("dialog_refuse", true);
			refuseEnergyText.text = _visitor.RefuseEnergyCost.ToString();
			refuseButton.interactable = !_ended;

			// Haggling comes with the dialog options (level 3); a buyer is surcharged or
			// discounted once, complimented once; a seller is bargained while the price lasts.
			surchargeButton.visible = canHaggle && !isSeller;
			discountButton.visible = canHaggle && !isSeller;
			complimentButton.visible = canHaggle && !isSeller;
			suggestButton.visible = canHaggle && !isSeller;
			bargainButton.visible = canHaggle && isSeller;

			if (canHaggle && !isSeller) {
				bool priced = (bool)_visitor.HasBeenSurcharged || (bool)_visitor.HasBeenDiscounted;
				surchargeButton.interactable = !_ended && !priced && energy >= _visitor.SurchargeEnergyCost;
				surchargeButton.bottomText.text = _visitor.SurchargeEnergyCost.ToString();
				discountButton.interactable = !_ended && !priced && energy >= _visitor.DiscountEnergyCost;
				discountButton.bottomText.text = _visitor.DiscountEnergyCost.ToString();
				complimentButton.interactable = !_ended && !(bool)_visitor.HasBeenComplimented;
				complimentButton.bottomText.text = "+" + _visitor.ComplimentEnergyGain;
				suggestButton.interactable = !_ended;
			}
			if (canHaggle && isSeller) {
				bargainButton.interactable = !_ended && price > 1 && energy >= _visitor.BargainEnergyCost;
				bargainButton.bottomText.text = _visitor.BargainEnergyCost.ToString();
			}
		}

		/// <summary>
		/// Queues a dialog that costs energy; false (and a message) when energy is short.
		/// </summary>
		private bool Spend(long energyCost, object dialog) {
			long energy = (long)Game.instance.user.Energy;
			if (energy < energyCost) {
				Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("not_enough_energy", true), InfoPanel.MessageType.Error);
				return false;
			}
			if (energyCost != 0) {
				Game.instance.user.Energy.Set(energy - energyCost);
			}
			_commandStack.Add(dialog);
			return true;
		}

		public void OnSurcharge() {
			if (_ended || (bool)_visitor.HasBeenSurcharged || (bool)_visitor.HasBeenDiscounted) {
				return;
			}
			long cost = _visitor.SurchargeEnergyCost;
			if (Spend(cost, SURCHARGE)) {
				_visitor.Surcharge.Set(cost);
				_visitor.HasBeenSurcharged.Set(true);
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_DialogSurcharge);
				UpdateUI();
			}
		}

		public void OnDiscount() {
			if (_ended || (bool)_visitor.HasBeenSurcharged || (bool)_visitor.HasBeenDiscounted) {
				return;
			}
			long cost = _visitor.DiscountEnergyCost;
			if (Spend(cost, DISCOUNT)) {
				_visitor.Discount.Set(cost);
				_visitor.HasBeenDiscounted.Set(true);
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_DialogDiscount);
				UpdateUI();
			}
		}

		public void OnCompliment() {
			if (_ended || (bool)_visitor.HasBeenComplimented) {
				return;
			}
			long gain = _visitor.ComplimentEnergyGain;
			_commandStack.Add(COMPLIMENT);
			_visitor.HasBeenComplimented.Set(true);
			Game.instance.user.Energy.Set((long)Game.instance.user.Energy + gain);
			UpdateUI();
		}

		public void OnBargain() {
			if (_ended || !isSeller || price <= 1) {
				return;
			}
			if (Spend(_visitor.BargainEnergyCost, BARGAIN)) {
				_visitor.BargainCount.Set((long)_visitor.BargainCount + 1);
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_DialogDiscount);
				UpdateUI();
			}
		}

		/// <summary>
		/// Opens the inventory in visitor mode; the item picked becomes the visitor's request.
		/// </summary>
		public void OnSuggest() {
			if (_ended || isSeller) {
				return;
			}
			ViewInventory viewInventory = Game.instance.views.ViewCreate<ViewInventory>();
			viewInventory.contextObject = _visitor;
			viewInventory.onInventoryItemProxySelected += OnSuggestedItem;
			viewInventory.ViewShow();
		}

		public void OnSuggestedItem(InventoryItemProxy iip) {
			ViewInventory viewInventory = Game.instance.views.GetView<ViewInventory>();
			if (viewInventory != null) {
				viewInventory.onInventoryItemProxySelected -= OnSuggestedItem;
				viewInventory.ViewClose();
			}
			if (_ended || iip == null || iip.Quantity <= 0) {
				return;
			}

			Dictionary<string, object> dialog = new Dictionary<string, object>();
			dialog[SUGGEST] = iip.Uid;
			dialog["quality"] = (long)iip.Quality;
			if (Spend(_visitor.GetSuggestEnergyCost(iip.ItemData), dialog)) {
				_visitor.RequestedUid = iip.Uid;
				_visitor.RequestedQuality = iip.Quality;
				_visitor.CountChange.Set((long)_visitor.CountChange + 1);
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_DialogSuggest);
				UpdateUI();
			}
		}

		/// <summary>
		/// Sells the requested item to a buyer, or buys the offered item from a seller, and ends
		/// the talk.
		/// </summary>
		public void OnSellOrBuy() {
			if (_ended) {
				return;
			}

			if (isSeller) {
				if ((long)Game.instance.user.Gold < price) {
					Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("not_enough_gold", true), InfoPanel.MessageType.Error);
					return;
				}
				if (!Spend(_visitor.BuyEnergyCost, BUY)) {
					return;
				}
			} else {
				InventoryItemProxy stock = requestedItem;
				if (stock == null || stock.Quantity <= 0) {
					return;
				}
				if (!Spend(_visitor.SellEnergyCost, SELL)) {
					return;
				}
			}

			bool bought = isSeller;
			VisitorAI ai = FindVisitorAI();
			End();
			Game.instance.soundManager.PlaySound(eSoundId.eSFX_DialogTransaction);
			_visitor.TransactionSucceed();
			Close();

			// The coins fly between the visitor and the gold counter.
			if (ai != null) {
				if (bought) {
					Game.instance.fxManager.BuyItem(ai);
				} else {
					Game.instance.fxManager.SellItem(ai);
				}
			}
		}

		public void OnRefuse() {
			if (_ended) {
				return;
			}
			_commandStack.Add(REFUSE);
			End();
			Close();
		}

		private void OnExit() {
			Close();
		}

		private void End() {
			_ended = true;
			FlushCommandStack();
		}

		private void Close() {
			if (view != null) {
				view.ViewClose();
			} else {
				Control.Destroy(this);
			}
		}

		private VisitorAI FindVisitorAI() {
			foreach (VisitorAI ai in UnityEngine.Object.FindObjectsOfType<VisitorAI>()) {
				if (ai != null && ai.visitor == _visitor) {
					return ai;
				}
			}
			return null;
		}

		private void OnUserChange(object sender, CallbackArg e) {
			UpdateUI();
		}
	}
}
