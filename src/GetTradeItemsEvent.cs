/*
 * Holds the trade items as a raw object list; Execute only returns the base NetworkEvent result.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class GetTradeItemsEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("items")]
		public List<object> items;
		
		public GetTradeItemsEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			return base.Execute();
		}
	}	
}
