/*
 * On a failed result, fires the payments manager's error callback with the device-error code and
 * the server message. Success adds nothing, and both paths return the base result.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class SteamResultEvent : NetworkEvent
    {
		#region NetworkEventAttributes
		[NetworkEventAttributeAlias("failed")]
		public bool failed;

		[NetworkEventAttributeAlias("msg")]
		public string msg;
		#endregion

		#region Behaviour
		public override NetworkEventExecuteResult Execute()
		{
			if (failed)
			{
				Utils.Fire(Game.instance.paymentsManager.onError, (int)PaymentsManager.PurchaseResult.ErrorDevice, msg);
			}

			return base.Execute();
		}
		#endregion
	}
}
