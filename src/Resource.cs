/*
 * Tracks one resource's stored amount and bins, and reads the user's modifiers and city boosts to
 * answer storage, boost and pricing questions. Capacity and Storage read the "<uid>_capacity" and
 * "<uid>_storage" entries of the user's modifier map. CanStore compares Storage with Stored, and
 * GemCost prices an amount on a curve picked by the resource uid.
 */
using System;
using System.Linq;

namespace Bellanor
{
	[NetworkObjectMetaData]
	public class Resource : NetworkObject
	{
		[NetworkObjectAttributeAlias("uid")]
		public string   Uid;

		[NetworkObjectAttributeAlias("stored")]
		public Field<long> Stored;

        [NetworkObjectAttributeAlias("bins")]
        public FieldList<Bin> Bins;

		public string GetQuantityUiName()
		{
			return Uid + "ResourceQuantityControl";
		}
		
		public bool CanStore()
		{
			// True only while Stored is strictly below Storage; equal counts as full.
			return (this.Storage - (long) this.Stored) > 0;
		}
		
		public bool IsBoosted
		{
			get
			{
				foreach (CityBoost boost in Game.instance.user.City.boosts.Where(x => x.isActive && x.improvementData != null))
				{
					if (boost.improvementData.resource == Uid)
						return true;
				}
				
				return false;
			}
		}
		
		public long Capacity
		{
			get
			{
				return (long) Game.instance.user.Modifier.value[Uid + "_capacity"];
			}
		}
		
		public long Storage
		{
			get
			{
				return (long) Game.instance.user.Modifier.value[Uid + "_storage"];
			}
		}		
		
		public long TotalAmount
		{
			get
			{
				// Sum of all bin quantities, which is 0 when there are no bins.
				long s = 0;
				
				foreach(Bin b in this.Bins)
					s += b.Quantity.value;
				
				return s;
			}
		}
		
		public long GemCost(long amount)
		{
            // gems and mana use the T3 curve; steel, hardwood, fabric and oil use T2; every other
            // uid uses T1. The final price is never below 1.
            double cost = Utils.applySegmentedCurve(
				(this.Uid == "gems" || this.Uid == "mana")                     ? Game.instance.data.resourceT3Curves : 
					((this.Uid == "steel" || this.Uid == "hardwood" || this.Uid == "fabric" || this.Uid == "oil") ? Game.instance.data.resourceT2Curves :
						Game.instance.data.resourceT1Curves), amount);
			
			return Math.Max(1, ((Int64) Math.Ceiling(cost)));
		}
	}
}
