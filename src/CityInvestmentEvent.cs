/*
 * City investment event; Execute only returns the base NetworkEvent result.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class CityInvestmentEvent : NetworkEvent
	{
		public CityInvestmentEvent()
		{
		}
		
		public override NetworkEventExecuteResult Execute()
		{
			return base.Execute();
		}
	}
}
