/*
 * Carries the raw "users" list of a PvP ranks reply; Execute adds nothing beyond the base.
 */
using System.Collections.Generic;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class GetPvPRanksEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("users")]
		public List<object> users;

		public override NetworkEventExecuteResult Execute()
		{
			return base.Execute();
		}
	}
}
