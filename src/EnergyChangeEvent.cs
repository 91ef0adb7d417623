/*
 * Sets the user's Energy to the energy value carried by the event, then returns the base Execute
 * result.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class EnergyChangeEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("energy")]
		public long energy;
		
		public EnergyChangeEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			Game.instance.user.Energy.Set(energy);
			return base.Execute ();
		}
	}	
}
