// Event that updates a craft slot found by its index

namespace Bellanor
{
	/// <summary>
	/// The index is read as a long, and the matching slot updates from the whole event data.
	/// </summary>
	[NetworkEventMetaData]
	public class SlotUpdateEvent : NetworkEvent
	{
		public SlotUpdateEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			Game.instance.user.FindSlotByIndex((long)data["index"]).UpdateFrom (data);
			return base.Execute();
		}
	}
}
