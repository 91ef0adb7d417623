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
