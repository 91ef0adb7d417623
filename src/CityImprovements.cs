/*
 * Network-synced list of the improvement uids a city holds, offering exact-uid and family lookups
 * and plain enumeration.
 */
namespace Bellanor
{
	using System.Collections.Generic;
	using System.Linq;

    [NetworkObjectMetaData]
    public class CityImprovements: NetworkObject
    {
        [NetworkObjectAttributeAlias("improvements")]
        public FieldList<string> data;

        public bool ContainsImprovement(string improvement)
        {
            return this.data.Contains(improvement);
        }

        /// <summary>
        /// A family counts as present when Utils.FastIndexOf gives a non-negative index within any
        /// held uid, so it matches as a substring.
        /// </summary>
        public bool ContainsFamily(string family)
        {
            foreach (string improvement in this.data)
            {
                if (Utils.FastIndexOf(improvement, family) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerable<string> GetEnumerable()
        {
            return this.data.AsEnumerable();
        }
    }
}
