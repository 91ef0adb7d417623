/*
 * Lists the user's special items. Every inventory change or child change destroys all row controls
 * and rebuilds them from the special-item catalogue. It keeps only owned items whose type is "si",
 * sorted by last craft and capped at maxItems rows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Bellanor
{
	public class SpecialItemsQuantityControl : Control
	{
		public SpecialItemQuantityControl SpecialItemsPrefab;
		public RectTransform content;
		private List<InventoryItem> unsortedList = new List<InventoryItem>();
		private InventoryItem[] sortedList;
		public int maxItems = 10;

		protected override void Start()
		{
			base.Start();
			Game.instance.user.Inventory.onChange += OnInventoryChange;
			Game.instance.user.Inventory.onChildChange += OnInventoryChange;

			UpdateUI();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Game.instance.user.Inventory.onChange -= OnInventoryChange;
			Game.instance.user.Inventory.onChildChange -= OnInventoryChange;
		}

		void UpdateUI()
		{
			Utils.DestroyChildren(content, true);
			unsortedList.Clear();

			foreach (ItemData data in Game.instance.data.SpecialItems)
			{
				InventoryItem item = Game.instance.user.FindInventoryItemByUid(data.uid);
				if (item != null && item.itemData.type == "si")
				{
					unsortedList.Add(item);
				}
			}

			sortedList = unsortedList.ToArray();
			Utils.Quicksort(sortedList, SortingUtils.SortItemByLastCraft);
			// For example, 14 matching items with maxItems at 10 shows the first 10 after sorting;
			// a maxItems of 0 or less shows none.
			for (int i = 0; i < sortedList.Length && i < maxItems; i++)
			{
				SpecialItemQuantityControl specialItemControl = SpecialItemsPrefab.Clone<SpecialItemQuantityControl>();
				// Each row object is named after its item uid.
				specialItemControl.gameObject.name = sortedList[i].Uid;
				specialItemControl.data = sortedList[i];
				specialItemControl.SetParent(content);
			}
		}

		void OnInventoryChange(object sender, CallbackArg e)
		{
			// Both whole-inventory and single-item changes trigger a full rebuild.
			UpdateUI();
		}
	}
}
