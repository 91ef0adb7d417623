/*
 * Holds the raw "top" list and the "city" object of a top-rankings reply; Execute passes straight
 * to the base.
 */
using System.Collections.Generic;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class GetCvcTopRankingsEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("top")]
		public List<object> rankings;

		[NetworkEventAttributeAlias("city")]
		public object city;

		public override NetworkEventExecuteResult Execute()
		{
			return base.Execute();
		}
	}
}
