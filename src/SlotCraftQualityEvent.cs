/*
 * Starts crafting in a slot. It finds the slot by index and passes BeginCrafting the event's type,
 * uid, begin and end values and secondsCompletedIn, followed by a false flag.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class SlotCraftQualityEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("index")]
		public long index;
		[NetworkEventAttributeAlias("type")]
		public string type;
		[NetworkEventAttributeAlias("uid")]
		public string uid;
		/// <summary>
		/// The field is named bgin but is tied to the payload alias "begin".
		/// </summary>
		[NetworkEventAttributeAlias("begin")]
		public long bgin;
		[NetworkEventAttributeAlias("end")]
		public long end;
		[NetworkEventAttributeAlias("secondsCompletedIn")]
		public long secondsCompletedIn;
		[NetworkEventAttributeAlias("craftQuality")]
		public long craftQuality;

		public SlotCraftQualityEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			Slot s = Game.instance.user.FindSlotByIndex(index);
			s.BeginCrafting(type, uid, bgin, end, secondsCompletedIn, false);
			
			return base.Execute();
		}
	}	
}
