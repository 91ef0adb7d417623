/*
 * Holds the rankings as a raw object list; Execute only returns the base NetworkEvent result.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class GetRankingsEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("ranks")]
		public List<object> ranks;
		
		public GetRankingsEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			return base.Execute();
		}
	}	
}
