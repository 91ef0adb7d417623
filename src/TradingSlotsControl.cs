/*
 * Keeps one toggle button for each entry in the user's trades list, reusing buttons by index. It
 * relabels them whenever the list or any of its entries changes. Start preselects the trade that
 * FindFreeTrade returns. A click stores that slot's trade, redraws the slots and raises
 * onTradeSelected with it. The selection is held by reference, so a slot shows as toggled only
 * while that same Trade object is at its index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// The player's own trade slots (user.Trades) as buttons: empty, locked, or the item posted
	/// with its incoming count. Picking one selects it and fires onTradeSelected.
	/// </summary>
	public class TradingSlotsControl : Control {
		public RectTransform slotsContent;
		public ButtonToggleController slotPrefab;

		public event Action<Trade> onTradeSelected;

		private readonly List<ButtonToggleController> _slots = new List<ButtonToggleController>();
		private Trade _selected;

		public Trade selected {
			get { return _selected; }
		}

		protected override void Start() {
			base.Start();
			Game.instance.user.Trades.onChange += OnTradesChange;
			Game.instance.user.Trades.onChildChange += OnTradesChange;
			_selected = Game.instance.user.FindFreeTrade();
			UpdateSlots();
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			if (Game.instance != null && Game.instance.user != null) {
				Game.instance.user.Trades.onChange -= OnTradesChange;
				Game.instance.user.Trades.onChildChange -= OnTradesChange;
			}
		}

		private void OnTradesChange(object sender, CallbackArg e) {
			UpdateSlots();
		}

		/// <summary>
		/// A locked slot shows as locked whatever it holds. An entry with no data or an empty Uid
		/// counts as empty. Otherwise the text is the item title and quantity, with the incoming
		/// count added only when it is above zero, as in "&lt;title&gt; x3 (+2)".
		/// </summary>
		public static string GetSlotText(Trade trade) {
			if ((bool)trade.Locked) {
				return Game.instance.text.GetText("trade_slot_locked");
			}
			if (trade.Data == null || string.IsNullOrEmpty(trade.Data.Uid)) {
				return Game.instance.text.GetText("trade_slot_empty");
			}
			string text = string.Format("{0} x{1}", Utils.FormatTitle(Game.instance.text.GetItemNameByUid(trade.Data.Uid), false), trade.Data.Quantity);
			if ((long)trade.Incoming > 0) {
				text += string.Format(" (+{0})", (long)trade.Incoming);
			}
			return text;
		}

		public void UpdateSlots() {
			FieldList<Trade> trades = Game.instance.user.Trades;
			// Surplus buttons are destroyed from the end, so each remaining button keeps its index
			// and its click handler still points at its own slot.
			while (_slots.Count > trades.Count) {
				Destroy(_slots[_slots.Count - 1].gameObject);
				_slots.RemoveAt(_slots.Count - 1);
			}
			for (int i = 0; i < trades.Count; i++) {
				if (i >= _slots.Count) {
					ButtonToggleController slot = Instantiate(slotPrefab) as ButtonToggleController;
					slot.transform.SetParent(slotsContent, false);
					slot.gameObject.SetActive(true);
					// Each button needs its own copy of i, because a lambda capturing the loop
					// variable would see the value it has after the loop ends.
					int index = i;
					slot.onClick.AddListener(() => OnSlot(index));
					_slots.Add(slot);
				}
				Trade trade = trades[i];
				_slots[i].name = "slot" + i;
				_slots[i].text = GetSlotText(trade);
				_slots[i].isToggled = trade == _selected;
			}
		}

		public void OnSlot(int index) {
			FieldList<Trade> trades = Game.instance.user.Trades;
			if (index < 0 || index >= trades.Count) {
				return;
			}
			_selected = trades[index];
			UpdateSlots();
			if (onTradeSelected != null) {
				onTradeSelected(_selected);
			}
		}
	}
}
