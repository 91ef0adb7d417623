using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// Overwrites the user's gem count with the server value and stops without calling the base
	/// handler.
	/// </summary>
	[NetworkEventMetaData]
	public class GemsChangeEvent : NetworkEvent
	{
		/// <summary>
		/// Why gems were given outside a purchase (the transaction popup's wording).
		/// </summary>
		public enum TxType
		{
			SupportTx,
			InviteRewardTx,
			TapJoy
		}

		[NetworkEventAttributeAlias("gems")]
		public long gems;

		public GemsChangeEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			Game.instance.user.Gems.value = gems;
			return NetworkEventExecuteResult.Stop;
		}
	}	
}
