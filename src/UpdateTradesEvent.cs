/*
 * Applies a batch of trade updates in list order. Each entry of trades is a dictionary whose
 * "index" selects the player's trade, which then updates from that entry.
 */
using System.Collections.Generic;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class UpdateTradesEvent : NetworkEvent
	{
		/** Auto-added by Codegen - START **/
		[NetworkEventAttributeAlias("trades")]
		public List<object> trades;
		/** Auto-added by Codegen - END **/

		public UpdateTradesEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			foreach( var d in trades )
			{
				Dictionary<string, object> tDict = d as Dictionary<string, object>;
				Trade trade = Game.instance.user.findTradeByIndex((long)tDict["index"]);
				trade.UpdateFrom( tDict );
			}

			return base.Execute();
		}
	}
}
