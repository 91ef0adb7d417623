/*
 * Holds the raw "content" list of a chest-chances reply; Execute only returns the base result.
 */
using System.Collections.Generic;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class GetChestChancesEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("content")]
		public List<object> content;

		public override NetworkEventExecuteResult Execute()
		{
			return base.Execute();
		}
	}
}
