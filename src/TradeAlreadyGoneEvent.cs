/*
 * Tells the player that a trade is gone. For the player's own trade, the message key ends in "buy"
 * or "fulfill", depending on isLastActionPurchase.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class TradeAlreadyGoneEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("isMyTrade")]
		public bool isMyTrade;

		public TradeAlreadyGoneEvent ()
		{
		}

		/// <summary>
		/// Static and shared by all instances. It keeps its value until other code changes it.
		/// </summary>
		public static bool isLastActionPurchase = false;

		public override NetworkEventExecuteResult Execute()
		{
			if( isMyTrade )
			{
				string actionString = (TradeAlreadyGoneEvent.isLastActionPurchase) ? "buy" : "fulfill";
				Game.instance.infoPanel.PushMessage( Game.instance.text.GetText("warning_my_trade_" + actionString), InfoPanel.MessageType.Error );
			}
			else
			{
				Game.instance.infoPanel.PushMessage( Game.instance.text.GetText("warning_trade_gone"), InfoPanel.MessageType.Error );
			}

			return base.Execute();
		}
	}
}
