/*
 * Records one item moving from one hero to another, with the item proxy and a flag for whether it
 * came from the source hero's PvP set.
 */
using UnityEngine;

namespace Bellanor
{
    public class ItemExchangeData
    {
        public Customer fromHero;
        public Customer toHero;
        public InventoryItemProxy iip;
        public bool isFromPvpSet;

        public ItemExchangeData(Customer fromHero, Customer toHero, InventoryItemProxy iip, bool isPvpSet)
        {
            this.fromHero = fromHero;
            this.toHero = toHero;
            this.iip = iip;
            this.isFromPvpSet = isPvpSet;
        }
    }
}
