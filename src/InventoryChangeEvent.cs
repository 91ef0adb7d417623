/*
 * Upserts an inventory item. An item with the event uid is refreshed from the data; otherwise a
 * new item is filled from the data and added to the inventory.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class InventoryChangeEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("uid")]
		public string uid;

		public InventoryChangeEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			InventoryItem item  = Game.instance.user.FindInventoryItemByUid(uid);
			if (item == null)
			{
				item = new InventoryItem();
				item.UpdateFrom(data);
				Game.instance.user.Inventory.Add(item);
			}
			else
			{
				item.UpdateFrom(data);
			}
			return base.Execute ();
		}
	}
}
