/*
 * Describes a free gem offer by provider type and the minimum and maximum gems it can grant, all
 * set once at construction.
 */
using UnityEngine;

namespace Bellanor
{
	public class FreePackageData
	{
		public enum Type
		{
			Tapjoy = 0,
			TrialPay = 1
		}
		
		public Type type;
		public int minGems;
		public int maxGems;

		public FreePackageData(Type type, int minGems, int maxGems)
		{
			this.type = type;
			this.minGems = minGems;
			this.maxGems = maxGems;
		}
	}
}
