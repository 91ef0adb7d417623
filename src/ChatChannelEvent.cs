/*
 * Chat channel message with type and pop fields; Execute adds nothing beyond the base
 * NetworkEvent.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class ChatChannelEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("type")]
		public long type;
		[NetworkEventAttributeAlias("pop")]
		public long pop;

		public ChatChannelEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			return base.Execute ();
		}
	}
}
