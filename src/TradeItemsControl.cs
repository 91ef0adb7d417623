using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// The market list of the trade house: the offers (or requests) of other players, fetched with
	/// GetTradeItems for the trade control's mode and shown as TradeItemControl cards filtered by
	/// the trade filters ("all"; "fav" is the chests button on this screen; else an item type).
	/// </summary>
	public class TradeItemsControl : Control {
		public ListView listView;
		public TextMeshProUGUI emptyText;

		public TradeControl tradeControl { get; set; }

		private readonly ServerCommand _command = new ServerCommand();
		private List<TradeItemData> _items = new List<TradeItemData>();
		private TradeControl.Mode _itemsMode = TradeControl.Mode.Offer;

		public List<TradeItemData> items {
			get { return _items; }
		}

		protected override void Start() {
			base.Start();
			_command.ignorePrevCall = true;
			// A card is marked selected when its confirmation closes (the cards stay disabled
			// meanwhile): the list is fetched again.
			listView.onObjectSelected += RefreshItems;
			RefreshItems();
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			listView.onObjectSelected -= RefreshItems;
			_command.ClearCallbacks();
		}

		private TradeControl.Mode mode {
			get { return tradeControl != null ? tradeControl.mode : TradeControl.Mode.Offer; }
		}

		private string currentFilter {
			get {
				if (tradeControl == null || tradeControl.tradeFilters == null || tradeControl.tradeFilters.toggleGroup == null || tradeControl.tradeFilters.toggleGroup.selected == null) {
					return "all";
				}
				return tradeControl.tradeFilters.currentFilter;
			}
		}

		/// <summary>
		/// Shows the cached list for the mode at once (filtered), and asks the server for the
		/// current one.
		/// </summary>
		public void RefreshItems() {
			TradeControl.Mode m = mode;
			if (m == TradeControl.Mode.MyStuff) {
				return;
			}
			if (m != _itemsMode) {
				_items = new List<TradeItemData>();
				_itemsMode = m;
			}
			FillList();

			_command.ClearCallbacks();
			_command.onServerResponseEvent += OnTradeItems;
			_command.Send("command", "GetTradeItems", "tradeType", m == TradeControl.Mode.Request ? Trade.REQUEST : Trade.OFFER);
		}

		private void OnTradeItems() {
			_command.onServerResponseEvent -= OnTradeItems;
			GetTradeItemsEvent evt = _command.GetResponseEvent<GetTradeItemsEvent>();
			if (evt == null || evt.items == null || this == null) {
				return;
			}

			List<TradeItemData> items = new List<TradeItemData>();
			foreach (object o in evt.items) {
				Dictionary<string, object> d = o as Dictionary<string, object>;
				if (d != null) {
					TradeItemData tData = new TradeItemData();
					tData.UpdateFrom(d);
					items.Add(tData);
				}
			}
			_items = items;
			FillList();
		}

		public bool Matches(TradeItemData tData) {
			ItemData itemData = Game.instance.data.FindItem(tData.ItemUid);
			if (itemData == null) {
				return false;
			}
			string filter = currentFilter;
			if (string.IsNullOrEmpty(filter) || filter == "all") {
				return true;
			}
			if (filter == "fav") {
				return itemData.type == "ch";
			}
			return itemData.type == filter;
		}

		private void FillList() {
			listView.DeleteAll();
			foreach (TradeItemData tData in _items) {
				if (Matches(tData)) {
					listView.AddItem(new TradeItemControl.CardData(_itemsMode, tData));
				}
			}
			emptyText.gameObject.SetActive(listView.ItemCount == 0);
			emptyText.text = Game.instance.text.GetText("trade_no_items");
		}
	}
}
