using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A class for InventoryItem. 
/// </summary>
namespace Bellanor
{    
    [NetworkObjectMetaData]
    public class InventoryItem : NetworkObject
    {        
        /// <summary>
        /// Indexes of the qualities.
        /// </summary>        
        public const int QUALITY0 = 0;
        public const int QUALITY1 = 1;
        public const int QUALITY2 = 2;
        public const int QUALITY3 = 3;
        public const int QUALITY4 = 4;
        public const int QUALITY5 = 5;
        public const int QUALITYCOUNT = 6;

        /// <summary>
        /// Quality indexes.
        /// </summary>
        public static readonly List<int> QUALITIES = new List<int>() { 0, 1, 2, 3, 4, 5 };
        /// <summary>
        /// Item Types
        /// </summary>
        public static readonly Dictionary<Customer.EquipmentType, List<string>> ITEM_TYPES = new Dictionary<Customer.EquipmentType, List<string>>()
        {
            { Customer.EquipmentType.Weapon, new List<string>() { "ws", "wd", "wa", "wm", "wp", "wt", "wb", "wg" } },
            { Customer.EquipmentType.BodyArmor, new List<string>() { "ah", "am", "al" } },
            { Customer.EquipmentType.HelmetArmor, new List<string>() { "hh", "hl" } },
            { Customer.EquipmentType.GloveArmor, new List<string>() { "gh", "gl" } },
            { Customer.EquipmentType.BootArmor, new List<string>() { "bh", "bl" } },
            { Customer.EquipmentType.Usable, new List<string>() { "s", "uw", "us", "up", "uh" } },
            { Customer.EquipmentType.Jewelry, new List<string>() { "xl", "xp", "xr" } }
        };
        
        // Important note: please do not tell Client/Server to serialize and distribute forbidden attribute names.
        //   Specify the property/attribute name on the right. Don't change capitalization under any circumstance!
        //   Name alisases are based on implementation of .NET attribute and custom class inheriting Attribute as the base.
        //   Then, readonly properties in subclass can be more illustrative: e.g. myObj.Class instead of myObj.Alias.Class

        /// <summary>
        /// The unique ID used to reference both definition and instance of item.
        /// </summary>        
        [NetworkObjectAttributeAlias("uid")]
        public string Uid;
        /// <summary>
        /// Item count of quality 0.
        /// </summary>        
        [NetworkObjectAttributeAlias("q")]
        public Field<Int64> Q;
        /// <summary>
        /// Item count of quality 1.
        /// </summary>        
        [NetworkObjectAttributeAlias("q1")]
        public Field<Int64> Q1;
        /// <summary>
        /// Item count of quality 2.
        /// </summary>        
        [NetworkObjectAttributeAlias("q2")]
        public Field<Int64> Q2;
        /// <summary>
        /// Item count of quality 3.
        /// </summary>        
        [NetworkObjectAttributeAlias("q3")]
        public Field<Int64> Q3;
        /// <summary>
        /// Item count of quality 4.
        /// </summary>        
        [NetworkObjectAttributeAlias("q4")]
        public Field<Int64> Q4;
        /// <summary>
        /// Item count of quality 5.
        /// </summary>        
        [NetworkObjectAttributeAlias("q5")]
        public Field<Int64> Q5;
        /// <summary>
        /// Turns off quality 0.
        /// </summary>        
        [NetworkObjectAttributeAlias("disQ0")]
        public Field<Boolean> disableQ0;
        /// <summary>
        /// Turns off quality 1.
        /// </summary>        
        [NetworkObjectAttributeAlias("disQ1")]
        public Field<Boolean> disableQ1;
        /// <summary>
        /// Turns off quality 2.
        /// </summary>        
        [NetworkObjectAttributeAlias("disQ2")]
        public Field<Boolean> disableQ2;
        /// <summary>
        /// Turns off quality 3.
        /// </summary>        
        [NetworkObjectAttributeAlias("disQ3")]
        public Field<Boolean> disableQ3;
        /// <summary>
        /// Turns off quality 4.
        /// </summary>        
        [NetworkObjectAttributeAlias("disQ4")]
        public Field<Boolean> disableQ4;
        /// <summary>
        /// Turns off quality 5.
        /// </summary>        
        [NetworkObjectAttributeAlias("disQ5")]
        public Field<Boolean> disableQ5;
        /// <summary>
        /// If the item can be crafted.
        /// </summary>        
        [NetworkObjectAttributeAlias("canCraft")]
        public Field<Boolean> CanCraft;
        /// <summary>
        /// Amount of item crafted.
        /// </summary>        
        [NetworkObjectAttributeAlias("crafted")]
        public Field<Int64> Crafted;
        /// <summary>
        /// Amount of item that was sold.
        /// </summary>        
        [NetworkObjectAttributeAlias("soldCount")]
        public Field<Int64> SoldCount;
        /// <summary>
        /// Level of the item.
        /// </summary>        
        [NetworkObjectAttributeAlias("level")]
        public Field<Int64> Level;
        /// <summary>
        /// Item build time modifier.
        /// </summary>        
        [NetworkObjectAttributeAlias("bTime")]
        public Field<float> BTime;
        /// <summary>
        /// Sell price of the item.
        /// </summary>        
        [NetworkObjectAttributeAlias("price")]
        public Field<Int64> Price;
        /// <summary>
        /// Lowest quality to use for crafting dependences.
        /// </summary>        
        [NetworkObjectAttributeAlias("mQual")]
        public Field<Int64> MinQuality;
        /// <summary>
        /// If item is marked/favorited.
        /// </summary>        
        [NetworkObjectAttributeAlias("isFav")]
        public Field<Boolean> IsFavorite;
        /// <summary>
        /// Keep track of resources bonus by the discovery perk.
        /// </summary>        
        [NetworkObjectAttributeAlias("mRes")]
        public Field<Dictionary<string, object>> ModifiedResources;
        /// <summary>
        /// Last time item was crafted.
        /// </summary>        
        [NetworkObjectAttributeAlias("lCraft")]
        public Field<Int64> LastCraft;
        /// <summary>
        /// Stores the unlock date for the first item.
        /// </summary>        
        [NetworkObjectAttributeAlias("uDate")]
        public Field<Int64> UnlockDate;

