/*
 * Chat message event whose Execute only defers to the base class.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class ChatEvent : NetworkEvent
	{
		public ChatEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			return base.Execute ();
		}
	}
}
