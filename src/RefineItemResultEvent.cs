/*
 * Ends crafting on the slot at the event's slot index, then returns Stop directly instead of the
 * base result.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class RefineItemResultEvent : SequentialNetworkEvent
	{
		[NetworkEventAttributeAlias("slot")]
		public long slotIndex;
		[NetworkEventAttributeAlias("uid")]
		public string itemUid;
		[NetworkEventAttributeAlias("quality")]
		public long iemQuality;
		
		public RefineItemResultEvent()
		{
		}
		
		public override NetworkEventExecuteResult Execute()
		{
			Slot slot = Game.instance.user.FindSlotByIndex(slotIndex);
			slot.EndCrafting();			
			return NetworkEventExecuteResult.Stop;
		}
	}	
}
