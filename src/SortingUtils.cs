using System;

namespace Bellanor
{
	/// <summary>
	/// Comparers (Comparison&lt;object&gt;) for Utils.Quicksort over the card lists. Item lists may
	/// mix ItemData, InventoryItem and InventoryItemProxy; every comparer ends on the uid (then the
	/// quality) so equal keys still give one order.
	/// </summary>
	public static class SortingUtils
	{
		/// <summary>
		/// Recipe book order: level ascending, then uid, then quality ascending (a catalogue
		/// entry before the held qualities of the same item).
		/// </summary>
		public static int FilterRecipeBook(object a, object b)
		{
			int compare = ItemLevel(a).CompareTo(ItemLevel(b));
			if (compare != 0)
				return compare;
			return CompareUidThenQuality(a, b);
		}

		/// <summary>
		/// Highest level first, then the highest quality, then uid.
		/// </summary>
		public static int FilterByLevel(object a, object b)
		{
			int compare = ItemLevel(b).CompareTo(ItemLevel(a));
			if (compare != 0)
				return compare;
			compare = ItemQuality(b).CompareTo(ItemQuality(a));
			if (compare != 0)
				return compare;
			return string.CompareOrdinal(ItemUid(a), ItemUid(b));
		}

		/// <summary>
		/// Most recently crafted first; never crafted items last, highest level first.
		/// </summary>
		public static int FilterByRecents(object a, object b)
		{
			int compare = LastCraft(b).CompareTo(LastCraft(a));
			if (compare != 0)
				return compare;
			return FilterByLevel(a, b);
		}

		/// <summary>
		/// Favorites first, each group in recipe book order.
		/// </summary>
		public static int FilterByFavorites(object a, object b)
		{
			int compare = IsFavorite(b).CompareTo(IsFavorite(a));
			if (compare != 0)
				return compare;
			return FilterRecipeBook(a, b);
		}

		/// <summary>
		/// The whole inventory: by type, then highest level and quality first.
		/// </summary>
		public static int FilterInventoryAll(object a, object b)
		{
			int compare = string.CompareOrdinal(ItemType(a), ItemType(b));
			if (compare != 0)
				return compare;
			return FilterByLevel(a, b);
		}

		/// <summary>
		/// Most recently crafted first, then uid.
		/// </summary>
		public static int SortItemByLastCraft(object a, object b)
		{
			int compare = LastCraft(b).CompareTo(LastCraft(a));
			if (compare != 0)
				return compare;
			return string.CompareOrdinal(ItemUid(a), ItemUid(b));
		}

		/// <summary>
		/// Heroes: unlocked before locked, then highest level first, then uid.
		/// </summary>
		public static int SortCustomerByLocked(object a, object b)
		{
			Customer x = a as Customer;
			Customer y = b as Customer;
			if (x == null || y == null)
				return (x == null).CompareTo(y == null);

			int compare = x.isLocked.CompareTo(y.isLocked);
			if (compare != 0)
				return compare;
			compare = ((long)y.Level).CompareTo((long)x.Level);
			if (compare != 0)
				return compare;
			return string.CompareOrdinal((string)x.Uid, (string)y.Uid);
		}

		/// <summary>
		/// City members: highest level first, then by name.
		/// </summary>
		public static int SortByCityMemberLevel(object a, object b)
		{
			CityMember x = a as CityMember;
			CityMember y = b as CityMember;
			if (x == null || y == null)
				return (x == null).CompareTo(y == null);

			int compare = y.level.CompareTo(x.level);
			if (compare != 0)
				return compare;
			return string.Compare(x.name, y.name, StringComparison.OrdinalIgnoreCase);
		}

		static int CompareUidThenQuality(object a, object b)
		{
			int compare = string.CompareOrdinal(ItemUid(a), ItemUid(b));
			if (compare != 0)
				return compare;
			return ItemQuality(a).CompareTo(ItemQuality(b));
		}

		static ItemData GetItemData(object o)
		{
			if (o is ItemData)
				return (ItemData)o;
			if (o is InventoryItem)
				return ((InventoryItem)o).itemData;
			if (o is InventoryItemProxy)
				return ((InventoryItemProxy)o).ItemData;
			return null;
		}

		static long ItemLevel(object o)
		{
			ItemData data = GetItemData(o);
			return data == null ? 0 : (long)data.level;
		}

		static string ItemUid(object o)
		{
			ItemData data = GetItemData(o);
			return data == null ? string.Empty : (data.uid ?? string.Empty);
		}

		static string ItemType(object o)
		{
			ItemData data = GetItemData(o);
			return data == null ? string.Empty : (data.type ?? string.Empty);
		}

		/// <summary>
		/// A proxy's quality; a catalogue entry or a whole inventory item counts as quality 0.
		/// </summary>
		static long ItemQuality(object o)
		{
			InventoryItemProxy proxy = o as InventoryItemProxy;
			return proxy == null ? 0 : proxy.Quality;
		}

		static InventoryItem GetInventoryItem(object o)
		{
			if (o is InventoryItem)
				return (InventoryItem)o;
			if (o is InventoryItemProxy)
				return ((InventoryItemProxy)o).InventoryItem;
			return null;
		}

		static long LastCraft(object o)
		{
			InventoryItem item = GetInventoryItem(o);
			return item == null ? 0 : (long)item.LastCraft;
		}

		static bool IsFavorite(object o)
		{
			InventoryItem item = GetInventoryItem(o);
			return item != null && (bool)item.IsFavorite;
		}
	}
}
