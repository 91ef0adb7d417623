/*
 * Holds the top investors as a raw object list; Execute returns Stop directly instead of calling
 * the base class.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class GetTopInvestors : NetworkEvent
	{
		[NetworkEventAttributeAlias("top")]
		public List<object> topInvestors;

		public GetTopInvestors()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			return NetworkEventExecuteResult.Stop;
		}
	}	
}
