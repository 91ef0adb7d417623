/*
 * Handles the server's receipt verification result. Success, or failure with the message "tx
 * already exists", consumes the product with its transaction id. Any other failure shows the
 * server's message in a dialog, and nothing is consumed.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class VerifyReceiptEvent : NetworkEvent
	{
		/** Auto-added by Codegen - START **/
		[NetworkEventAttributeAlias("completed")]
		public bool completed;
		[NetworkEventAttributeAlias("id")]
		public string id;
		[NetworkEventAttributeAlias("transaction_id")]
		public string transaction_id;
		[NetworkEventAttributeAlias("message")]
		public string message;
		/** Auto-added by Codegen - END **/

		public VerifyReceiptEvent()
		{
		}

		public override NetworkEventExecuteResult Execute ()
		{
			Logger.Log( LogCategory.Payment, "completed = {0}, id = {1}, transaction_id = {2}, message = {3}", completed, id, transaction_id, message);

			if (!completed)
			{
				// A transaction the server already holds is still consumed, so the store releases
				// the purchase.
				if ( message == "tx already exists" )
				{
					Game.instance.paymentsManager.Consume (id, transaction_id);
				}
				else
				{
					OKPopupControl.ShowDialog(message, null, true);
				}
			}
			else
			{
				Game.instance.paymentsManager.Consume(id, transaction_id);
			}
			return base.Execute ();
		}
	}
}
