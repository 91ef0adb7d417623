/*
 * Describes a timed power by uid with server begin and end values and a local end time;
 * TemporaryPowers holds the inventory-expansion power under its alias.
 */
namespace Bellanor
{
	[NetworkObjectMetaData]
	public class TemporaryPower : NetworkObject
	{
		[NetworkObjectAttributeAlias("uid")]
		public Field<string> Uid;
		[NetworkObjectAttributeAlias("begin")]
		public Field<long> Begin;
		[NetworkObjectAttributeAlias("end")]
		public Field<long> End;
        [NetworkObjectAttributeAlias("endsIn")]
        public FieldTime localEndsAt;
	}
	
	[NetworkObjectMetaData]
	public class TemporaryPowers : NetworkObject
	{
		[NetworkObjectAttributeAlias("expandInv")]
		public TemporaryPower ExpandInventory;
	}
}
