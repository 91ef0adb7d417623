/*
 * Holds one trade item as a raw string-keyed dictionary; Execute only returns the base
 * NetworkEvent result.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class GetTradeItemEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("item")]
		public Dictionary<string, object> item;

		public GetTradeItemEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			return base.Execute();
		}
	}	
}
