/*
 * Merges the event data into the user's shopkeeper, then returns the base Execute result.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	class ShopkeeperUpdateEvent : NetworkEvent
	{
		public ShopkeeperUpdateEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			Game.instance.user.Shopkeeper.UpdateFrom(data);
			return base.Execute();
		}
	}	
}
