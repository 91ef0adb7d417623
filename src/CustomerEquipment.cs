/*
 * Holds three network-synced fields: a string uid, a long quality and a bool broken flag.
 */
namespace Bellanor
{
    [NetworkObjectMetaData]
    public class CustomerEquipment : NetworkObject
    {
        [NetworkObjectAttributeAlias("u")]
        public Field<string> uid;

        [NetworkObjectAttributeAlias("q")]
        public Field<long> quality;

        [NetworkObjectAttributeAlias("b")]
        public Field<bool> broken;
    }
}
