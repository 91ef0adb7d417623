/*
 * Applies one opened-bag reward. content holds the item uid "u", count "c" and quality "q".
 * Blueprint fragments add to the user's fragment counter, and any other uid adds count at that
 * quality to the matching inventory item.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class OpenBagEvent : NetworkEvent
    {
		#region network
		[NetworkEventAttributeAlias("content")]
		public Dictionary<string, object> content;

        public const string BLUEPRINT_FRAGMENT = "bpf";
        #endregion

        #region network callback

        public override NetworkEventExecuteResult Execute()
		{
			string item = content["u"] as string;
			// These unboxing casts need the values to arrive as long. A missing key, or a number
			// of another type, throws.
			long count = (long)content["c"];
			long quality = (long)content["q"];
			
			if(item != BLUEPRINT_FRAGMENT)
			{
				InventoryItem inventoryItem = Game.instance.user.FindInventoryItemByUid(item);
				if(inventoryItem == null)
				{
					// When the user does not hold the item, InitInventoryItem builds one for the
					// uid before the quantity is added.
					inventoryItem  = InventoryItem.InitInventoryItem(item);
				}

				inventoryItem.AddQuantityForQuality(count, quality);
			}
			else
			{
				// Example: 12 fragments held and c = 3 sets the counter to 15; quality is ignored
				// on this path.
				Game.instance.user.bluePrintFragments.Set((long)Game.instance.user.bluePrintFragments + count);
			}

            return base.Execute();
		}
		#endregion

    }
}
