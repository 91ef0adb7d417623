/*
 * Describes one trade filter option and derives the item level or quality range it selects. It
 * also reports whether a level range is usable, given the user's inventory and level.
 */
using System;
using UnityEngine;

namespace Bellanor
{
	public class TradeFilterData
	{
		public TradeItemsFilterControl.FilterType filterType;
		public int index;
		public bool isSelected;
		public Action onFilterChange;

		public TradeFilterData(TradeItemsFilterControl.FilterType filterType, int index, bool isSelected = false)
		{
			this.filterType = filterType;
			this.index = index;
			this.isSelected = isSelected;
		}

		/// <summary>
		/// For level filters each index covers a band of ten levels, so index 3 gives 21 to 30 and
		/// index 0 gives -9 to 0. Other filter types always span 0 to 6.
		/// </summary>
		public int maxRange
		{
			get
			{
				if (filterType == TradeItemsFilterControl.FilterType.Level)
				{
					return (index * 10);
				}
				return 6;//Max Item Level
			}
		}

		public int minRange
		{
			get
			{
				if (filterType == TradeItemsFilterControl.FilterType.Level)
				{
					return (maxRange - 9);
				}
				return 0;//Min Item Level
			}
		}

		/// <summary>
		/// Returns false only when the index isn't 0, no inventory item's level falls in the range,
		/// and the lower bound is more than five above the user's level. At user level 12, index 2
		/// (11–20) passes, while index 3 (21–30) fails unless an item lies in it.
		/// </summary>
		public bool isUserInTradeRange
		{
			get
			{
		
				bool hasItemInRange = false;
				for(int i=0; i < Game.instance.user.InventoryProxy.Count;i++)
				{
		
					if (Game.instance.user.InventoryProxy[i].ItemData != null)
					{
						ItemData itemData = Game.instance.user.InventoryProxy[i].ItemData;
						if (itemData != null && itemData.level >= minRange && itemData.level <= maxRange)
						{
							hasItemInRange = true;
							break;
						}
		
					}
				}
		
                //Range outside of user levels
                if (index != 0 && !hasItemInRange && (minRange - Game.instance.user.Level) > 5)
					return false;
				return true;
			}
		}

		public long quality
		{
			get
			{
				if (filterType == TradeItemsFilterControl.FilterType.Quality)
				{
					return index - 1; //Indexes are off from the values of qualities by 1
				}
				return 0;
			}
		}

	}
}
