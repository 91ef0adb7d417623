/*
 * Writes the event's gold amount directly into the user's Gold value and returns Stop without
 * calling the base Execute.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class GoldChangeEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("gold")]
		public long gold;
		[NetworkEventAttributeAlias("tGold")]
		public long totalGold;

		public GoldChangeEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			Game.instance.user.Gold.value = gold;
			return NetworkEventExecuteResult.Stop;
		}
	}	
}
