/*
 * Builds the card list for an inventory screen, choosing which objects to show from the current
 * filter and the owning InventoryControl's mode. RefreshItems clears the ListView and gathers
 * objects from the user's inventory, its proxies, the game's item data or a visitor's suggestions.
 * It sorts them with a comparer chosen per case, adds one card per object and stores the same
 * array in Game.instance.detailsArray. Mode, hero, visitor, filters and restriction are all read
 * through inventoryControl, so that must be set before RefreshItems runs. ListView selections are
 * passed on through onInventoryItemCardSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bellanor
{
	public class InventoryCardsControl : Control
	{
		public ListView listView;
		public Action<object> onInventoryItemCardSelected;

		/// <summary>
		/// Cache for visitorReqType; null means the requested item has not been looked up yet.
		/// </summary>
		string _visitorReqType = null;

		public InventoryControl inventoryControl { get; set; }

		/// <summary>
		/// These properties forward to inventoryControl on every read, so they follow whatever the
		/// parent holds at that moment.
		/// </summary>
		public InventoryControl.Mode mode
		{
			get { return inventoryControl.mode; }
		}

		public InventoryFiltersControl filters
		{
			get { return inventoryControl.inventoryFilters; }
		}

		public string itemRestriction
		{
			get { return inventoryControl.itemRestriction; }
		}

		public Customer hero
		{
			get { return inventoryControl.hero; }
		}

		public Visitor visitor
		{
			get { return inventoryControl.visitor; }
		}

		public string visitorReqType
		{
			get
			{
				// The type is looked up only on the first read and then kept, so a later change of
				// visitor does not change the returned value.
				if (_visitorReqType == null)
				{
					_visitorReqType = Game.instance.data.FindItem(visitor.RequestedUid).type;
				}
				return _visitorReqType;
			}
		}

		protected override void Start()
		{
			base.Start();
			listView.onObjectSelected += OnSelectedObjectChange;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			listView.onObjectSelected -= OnSelectedObjectChange;
			// Clears the shared array that RefreshItems publishes, so it does not outlive this
			// list.
			Game.instance.detailsArray = null;
		}

		public void RefreshItems()
		{
			listView.DeleteAll();

			List<object> itemDataList = new List<object>();
			// Stays empty when no branch below matches, for example a type filter in TradeCity
			// mode, so no cards are added.
			object[] sortedItems = new object[0];
			if (filters.currentFilter == "all")
			{
				if (mode == InventoryControl.Mode.Craft)
				{
					itemDataList.AddRange(Game.instance.user.Inventory.Where(x => (bool)x.CanCraft).Select(x => x));
					sortedItems = itemDataList.ToArray();
					Utils.Quicksort(sortedItems, SortingUtils.FilterByRecents);
					// Only the first 15 Craft items, in FilterByRecents order, are listed under
					// "all".
					sortedItems = sortedItems.Take(15).ToArray();
				}
				else if (mode == InventoryControl.Mode.Quest)
				{
					// filter item by restriction
					if (!string.IsNullOrEmpty(itemRestriction))
					{
						// A restriction that is an item uid lists only that item; otherwise it is
						// read as a comma-separated type list, so "w,a" lists usable items of type
						// w or a.
						if (Game.instance.data.Items.ContainsKey(itemRestriction))
						{
							// restrict to a single item
							itemDataList.AddRange(Game.instance.user.InventoryProxy.Where(x => x.Quantity > 0 && x.Uid == itemRestriction)
								.Select(x => x));
						}
						else
						{
							// restrict to multiple item types (e.g. w,a,s,ar)
							List<string> itemTypes = itemRestriction.Split(',').ToList();
							itemDataList.AddRange(Game.instance.user.InventoryProxy.Where(x => x.Quantity > 0 && hero.CanUseItemType(x.InventoryItem.itemData.type) && itemTypes.Contains(x.InventoryItem.itemData.type))
								.Select(x => x));
						}
					}
					else
					{
						// filter item by customer
						itemDataList.AddRange(Game.instance.user.InventoryProxy.Where(x => x.Quantity > 0 && hero.CanUseItemType(x.InventoryItem.itemData.type))
							.Select(x => x));
					}
					// Quest lists are ordered by SortByPower through List.Sort instead of
					// Utils.Quicksort.
					itemDataList.Sort(SortByPower);
					sortedItems = itemDataList.ToArray();
				}
				else if (mode == InventoryControl.Mode.Visitor)
				{
					// Visitor lists keep the order returned by GetSuggestableItems.
					itemDataList.AddRange(visitor.GetSuggestableItems().Select(x => x));
					sortedItems = itemDataList.ToArray();
				}
				else if (mode == InventoryControl.Mode.TradeRequest)
				{
					// TradeRequest lists catalogue ItemData up to the user's level, not owned
					// items.
					itemDataList.AddRange(Game.instance.data.Items.Where(x => x.Value.level <= Game.instance.user.Level).Select(x => x.Value));
					sortedItems = itemDataList.ToArray();
					Utils.Quicksort(sortedItems, SortingUtils.FilterRecipeBook);
				}
				else if (mode == InventoryControl.Mode.Fusion)
				{
					// Fusion lists exclude items above the fusion_max modifier and items of type
					// ch or si.
					long fusionMax = (long)Game.instance.user.Modifier.value["fusion_max"];
					itemDataList.AddRange(Game.instance.user.InventoryProxy.Where(x => x.InventoryItem.itemData.level <= fusionMax && x.Quantity > 0 && x.InventoryItem.itemData.type != "ch" && x.InventoryItem.itemData.type != "si")
						.Select(x => x));
					sortedItems = itemDataList.ToArray();
					Utils.Quicksort(sortedItems, SortingUtils.FilterRecipeBook);
				}
				else
				{
					itemDataList.AddRange(Game.instance.user.InventoryProxy.Where(x => x.Quantity > 0)
						.Select(x => x));
					sortedItems = itemDataList.ToArray();
					Utils.Quicksort(sortedItems, SortingUtils.FilterInventoryAll);
				}
			}
			else
			{
				// "fav" has its own meaning only in Craft and Fusion; in the other modes it is
				// mapped to type "ch" below.
				if (filters.currentFilter == "fav" && (mode == InventoryControl.Mode.Craft || mode == InventoryControl.Mode.Fusion))
				{
					if (mode == InventoryControl.Mode.Craft)
					{
						itemDataList.AddRange(Game.instance.user.Inventory.Where(x => (bool)x.CanCraft && (bool)x.IsFavorite).Select(x => x));
						sortedItems = itemDataList.ToArray();
						Utils.Quicksort(sortedItems, SortingUtils.FilterByRecents);
					}
					else
					{
						long fusionMax = (long)Game.instance.user.Modifier.value["fusion_max"];
						itemDataList.AddRange(Game.instance.user.InventoryProxy.Where(x => (bool)x.InventoryItem.IsFavorite && x.InventoryItem.itemData.level <= fusionMax && x.Quantity > 0 && x.InventoryItem.itemData.type != "ch" && x.InventoryItem.itemData.type != "si")
							.Select(x => x));
						sortedItems = itemDataList.ToArray();
						Utils.Quicksort(sortedItems, SortingUtils.FilterRecipeBook);
					}
				}
				else
				{
					string filter = filters.currentFilter == "fav" ? "ch" : filters.currentFilter;
					if (mode == InventoryControl.Mode.Inventory)
					{
						// Inventory mode starts from every catalogue item of the type, so items
						// the user does not own are listed too.
						foreach (ItemData itemDatum in Game.instance.data.Items.Select(x => x.Value).Where(x => x.type == filter))
						{
							itemDataList.Add(itemDatum);
						}

						List<InventoryItemProxy> modelSkinItems = new List<InventoryItemProxy>();
						foreach (InventoryItemProxy iip in Game.instance.user.InventoryProxy.Where(x => x.InventoryItem.itemData.type == filter))
						{
							// A zero-quantity proxy removes the catalogue entry with its uid. A
							// proxy at MinQuality is still added at any quantity, so it takes that
							// entry's place, while other qualities are added only when in stock.
							if (iip.Quantity == 0)
							{
								itemDataList.RemoveAll((object x) => (x as ItemData).uid == iip.Uid);
							}

							if (iip.Quality == (long)iip.InventoryItem.MinQuality)
							{
								modelSkinItems.Add(iip);
							}
							if (iip.Quality != (long)iip.InventoryItem.MinQuality && iip.Quantity > 0)
							{
								modelSkinItems.Add(iip);
							}
						}

						// The array mixes ItemData and InventoryItemProxy objects, and
						// FilterRecipeBook receives both.
						sortedItems = itemDataList.Concat(modelSkinItems.Select(x => x)).ToArray();
						Utils.Quicksort(sortedItems, SortingUtils.FilterRecipeBook);
					}
					else if (mode == InventoryControl.Mode.Visitor)
					{
						itemDataList.AddRange(visitor.GetSuggestableItems().Where(x => x.ItemData.type == filter)
							.Select(x => x));
						sortedItems = itemDataList.ToArray();
					}
					else if (mode == InventoryControl.Mode.Quest)
					{
						itemDataList.AddRange(Game.instance.user.InventoryProxy.Where(x => x.Quantity > 0 && x.InventoryItem.itemData.type == filter)
							.Select(x => x));
						itemDataList.Sort(SortByPower);
						sortedItems = itemDataList.ToArray();
					}
					else if (mode == InventoryControl.Mode.Craft)
					{
						// Type "si" lists every inventory item of that type whether or not it can
						// be crafted, ordered by level.
						if (filter != "si")
						{
							itemDataList.AddRange(Game.instance.user.Inventory.Where(x => (bool)x.CanCraft && x.itemData.type == filter).Select(x => x));
							sortedItems = itemDataList.ToArray();
							Utils.Quicksort(sortedItems, SortingUtils.FilterByFavorites);
						}
						else
						{
							itemDataList.AddRange(Game.instance.user.Inventory.Where(x => x.itemData.type == filter).Select(x => x));
							sortedItems = itemDataList.ToArray();
							Utils.Quicksort(sortedItems, SortingUtils.FilterByLevel);
						}
					}
					else if (mode == InventoryControl.Mode.TradeRequest)
					{
						long playerLevel = Game.instance.user.Level;
						itemDataList.AddRange(Game.instance.data.Items.Select(x => x.Value).Where(x => x.level <= playerLevel && x.type == filter).Select(x => x));
						sortedItems = itemDataList.ToArray();
						Utils.Quicksort(sortedItems, SortingUtils.FilterRecipeBook);
					}
					else if (mode == InventoryControl.Mode.TradeOffer)
					{
						itemDataList.AddRange(Game.instance.user.InventoryProxy.Where(x => x.Quantity > 0 && x.InventoryItem.itemData.type == filter).Select(x => x));
						sortedItems = itemDataList.ToArray();
						Utils.Quicksort(sortedItems, SortingUtils.FilterByLevel);
					}
					else if (mode == InventoryControl.Mode.Fusion)
					{
						long fusionMax = (long)Game.instance.user.Modifier.value["fusion_max"];
						itemDataList.AddRange(Game.instance.user.InventoryProxy.Where(x => x.InventoryItem.itemData.level <= fusionMax && x.Quantity > 0 && x.InventoryItem.itemData.type == filter)
							.Select(x => x));
						sortedItems = itemDataList.ToArray();
						Utils.Quicksort(sortedItems, SortingUtils.FilterByLevel);
					}
				}
			}

			foreach (object item in sortedItems)
			{
				// Each card gets the current mode, hero and visitor along with its object.
				listView.AddItem(new InventoryItemCardControl.CardInfo(mode, item, hero, visitor));
			}
			// detailsArray holds the same objects in the same order as the cards.
			Game.instance.detailsArray = sortedItems;
		}

		/// <summary>
		/// Orders by Power, highest first, and falls back to FilterByLevel on ties; both arguments
		/// must be InventoryItemProxy. With a.Power 10 and b.Power 7, 7.CompareTo(10) returns -1,
		/// so a comes first.
		/// </summary>
		int SortByPower(object a, object b)
		{
			InventoryItemProxy x = a as InventoryItemProxy;
			InventoryItemProxy y = b as InventoryItemProxy;

			int compare = y.Power.CompareTo(x.Power);
			if (compare != 0)
			{
				return compare;
			}
			return SortingUtils.FilterByLevel(a, b);
		}

		void OnSelectedObjectChange()
		{
			// Forwards the selected object only when a handler is attached.
			if (onInventoryItemCardSelected != null)
			{
				onInventoryItemCardSelected.Fire(listView.SelectedObject);
			}
		}
	}
}