        private bool _isNew = true;
        private ItemData _itemData;

        /// <summary>
        /// Check if item type is defined.
        /// </summary>
        /// <param name="type">type of item.</param>
        /// <returns>If type exists.</returns>
        public static bool IsValidType(string type)
        {
            // Check weapon types
            if (ITEM_TYPES[Customer.EquipmentType.Weapon].Contains(type))
            {
                return true;
            }

            // Check body armor types
            if (ITEM_TYPES[Customer.EquipmentType.BodyArmor].Contains(type))
            {
                return true;
            }

            // Check helmet armor types
            if (ITEM_TYPES[Customer.EquipmentType.HelmetArmor].Contains(type))
            {
                return true;
            }

            // Check glove armor types
            if (ITEM_TYPES[Customer.EquipmentType.GloveArmor].Contains(type))
            {
                return true;
            }

            // Check boot armor types
            if (ITEM_TYPES[Customer.EquipmentType.BootArmor].Contains(type))
            {
                return true;
            }

            // Check usable types
            if (ITEM_TYPES[Customer.EquipmentType.Usable].Contains(type))
            {
                return true;
            }

            // Check jewellery types
            if (ITEM_TYPES[Customer.EquipmentType.Jewelry].Contains(type))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets related item types. 
        /// </summary>
        /// <param name="type">Type of item.</param>
        /// <returns>Subset of item types.</returns>
        public static List<string> GetRelatedItemTypes(Customer.EquipmentType type)
        {
            return ITEM_TYPES[type];
        }

        public static long FindItemPriceByQuality(ItemData iData, long quality)
        {
            switch (quality)
            {
                case InventoryItem.QUALITY0:
                // Any quality outside 0 to 5 falls through to the quality 0 multiplier. The result
                // is floored, so a price of 100 with a multiplier of 1.333 gives 133.
                default: return (long)Math.Floor((double)(iData.price * Game.instance.data.constants.quality0Multiplier));
                case InventoryItem.QUALITY1: return (long)Math.Floor((double)(iData.price * Game.instance.data.constants.quality1Multiplier));
                case InventoryItem.QUALITY2: return (long)Math.Floor((double)(iData.price * Game.instance.data.constants.quality2Multiplier));
                case InventoryItem.QUALITY3: return (long)Math.Floor((double)(iData.price * Game.instance.data.constants.quality3Multiplier));
                case InventoryItem.QUALITY4: return (long)Math.Floor((double)(iData.price * Game.instance.data.constants.quality4Multiplier));
                case InventoryItem.QUALITY5: return (long)Math.Floor((double)(iData.price * Game.instance.data.constants.quality5Multiplier));
            }
        }

        public static string GetItemName(ItemData iData, long quality)
        {
            // Quality 0 gets no prefix at all. Higher qualities take a localized prefix looked up
            // by key, such as "item_quality_3".
            var qualityName = quality > 0 ? Game.instance.data.GetText("item_quality_" + quality) + " " : "";
            //hack to make title strings workable
            if (!string.IsNullOrEmpty(qualityName))
            {
                qualityName = string.Format("{0} ", qualityName);
            }                
            return string.Format("{0}{1}", Utils.FormatTitle(qualityName), Utils.FormatTitle(iData.name));
        }

        public ItemData itemData
        {
            get
            {
                if (_itemData == null)
                {
                    _itemData = Game.instance.data.FindItem(Uid);
                }
                return _itemData;
            }
        }

        /// <summary>
        /// Calculates the crafting time in milliseconds, not taking into account any depends on this item has.  That is
        /// auto-crafting.
        /// </summary>
        public float craftingTime
        {
            get
            {
                float ms = 0;

                // Mastery is never a crafting discipline here. Each of the other disciplines adds
                // its own time to the total.
                foreach (var discipline in StaticData.DISCIPLINES.Where(x => x != "mastery"))
                {
                    // The item data must hold a numeric field named after each discipline. The
                    // unboxing cast only works if that field is an int.
                    float totalDisciplineAmount = (int)GetDataField(discipline);
                    string disciplineCapacity = discipline + "_capacity";
                    // The slower of the user's rate and capacity for a discipline limits the
                    // speed, so the smaller value is used.
                    float fastestTime = Math.Min(Convert.ToSingle(Game.instance.user.Modifier.value[discipline]), Convert.ToSingle(Game.instance.user.Modifier.value[disciplineCapacity]));
                    if (totalDisciplineAmount > 0)
                    {
                        if (fastestTime > 0)
                        {
                            // The amount divided by the rate gives minutes, and the factor turns
                            // minutes into 60000 ms. For example, an amount of 30 at a rate of 10
                            // gives 3 minutes, or 180000 ms.
                            ms += (totalDisciplineAmount / fastestTime) * (float)(TimeSpan.TicksPerSecond * 60 / TimeSpan.TicksPerMillisecond);
                        }
                        else
                        {
                            // A required discipline with no rate or no capacity makes the item
                            // uncraftable. The -1 is returned before the minimum clamp below, so
                            // callers must check for it.
                            return -1;
                        }
                    }
                }

                // get base crafting time, and apply any boost that are affecting item
                return Mathf.Max( Game.instance.data.Constants.minimumCraftTimeSeconds * 1000, ms * BTime.value);
            }
        }

        /// <summary>
        /// Calculates the build time in milliseconds including all components that need to be auto-crafted as well.
        /// </summary>
        public float craftingTimeAuto
        {
            get
            {
                // Only components crafted by the user add time here. Blueprint ("si") components
                // and components missing from the inventory add nothing.
                float ms = craftingTime;

                if (!String.IsNullOrEmpty(itemData.item1))
                {
                    ItemData iData2 = Game.instance.data.FindItem(itemData.item1);
                    if (iData2.type != "si")
                    {
                        InventoryItem recItem = Game.instance.user.FindInventoryItemByUid(iData2.uid);
                        if (recItem != null)
                        {
                            // This recurses down the component tree. Every component that is
                            // crafted adds its own full automatic time.
                            ms += recItem.craftingTimeAuto;
                        }
                    }
                }
                if (!String.IsNullOrEmpty(itemData.item2))
                {
                    ItemData iData2 = Game.instance.data.FindItem(itemData.item2);
                    if (iData2.type != "si")
                    {
                        InventoryItem recItem = Game.instance.user.FindInventoryItemByUid(iData2.uid);
                        if (recItem != null)
                        {
                            ms += recItem.craftingTimeAuto;
                        }
                    }
                }

                return ms;
            }
        }

        public string TextureName
        {
            get
            {
                return Uid;
            }
        }
        
        public long TotalQuantity()
        {
            return TotalQuantity(0);
        }

        /// <summary>
        /// Adds up the counts of minQuality and every quality above it. A minQuality above 5 gives
        /// 0, and a negative one counts everything.
        /// </summary>
        public long TotalQuantity(long minQuality)
        {
            long result = 0;

            if (minQuality <= QUALITY0)
            {
                result += Q.value;
            }
            if (minQuality <= QUALITY1)
            {
                result += Q1.value;
            }
            if (minQuality <= QUALITY2)
            {
                result += Q2.value;
            }
            if (minQuality <= QUALITY3)
            {
                result += Q3.value;
            }
            if (minQuality <= QUALITY4)
            {
                result += Q4.value;
            }
            if (minQuality <= QUALITY5)
            {
                result += Q5.value;
            }

            return result;
        }

        public ItemParentData parent
        {
            get
            {
                return Game.instance.data.FindItemParent(Uid);
            }
        }

        /// <summary>
        /// Gets the unlock for this item. This call is needed to encapsulate conversion between type. We at least want to enforce our
        /// types to be consist for now. We might want to redo how item unlocks and levels work, this can enable greater flexibility
        /// later on.
        /// </summary>
        /// <param name="level">The level of unlock you'd like to retrieve.</param>
        /// <returns>The converted unlock.</returns>
        public ItemUnlockData GetUnlock(long level)
        {
            return Game.instance.data.FindItemUnlock(Uid, Convert.ToInt32(level));
        }

        public ItemUnlockData currentUnlock
        {
            get
            {
                // Level holds the unlocks already reached, so the current unlock is the next one,
                // Level + 1.
                return GetUnlock(Level.value + 1);
            }
        }

        public long GetQuantityForQuality(int quality)
        {
            switch (quality)
            {
                case QUALITY0:
                // An unknown quality reads the quality 0 count, which matches the other quality
                // switches in this class.
                default: return Q.value;
                case QUALITY1: return Q1.value;
                case QUALITY2: return Q2.value;
                case QUALITY3: return Q3.value;
                case QUALITY4: return Q4.value;
                case QUALITY5: return Q5.value;
            }
        }

        /// <summary>
        /// The best quality a fill of quantity items starting at minQuality takes, going up one
        /// quality at a time as the lower stacks run out; minQuality when it holds enough. If the
        /// item does not hold enough at all, the highest quality holding any.
        /// </summary>
        public int GetHighestQuality(long minQuality, long quantity)
        {
            long needed = quantity;
            int highest = (int)minQuality;
            for (int quality = (int)minQuality; quality < QUALITYCOUNT; ++quality)
            {
                long held = GetQuantityForQuality(quality);
                if (held <= 0)
                    continue;

                highest = quality;
                needed -= held;
                if (needed <= 0)
                    break;
            }
            return highest;
        }

        /// <summary>
        /// Makes an empty item (no quantity) for a uid the player does not hold yet, with its
        /// proxies, so lookups by (uid, quality) find it. With addToInventory it also joins the
        /// player's inventory (listeners are told); without, only the proxies exist.
        /// </summary>
        public static InventoryItem InitInventoryItem(string uid, bool addToInventory = true)
        {
            User user = Game.instance.user;
            InventoryItem item = user.FindInventoryItemByUid(uid);
            if (item == null)
            {
                item = new InventoryItem();
                item.UpdateFrom(new Dictionary<string, object>() { { "uid", uid } });
                if (addToInventory)
                    user.Inventory.Add(item);
            }

            foreach (int quality in QUALITIES)
            {
                if (user.FindInventoryItemProxyByUid(uid, quality) == null)
                {
                    var proxy = new InventoryItemProxy(item, quality);
                    user.InventoryProxyIndex.Add(new KeyValuePair<string, long>(uid, quality), proxy);
                    user.InventoryProxy.Add(proxy);
                }
            }

            return item;
        }

        public void AddQuantityForQuality(long quantity, long quality)
        {
            switch (quality)
            {
                case QUALITY0:
                // An unknown quality adds to the quality 0 count. A negative quantity takes items
                // away, and nothing here stops a count from going below zero.
                default:
                    Q.Set(Q.value + quantity);
                    break;
                case QUALITY1:
                    Q1.Set(Q1.value + quantity);
                    break;
                case QUALITY2:
                    Q2.Set(Q2.value + quantity);
                    break;
                case QUALITY3:
                    Q3.Set(Q3.value + quantity);
                    break;
                case QUALITY4:
                    Q4.Set(Q4.value + quantity);
                    break;
                case QUALITY5:
                    Q5.Set(Q5.value + quantity);
                    break;
            }
        }

        public bool IsQualityDisabled(int quality)
        {
            switch (quality)
            {
                case QUALITY0:
                default: return disableQ0.value;
                case QUALITY1: return disableQ1.value;
                case QUALITY2: return disableQ2.value;
                case QUALITY3: return disableQ3.value;
                case QUALITY4: return disableQ4.value;
                case QUALITY5: return disableQ5.value;
            }
        }

        /// <summary>
        /// Flips the disabled flag for one quality and returns the new flag, where true means the
        /// quality is now disabled.
        /// </summary>
        public bool ToggleQuality(int quality)
        {
            switch (quality)
            {
                case QUALITY0:
                default:
                    disableQ0.Set(!disableQ0.value);
                    return disableQ0.value;
                case QUALITY1:
                    disableQ1.Set(!disableQ1.value);
                    return disableQ1.value;
                case QUALITY2:
                    disableQ2.Set(!disableQ2.value);
                    return disableQ2.value;
                case QUALITY3:
                    disableQ3.Set(!disableQ3.value);
                    return disableQ3.value;
                case QUALITY4:
                    disableQ4.Set(!disableQ4.value);
                    return disableQ4.value;
                case QUALITY5:
                    disableQ5.Set(!disableQ5.value);
                    return disableQ5.value;
            }
        }

        /// <summary>
        /// Scans from the lowest quality up and skips disabled qualities. Returns -1 when no
        /// enabled quality has stock.
        /// </summary>
        public int GetFirstQualityThatHasQuantity()
        {
            foreach (var q in QUALITIES)
            {
                if(GetQuantityForQuality(q) > 0 && !IsQualityDisabled(q))
                {
                    return q;
                }
            }
            return -1;
        }

        public int GetFirstQualityThatHasQuantity(long minQual)
        {
            foreach(var q in QUALITIES)
            {
                // Qualities below minQual are ignored, so a minQual above 5 always gives -1.
                if (q >= minQual && GetQuantityForQuality(q) > 0 && !IsQualityDisabled(q))
                {
                    return q;
                }
            }
            return -1;
        }

        public bool HasQuantityOfAny()
        {
            foreach (var q in QUALITIES)
            {
                if (GetQuantityForQuality(q) > 0 && !IsQualityDisabled(q))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines if there is quantity of at least one quality, not taking the given list into account.
        /// </summary>
        /// <param name="exceptThese">List of qualities to exclude from the count.</param>
        /// <returns>True if there is at least one item of not in the list of exceptions.</returns>
        public bool HasQuantityOfAny(List<int> exceptThese)
        {
            foreach(var q in QUALITIES)
            {
                // A quality counts only if it is not excluded, has stock and is enabled.
                if (!IsFilteredQuality(exceptThese, q) && GetQuantityForQuality(q) > 0 && !IsQualityDisabled(q))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Simple inclusive check to see if the given quality is in the list.
        /// </summary>
        /// <param name="filters">The qualities to fitler against.</param>
        /// <param name="qualityIndex">The specific quality to test against the list.</param>
        /// <returns>True if the given quality index was found in the list, false otherwise.</returns>
        private bool IsFilteredQuality(List<int> filters, int qualityIndex)
        {
            foreach(var i in filters)
            {
                if(i == qualityIndex)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the highest quality in relation to the components on this item
        /// </summary>
        public int GetHighestComponentsQuality()
        {
            int q1Quality = GetHighestComponentQuality(itemData.item1, itemData.i1q, itemData.i1c);
            int q2Quality = GetHighestComponentQuality(itemData.item2, itemData.i2q, itemData.i2c);

            // Returns the larger of the two component results. A recipe with no components gives
            // QUALITY0.
            return q1Quality > q2Quality ? q1Quality : q2Quality;
        }

        private int GetHighestComponentQuality(string itemUid, long quality, long quantity)
        {
            if (!string.IsNullOrEmpty(itemUid))
            {
                long modifiedResourceCount = 0;
                // The discovery bonus is added to the base component need before stock is taken
                // away.
                if (ModifiedResources.value.ContainsKey(itemUid))
                    modifiedResourceCount += (long)ModifiedResources.value[itemUid];

                InventoryItem iitem = Game.instance.user.FindInventoryItemByUid(itemUid);
                if(iitem != null)
                {
                    var neededItemCount = quantity + modifiedResourceCount;
                    // Stock is used from the required quality upward until the need is covered.
                    // For example, needing 5 at quality 1 with 3 at quality 1 and 4 at quality 2
                    // is covered at quality 2.
                    for(int q = (int)quality; neededItemCount > 0 && q <= QUALITY5; q++)
                    {
                        neededItemCount -= iitem.GetQuantityForQuality(q);
                        // A quality is returned only when covering the need forced the scan above
                        // the required quality and above the holder's MinQuality. Otherwise the
                        // result is QUALITY0.
                        if(neededItemCount <= 0 && q > quality && q > iitem.MinQuality)
                        {
                            //if we need higher quality than determined by quantity
                            //return the highest quality
                            return q;
                        }
                    }
                }
            }
            return QUALITY0;
        }

        /// <summary>
        /// Determines if there is an item from the given uid, and if there is the needed quantity taking the account
        /// the discovery bonus.
        /// </summary>
        /// <param name="itemUid">Uid for the item to use.</param>
        /// <param name="quality">The quality of the item to use.</param>
        /// <param name="quantity">The quantity of the item to use.</param>
        /// <returns>True if there is enough to use, or no item was specified.</returns>
        private bool HaveRequirementsItem(string itemUid, long quality, long quantity)
        {
            if (String.IsNullOrEmpty(itemUid))
                return true;

            long modifiedResourceCount = 0;
            // The discovery bonus raises the component count needed, in the same way it raises
            // resource counts.
            if (ModifiedResources.value.ContainsKey(itemUid))
                modifiedResourceCount += (long)ModifiedResources.value[itemUid];

            InventoryItem iitem = Game.instance.user.FindInventoryItemByUid(itemUid);
            // Stock of the required quality and every higher quality counts toward the need. This
            // check is not multiplied by a craft quantity.
            if (iitem == null || iitem.TotalQuantity(quality) < quantity + modifiedResourceCount)
            {
                return false;
            }
            return true;
        }

        public bool HaveRequirements(long quantity= 1, bool autoCraft = false, bool skipResources = false)
        {
            ItemData iData = itemData;
            User user = Game.instance.user;

            // Only this item's own disciplines are checked here, because autoCraft is not passed
            // on.
            if (!HaveDisciplines(Game.instance.user.CurrentDisciplines))
            {
                return false;
            }

            if (!skipResources)
            {
                // Resources whose count is zero are never yielded, so they are never checked.
                foreach (var pair in Resources)
                {
                    long uidModifiedResourceCount = 0;
                    if (ModifiedResources.value.ContainsKey(pair.Key))
                        uidModifiedResourceCount += (long)ModifiedResources.value[pair.Key];

                    // Every resource uid must resolve to a resource for the user. A null result
                    // would fail on the next line.
                    Resource resource = user.FindResourceByUid(pair.Key);
                    long storedCount = resource.Stored.value;
                    // The need is the base count plus the bonus, multiplied by the quantity. For
                    // example, a base of 10, a bonus of 2 and a quantity of 3 needs 36 stored.
                    if (storedCount < (pair.Value + uidModifiedResourceCount) * quantity)
                    {
                        return false;
                    }
                }
            }

            if (autoCraft)
            {
                InventoryItem recItem;
                ItemData iData2;

                if (!string.IsNullOrEmpty(iData.item1))
                {
                    iData2 = Game.instance.data.FindItem(iData.item1);
                    if (iData2.type != "si")
                    {
                        recItem = Game.instance.user.FindInventoryItemByUid(iData2.uid);
                        // A crafted component must be in the inventory, be craftable and have a
                        // MinQuality at least as high as the recipe's required quality. It is then
                        // checked again for the same quantity.
                        if (recItem != null && recItem.CanCraft.value && recItem.MinQuality.value >= iData.i1q)
                        {
                            var result = recItem.HaveRequirements(quantity, autoCraft, skipResources);
                            if (result == false)
                            {
                                return result;
                            }
                        }
                        else
                        {
                            // A crafted component that cannot be auto-crafted fails the whole
                            // check, even when enough of it is already in stock.
                            return false;
                        }
                    }
                    // handle the case where usable items can be slotted
                    else if(!skipResources && !HaveRequirementsItem(iData.item1, iData.i1q, iData.i1c))
                    {
                        return false;
                    }
                }
                if (!string.IsNullOrEmpty(iData.item2))
                {
                    iData2 = Game.instance.data.FindItem(iData.item2);
                    if (iData2.type != "si")
                    {
                        recItem = Game.instance.user.FindInventoryItemByUid(iData2.uid);
                        if (recItem != null && recItem.CanCraft.value && recItem.MinQuality.value >= iData.i2q)
                        {
                            var result = recItem.HaveRequirements(quantity, autoCraft, skipResources);
                            if (result == false)
                            {
                                return result;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (!skipResources && !HaveRequirementsItem(iData.item2, iData.i2q, iData.i2c))
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Without autoCraft both components must already be in stock, and skipResources
                // does not skip this check.
                if (!HaveRequirementsItem(iData.item1, iData.i1q, iData.i1c))
                {
                    return false;
                }
                if (!HaveRequirementsItem(iData.item2, iData.i2q, iData.i2c))
                {
                    return false;
                }
            }


            return true;
        }

        public bool HaveDisciplines(Dictionary<string, bool> currentDisciplines, bool autoCraft = false)
        {
            foreach (var pair in Disciplines)
            {
                // Every required discipline key must be present in currentDisciplines. A missing
                // key makes the dictionary indexer throw.
                if (!currentDisciplines[pair.Key])
                {
                    return false;
                }
            }

            if (autoCraft)
            {
                InventoryItem recItem;
                ItemData iData2;

                if (!string.IsNullOrEmpty(itemData.item1))
                {
                    iData2 = Game.instance.data.FindItem(itemData.item1);
                    if (iData2.type != "si")
                    {
                        recItem = Game.instance.user.FindInventoryItemByUid(iData2.uid);
                        // Blueprint ("si") components are not checked for disciplines. Any other
                        // component must exist and be craftable, or the check fails.
                        if (recItem != null && recItem.CanCraft.value)
                        {
                            var result = recItem.HaveDisciplines(currentDisciplines, true);
                            if (result == false)
                            {
                                return result;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(itemData.item2))
                {
                    iData2 = Game.instance.data.FindItem(itemData.item2);
                    if (iData2.type != "si")
                    {
                        recItem = Game.instance.user.FindInventoryItemByUid(iData2.uid);
                        if (recItem != null && recItem.CanCraft.value)
                        {
                            var result = recItem.HaveDisciplines(currentDisciplines, true);
                            if (result == false)
                            {
                                return result;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        public List<string> MissingDisciplines
        {
            get
            {
                List<string> missingDisciplines = new List<string>();
                foreach (var pair in Disciplines)
                {
                    // A discipline counts as missing when either its rate or its capacity is zero.
                    // The craftingTime getter treats this same case as uncraftable.
                    if (Convert.ToInt64(Game.instance.user.Modifier.value[pair.Key]) == 0 || Convert.ToInt64(Game.instance.user.Modifier.value[pair.Key + "_capacity"]) == 0)
                    {
                        missingDisciplines.Add(pair.Key);
                    }
                }

                return missingDisciplines;
            }
        }

        public IEnumerable<KeyValuePair<string, long>> Resources
        {
            get
            {
                System.Type itemDataType = itemData.GetType();
                foreach(var resourceUid in StaticData.RESOURCES)
                {
                    // The item data must declare a field named after each resource uid, and that
                    // field must hold an int.
                    FieldInfo fieldInfo = itemDataType.GetField(resourceUid);
                    int quantity = (int)fieldInfo.GetValue(itemData);
                    if (quantity != 0)
                    {
                        // This is a lazy iterator, so the reflection runs again on every
                        // enumeration.
                        yield return new KeyValuePair<string, long>(resourceUid, quantity);
                    }
                }
                
            }
        }

        public IEnumerable<KeyValuePair<string, long>> Disciplines
        {
            get
            {
                System.Type itemDataType = itemData.GetType();
                foreach (var disciplinesUid in StaticData.DISCIPLINES.Where(x => x != "mastery"))
                {
                    FieldInfo fieldInfo = itemDataType.GetField(disciplinesUid);
                    // As in craftingTime, each discipline field must be an int.
                    long quantity = (int)fieldInfo.GetValue(itemData);
                    if (quantity != 0)
                    {
                        yield return new KeyValuePair<string, long>(disciplinesUid, quantity);
                    }
                }

            }
        }

        /// <summary>
        /// Here for legacy reasons to keep code compiling against old version of item data.  This WILL be removed.
        /// </summary>
        public object GetDataField(string name)
        {
            FieldInfo fi = itemData.GetType().GetField(name);
            if (fi != null)
            {
                return fi.GetValue(itemData);
            }
            return null;
        }

        public bool IsNew
        {
            get {
                // The item is new only while the flag is still set, it is less than 86400000 ms
                // (24 hours) past its unlock, and none have been crafted. Setting the flag can
                // only hide the item from this check.
                return _isNew && (UnlockDate.value+86400000 > (long)(DateTime.Now - Utils.EpochTime).TotalMilliseconds) && Crafted.value == 0;
            }
            set {
                _isNew = value;
            }
        }

        /// <summary>
        /// Returns the last timestamp in which this item had an activity - when it was unlocked or last time
        /// it was crafted.
        /// </summary>
        public long LastActivity
        {
            get
            {
                // Both values are millisecond timestamps, and the later of the two is used.
                return LastCraft.value > UnlockDate.value ? LastCraft.value : UnlockDate.value;
            }
        }

        /// <summary>
        /// Determines if this is a normal InventoryItem - not champion and not blueprint.
        /// </summary>
        public bool IsNormalItem
        {
            get
            {
                // "si" marks blueprints and "ch" marks champions.
                return itemData.type != "si" && itemData.type != "ch";
            }
        }


        /// <summary>
        /// Calculates a cost for repairing this item with premium currency. Model scrap cost equation.
        /// </summary>
        public static long CalculateRepairCost(InventoryItemProxy itemProxy)
        {
            return CalculateRepairCost(itemProxy.InventoryItem.itemData, itemProxy.Quality);
        }

        public static long CalculateRepairCost(string itemUid, int itemQuality)
        {
            ItemData itemData = Game.instance.data.FindItem(itemUid);
            return CalculateRepairCost(itemData, itemQuality);
        }

        /// <summary>
        /// Calculate the amount of premium currency required to repair this item.
        /// </summary>
        public static long CalculateRepairCost(ItemData itemData, int itemQuality)
        {
            double rawPrice = itemData.price;
            switch (itemQuality)
            {
                case InventoryItem.QUALITY1:
                    rawPrice *= Game.instance.data.Constants.quality1Multiplier;
                    break;
                case InventoryItem.QUALITY2:
                    rawPrice *= Game.instance.data.Constants.quality2Multiplier;
                    break;
                case InventoryItem.QUALITY3:
                    rawPrice *= Game.instance.data.Constants.quality3Multiplier;
                    break;
                case InventoryItem.QUALITY4:
                    rawPrice *= Game.instance.data.Constants.quality4Multiplier;
                    break;
                case InventoryItem.QUALITY5:
                    rawPrice *= Game.instance.data.Constants.quality5Multiplier;
                    break;
            }

            // The price is floored before the curve and the cost is rounded up after it, so any
            // fraction of currency is always charged in full.
            long price = (long)Math.Floor(rawPrice);
            double cost = Utils.applySegmentedCurve(Game.instance.data.repairCurves, price);
            return (long)Math.Ceiling(cost);
            
        }
    }

    public class InventoryItemProxy
    {
        /// <summary>
        /// The underlying InventoryItem
        /// </summary>
        private InventoryItem _InventoryItem;

        /// <summary>
        /// The quality of the InventoryItem this proxy is mapped to.
        /// </summary>
        private int _Quality;

        /// <summary>
        /// A temp variable used to track a change in quantity realtime without sending a request,
        /// such as in infobox quantity select interface.
        /// </summary>
        private int _tempQuantityDelta;

        #region Constructor
        public InventoryItemProxy(InventoryItem ii, int quality)
        {
            _InventoryItem = ii;
            _Quality = quality;
        }
        #endregion

        #region PUBLIC PROPS
        public InventoryItem InventoryItem{
            get { return _InventoryItem; }
        }

        public ItemData ItemData
        {
            get { return _InventoryItem.itemData; }
        }

        public int Quality{
            get { return _Quality; }
        }

        public string Uid
        {
            get { return _InventoryItem.Uid; }
        }

        public int TempQuantityDelta
        {
            get { return _tempQuantityDelta; }
            set { _tempQuantityDelta = value; }
        }

        public Int64 Quantity
        {
            get
            {
                switch (Quality)
                {
                    case InventoryItem.QUALITY0:
                    // The getter adds the pending temporary delta, but the setter below writes the
                    // raw count without it.
                    default: return _InventoryItem.Q + _tempQuantityDelta;
                    case InventoryItem.QUALITY1: return _InventoryItem.Q1 + _tempQuantityDelta;
                    case InventoryItem.QUALITY2: return _InventoryItem.Q2 + _tempQuantityDelta;
                    case InventoryItem.QUALITY3: return _InventoryItem.Q3 + _tempQuantityDelta;
                    case InventoryItem.QUALITY4: return _InventoryItem.Q4 + _tempQuantityDelta;
                    case InventoryItem.QUALITY5: return _InventoryItem.Q5 + _tempQuantityDelta;
                }
            }
            set
            {
                switch (Quality)
                {
                    case InventoryItem.QUALITY0:
                    default: _InventoryItem.Q.value = value; break;
                    case InventoryItem.QUALITY1: _InventoryItem.Q1.value = value; break;
                    case InventoryItem.QUALITY2: _InventoryItem.Q2.value = value; break;
                    case InventoryItem.QUALITY3: _InventoryItem.Q3.value = value; break;
                    case InventoryItem.QUALITY4: _InventoryItem.Q4.value = value; break;
                    case InventoryItem.QUALITY5: _InventoryItem.Q5.value = value; break;
                }
            }
        }

        /// <summary>
        /// Gets the sell price taking into account the quality modifiers.
        /// </summary>
        public long Price
        {
            get
            {
                //affect the price according to quality (2.02.2015 Per GDD V16.8 2/3/2016 )
                if (Quality > 0)
                {
                    // This starts from the item's own Price field, which can differ from the item
                    // data's base price that DefaultPrice uses.
                    double price = (long)InventoryItem.Price;
                    switch (Quality)
                    {
                        case InventoryItem.QUALITY1:
                            price *= Game.instance.data.Constants.quality1Multiplier;
                            break;
                        case InventoryItem.QUALITY2:
                            price *= Game.instance.data.Constants.quality2Multiplier;
                            break;
                        case InventoryItem.QUALITY3:
                            price *= Game.instance.data.Constants.quality3Multiplier;
                            break;
                        case InventoryItem.QUALITY4:
                            price *= Game.instance.data.Constants.quality4Multiplier;
                            break;
                        case InventoryItem.QUALITY5:
                            price *= Game.instance.data.Constants.quality5Multiplier;
                            break;
                    }
                    // The price is floored like the other sell prices. Quality 0 skips the
                    // multiplier completely.
                    return (long)Math.Floor(price);
                }
                return (long)InventoryItem.Price;
            }
        }

        /// <summary>
        /// Gets the default sell price taking into account the quality modifiers.
        /// </summary>
        public long DefaultPrice
        {
            get
            {
                //affect the price according to quality (2.02.2015 Per GDD V16.8)
                if (Quality > 0)
                {
                    double price = InventoryItem.itemData.price;
                    switch (Quality)
                    {
                        case InventoryItem.QUALITY1:
                            price *= Game.instance.data.Constants.quality1Multiplier;
                            break;
                        case InventoryItem.QUALITY2:
                            price *= Game.instance.data.Constants.quality2Multiplier;
                            break;
                        case InventoryItem.QUALITY3:
                            price *= Game.instance.data.Constants.quality3Multiplier;
                            break;
                        case InventoryItem.QUALITY4:
                            price *= Game.instance.data.Constants.quality4Multiplier;
                            break;
                        case InventoryItem.QUALITY5:
                            price *= Game.instance.data.Constants.quality5Multiplier;
                            break;
                    }
                    return (long)Math.Floor(price);
                }
                return InventoryItem.itemData.price;
            }
        }
        
        /// <summary>
        /// Gets the power for this inventory item.
        /// </summary>
        public long Power
        {
            get
            {
                if (Quality > 0)
                {
                    double power = InventoryItem.itemData.power;
                    switch (Quality)
                    {
                        case InventoryItem.QUALITY1:
                            power *= Game.instance.data.Constants.quality1EquipMultiplier;
                            break;
                        case InventoryItem.QUALITY2:
                            power *= Game.instance.data.Constants.quality2EquipMultiplier;
                            break;
                        case InventoryItem.QUALITY3:
                            power *= Game.instance.data.Constants.quality3EquipMultiplier;
                            break;
                        case InventoryItem.QUALITY4:
                            power *= Game.instance.data.Constants.quality4EquipMultiplier;
                            break;
                        case InventoryItem.QUALITY5:
                            power *= Game.instance.data.Constants.quality5EquipMultiplier;
                            break;
                    }
                    // Power is rounded to the nearest value, while prices are floored. Power also
                    // uses the equip multipliers, not the price multipliers.
                    return (long)Math.Round(power);
                }
                return InventoryItem.itemData.power;
            }
        }

        /// <summary>
        /// Checks if this quality is disabled.
        /// </summary>
        public bool IsQualityDisabled
        {
            get
            {
                return InventoryItem.IsQualityDisabled(Quality);
            }
        }

        /// <summary>
        /// Toggles the quality setting.
        /// </summary>
        /// <returns>The new value of the quality setting.</returns>
        public bool ToggleQuality()
        {
            return InventoryItem.ToggleQuality(Quality);
        }

        /// <summary>
        /// Calculates the cost of repairing this item to pristine condition with premium currency.
        /// </summary>
        public long RepairGemCost
        {
            get
            {
                return InventoryItem.CalculateRepairCost(this);
            }
        }

        /// <summary>
        /// Gold to repair this item: brokenItemBasePercentage of its price at this quality,
        /// rounded up.
        /// </summary>
        public long RepairGoldCost
        {
            get
            {
                long price = InventoryItem.FindItemPriceByQuality(InventoryItem.itemData, Quality);
                return (long)Math.Ceiling(price * Game.instance.data.Constants.brokenItemBasePercentage);
            }
        }
        #endregion
    }
}
