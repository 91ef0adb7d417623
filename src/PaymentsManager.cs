namespace Bellanor
{
	/// <summary>
	/// Names shared by the store integrations (Payments, SteamResultEvent).
	/// </summary>
	public static class PaymentsManager
	{
		/// <summary>
		/// Outcome of a purchase, passed as the int of Payments.onError.
		/// </summary>
		public enum PurchaseResult
		{
			Success,
			Cancelled,
			Error,
			ErrorDevice,
			ErrorVerification
		}
	}
}
