/*
 * Describes one possible adventure reward: its kind, the uid it grants, and minimum and maximum
 * bounds for quantity and quality, stored exactly as the constructor receives them.
 */
using System;

namespace Bellanor
{
	public class AdventureRewardData 
	{
		public enum Type
		{
			None = 0,
			Gold = 1,
			Gems = 2,
			Item = 3,
			Recipe = 4
		}

		public Type type;
		public string uid;
		public long minQty;
		public long maxQty;
		public long minQuality;
		public long maxQuality;

		public AdventureRewardData (Type type, string uid, long minQty, long maxQty, long minQual, long maxQual)
		{
			this.type = type;
			this.uid = uid;
			this.minQty = minQty;
			this.maxQty = maxQty;
			this.minQuality = minQual;
			this.maxQuality = maxQual;
		}
	}
}
