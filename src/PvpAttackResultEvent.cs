/*
 * Carries the raw "events" list of a PvP attack result; Execute returns the base result.
 */
using System.Collections.Generic;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class PvpAttackResultEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("events")]
		public List<object> events;

		public override NetworkEventExecuteResult Execute()
		{
			return base.Execute();
		}
	}
}
