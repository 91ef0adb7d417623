/*
 * Holds the city candidates as a raw object list; Execute only returns the base NetworkEvent
 * result.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class GetCitiesEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("candidates")]
		public List<object> candidates;
		
		public GetCitiesEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			return base.Execute();
		}
	}	
}
