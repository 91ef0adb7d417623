/*
 * Holds per-offer numeric values sent by the server, mostly as Field<long> wrappers plus two plain
 * longs, firstGems and firstGems2. GetField looks one up by its alias string.
 */
namespace Bellanor
{
	[NetworkObjectMetaData]
	public class Promotions : NetworkObject
    {
		#region NetworkObjectAttributes
		[NetworkObjectAttributeAlias("starter")]
		public Field<long> starter;

		[NetworkObjectAttributeAlias("classic")]
		public Field<long> classic;

		[NetworkObjectAttributeAlias("starter_b")]
		public Field<long> starter_b;

		[NetworkObjectAttributeAlias("starter_c")]
		public Field<long> starter_c;

		[NetworkObjectAttributeAlias("starter_d")]
		public Field<long> starter_d;

		[NetworkObjectAttributeAlias("starter_e")]
		public Field<long> starter_e;

		[NetworkObjectAttributeAlias("starter_f")]
		public Field<long> starter_f;

		[NetworkObjectAttributeAlias("jack")]
		public Field<long> jack;

		[NetworkObjectAttributeAlias("jack2")]
		public Field<long> jack2;

		[NetworkObjectAttributeAlias("advancedshopfare")]
		public Field<long> advancedshopfare;

		[NetworkObjectAttributeAlias("advancedshopfare2")]
		public Field<long> advancedshopfare2;

		[NetworkObjectAttributeAlias("specialFountainGems")]
		public Field<long> specialFountainGems;

		[NetworkObjectAttributeAlias("firstGems")]
		public long firstGems;

		[NetworkObjectAttributeAlias("firstGems2")]
		public long firstGems2;
		#endregion

		#region Convenience
		/// <summary>
		/// Returns the member whose alias equals name, or null for any unknown name; the match is
		/// exact and case-sensitive. Field members come back as the Field object itself, but
		/// firstGems and firstGems2 come back as boxed longs, so callers must handle both shapes. A
		/// new alias member also needs a branch here, or GetField returns null for it.
		/// </summary>
		public object GetField(string name)
		{
			if(name == "starter") return starter;
			else if(name == "classic") return classic;
			else if(name == "firstGems") return firstGems;
			else if(name == "firstGems2") return firstGems2;
			else if(name == "starter_b") return starter_b;
			else if(name == "starter_c") return starter_c;
			else if(name == "starter_d") return starter_d;
			else if(name == "starter_e") return starter_e;
			else if(name == "starter_f") return starter_f;
			else if(name == "jack") return jack;
			else if(name == "jack2") return jack2;
			else if(name == "advancedshopfare") return advancedshopfare;
			else if(name == "advancedshopfare2") return advancedshopfare2;
			else if(name == "specialFountainGems") return specialFountainGems;
			else return null;
		}
		#endregion
	}
}
