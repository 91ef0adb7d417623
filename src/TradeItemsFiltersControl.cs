/*
 * Builds a panel of trade filters of one type and keeps entry 0, show all, exclusive with the
 * others. filterType must be set before Start, which picks the title and the shared filter data
 * array for that type and clones one entry per data item. Each entry's onToggle is routed to
 * OnFilterWasToggled, which fires onTradeFilter afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
	public class TradeItemsFiltersControl : Control {

		public TextMeshProUGUI title;
		public TextMeshProUGUI filterText;
		public RectTransform content;
		public TradeItemsFilterControl filterPrefab;
		public TradeItemsFilterControl.FilterType filterType {get; set;}
		List<TradeItemsFilterControl> filters;

		public static Boolean showAllQuality;
		public static Boolean showAllLevels;

		public Action onTradeFilter;

		protected override void Start() {
			base.Start();
			filterText.text = Game.instance.text.GetText("filter");
			title.text = (filterType == TradeItemsFilterControl.FilterType.Level) ? Game.instance.text.GetText("improvement_new_levels") : Game.instance.text.GetText("trade_quality_title");
			filters = new List<TradeItemsFilterControl> ();

			TradeFilterData[] filterDatas = (filterType == TradeItemsFilterControl.FilterType.Level) ? InventoryFiltersControl.levelFilterDatas : InventoryFiltersControl.qualityFilterDatas;

			foreach(var data in filterDatas)
			{
				var filter = Control.Clone(filterPrefab, false);
				filter.SetParent (content);
				filters.Add (filter);
				filter.onToggle += OnFilterWasToggled;
				filter.data = data;

			}
		}

		protected override void OnDestroy() {
			base.OnDestroy ();

			foreach (var item in filters) {
				item.onToggle -= OnFilterWasToggled;
			}
		}

		private void OnFilterWasToggled(TradeFilterData data) {

			// Selecting show all clears entries 1 and up, and selecting entry 2 clears show all.
			// Deselecting any entry reselects show all when no other entry stays selected. Nested
			// ToggleTo calls re-enter this method, so onTradeFilter can fire more than once per
			// click.
			if (data.index == 0 && data.isSelected) {
				for (int i = 1; i < filters.Count; i++) {
					filters [i].ToggleTo(false);
				}
			} else if (data.index == 0) {
				UpdateSelectAll();
			} else if (data.isSelected) {
				filters [0].ToggleTo(false);
			} else {
				UpdateSelectAll();
			}
			Utils.Fire (onTradeFilter);
		}
		
		/// <summary>
		/// selectAll stays true only when none of entries 1 and up is selected.
		/// </summary>
		private void UpdateSelectAll() {
			bool selectAll = true;

			for (int i = 1; i < filters.Count; i++) {
				if (filters [i].filterData.isSelected) {
					selectAll = false;
					break;
				}
			}

			filters [0].ToggleTo (selectAll);
		}
	}

}
