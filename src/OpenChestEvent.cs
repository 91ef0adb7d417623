using System.Collections.Generic;

namespace Bellanor
{
	/// <summary>
	/// What a chest gave: content {"u": item uid, "q": quality, "c": count, "r": true for a
	/// recipe}. The inventory itself comes with its own change event; ChestControl shows this.
	/// </summary>
	[NetworkEventMetaData]
	public class OpenChestEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("content")]
		public Dictionary<string, object> content;

		public OpenChestEvent()
		{
		}
	}
}
