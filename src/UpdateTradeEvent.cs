/*
 * Finds the player's trade by the event's "index" and updates it from the whole event data.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class UpdateTradeEvent : NetworkEvent
	{
		public UpdateTradeEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			Trade myTrade = Game.instance.user.findTradeByIndex((long)data["index"]);
			myTrade.UpdateFrom(data);
			return base.Execute();
		}
	}
}
