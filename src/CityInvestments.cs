/*
 * Network-synced map from family to a dictionary whose amount entry holds that family's invested
 * total.
 */
namespace Bellanor
{
	using System.Collections.Generic;

    [NetworkObjectMetaData]
    public class CityInvestments : NetworkObject
    {
        [NetworkObjectAttributeAlias("investments")]
        public Field<Dictionary<string, object>> data;

        /// <summary>
        /// An absent family yields 0; a present one must store amount boxed as a long, or the cast
        /// throws.
        /// </summary>
        public long GetInvestment(string family)
        {
            if (this.data.value.ContainsKey(family))
            {
                Dictionary<string, object> dict = (Dictionary<string, object>)this.data.value[family];
                return (long)dict["amount"];
            }
            return 0;
        }

        public bool ContainInvestment(string family)
        {
            return this.data.value.ContainsKey(family);
        }

        public IEnumerable<long> GetEnumerable()
        {
            foreach (Dictionary<string, object> element in this.data.value.Values)
            {
                yield return (long)element["amount"];
            }
        }
    }
}
