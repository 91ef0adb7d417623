/*
 * Unlocks one slot of the kind the event names (craft, employee, quest or trade) at the given
 * index, then logs analytics. An unmatched kind unlocks nothing but is still logged.
 */
using System;


// Event that unlock the next slot on a record 

namespace Bellanor
{
	[NetworkEventMetaData]
	public class UnlockNextSlotEvent : NetworkEvent
	{
		/** Auto-added by Codegen - START **/
		[NetworkEventAttributeAlias("index")]
		public long slotIndex;
		[NetworkEventAttributeAlias("kind")]
		public string slotKind;
		/** Auto-added by Codegen - END **/

		public UnlockNextSlotEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			if (slotKind == User.UNLOCK_SLOT_CRAFT)
			{
				Game.instance.user.FindSlotByIndex(slotIndex).Locked.Set(false);
			}
			else if (slotKind == User.UNLOCK_SLOT_EMPLOYEE)
			{
				Game.instance.user.FindEmployeeByIndex(slotIndex).Locked.Set(false);
			}
			else if (slotKind == User.UNLOCK_SLOT_QUEST) 
			{
				Game.instance.user.FindQuestByIndex(slotIndex).Locked.Set(false);
			}
			else if (slotKind == User.UNLOCK_SLOT_TRADE)
			{
				Game.instance.user.findTradeByIndex(slotIndex).Locked.Set(false);
			}
			// The index is padded to two digits, e.g. 3 gives "03" and 12 gives "12".
			Analytics.LogEvent(String.Format("SlotUnlock:{0}:{1}", slotKind, slotIndex.ToString("00")));
			return base.Execute();
		}
	}
}
