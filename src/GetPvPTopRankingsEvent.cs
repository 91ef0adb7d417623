/*
 * Holds the requesting user's entry as a dictionary and the raw "top" list of a PvP rankings
 * reply; Execute only calls the base.
 */
using System.Collections.Generic;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class GetPvpTopRankingsEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("user")]
		public Dictionary<string, object> user;

		[NetworkEventAttributeAlias("top")]
		public List<object> topUsers;

		public override NetworkEventExecuteResult Execute()
		{
			return base.Execute();
		}
	}
}
