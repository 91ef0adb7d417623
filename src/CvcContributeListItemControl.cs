/*
 * Shows one entry of a contribution list: a small item icon and the points the item earns, written
 * as "+N". The control's data is a ContributeItem. On every data change its OnIntialised callback
 * receives this control. OnUpdateUI creates a single ItemControl under itemContent on first use,
 * fills it from the item's uid and quality, then computes the points. CalculateDP picks a base and
 * a modifier by uid prefix: uids starting "chest" or "bag" use a base of 1 and a per-name
 * constant, while other items use a level-based base and a quality constant. Bonus entries scale
 * that result by bonusFactor, round it, and switch the text to bonusFont.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
    public class CvcContributeListItemControl : SelectableObjectControl
    {
        /// <summary>
        /// Its font material is swapped between normalFont and bonusFont on every refresh, so one
        /// entry's bonus look never carries over to the next data it shows.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI dpObtained; // Reference to UI
        [SerializeField]
        private ItemControl itemPrefab;
        [SerializeField]
        private RectTransform itemContent;
        
        [SerializeField]
        private Material normalFont;
        [SerializeField]
        private Material bonusFont;

        /// <summary>
        /// Created on the first OnUpdateUI that has data, then reused for every later data change,
        /// so the icon is never cloned twice.
        /// </summary>
        private ItemControl cvcContributionItemControl;
        
        /// <summary>
        /// Payload expected in data; the item property casts it with as, so any other type of data
        /// reads as null.
        /// </summary>
        public class ContributeItem
        {
            public InventoryItemProxy iip;
            /// <summary>
            /// Called with this control on every data change, which lets the owner reach the
            /// control, for example its ItemImageSprite.
            /// </summary>
            public Action<CvcContributeListItemControl> OnIntialised = null;
            public bool isBonus = false;
            /// <summary>
            /// Used only when isBonus is true, as a multiplier on CalculateDP's result before
            /// rounding.
            /// </summary>
            public float bonusFactor = 0;
        }
        
        private ContributeItem item 
        { 
            get { return data as ContributeItem; }
        }
        
        /// <summary>
        /// Reads through cvcContributionItemControl, so it throws until OnUpdateUI has run once
        /// with data and created that control.
        /// </summary>
        public SpriteLoader ItemImageSprite { get { return cvcContributionItemControl.itemImage; } }

        /// <summary>
        /// Both arguments are ignored. The new data must be a ContributeItem, because a null item
        /// makes the callback check throw.
        /// </summary>
        protected override void OnDataChanged (object oldValue, object newValue)
        {
            if (item.OnIntialised != null) item.OnIntialised(this);
        }
        
        protected override void Shutdown ()
        {
            base.Shutdown();
        }

        protected override void OnUpdateUI ()
        {
            if (data != null)
            {
                if (cvcContributionItemControl == null) 
                {
                    // Runs only while no icon control exists. Later refreshes skip it and only
                    // rebind data and quality.
                    cvcContributionItemControl = Clone(itemPrefab, true);
                    cvcContributionItemControl.SetParent(itemContent);
                    cvcContributionItemControl.hasEffects = true;
                    cvcContributionItemControl.size = ItemControl.Size.Small;
                }
                
                cvcContributionItemControl.isBlueprint = false;
                // The item definition is looked up fresh by uid on every refresh. Quality comes
                // from the proxy, not from the looked-up item data.
                ItemData itemData = Game.instance.data.FindItem(item.iip.Uid);
                cvcContributionItemControl.data = itemData;
                cvcContributionItemControl.quality = item.iip.Quality;
                

                dpObtained.fontMaterial = item.isBonus ? bonusFont : normalFont;
                // Bonus points are rounded with Mathf.Round, which sends halves to the even
                // integer. For example, a base result of 7 with factor 1.5 gives 10.5 and displays
                // +10. Non-bonus entries show CalculateDP unchanged.
                int dpEarned = item.isBonus ? Convert.ToInt32(Mathf.Round(item.bonusFactor * CalculateDP(item.iip))) : CalculateDP(item.iip);
                dpObtained.text = $"+{dpEarned}"; 
            }
        }

        /// <summary>
        /// Returns the product of base and modifier, raised to at least 1 and rounded up. For
        /// example, a level base of 5 with modifier 0.3 gives 1.5 and returns 2. A modifier of 0
        /// makes the product 0, and Max lifts it to 1, so every entry earns at least one point.
        /// </summary>
        private int CalculateDP(InventoryItemProxy Item)
        {
            int dp = 0;
            ItemData ItemData = Item.ItemData;
            float cvcContributePointsBase = 0;
            float cvcContributePointsModifier = 0;
            
            // The chest test runs before the bag test. Any uid matching neither prefix is scored
            // by its item level and quality instead of by name.
            if (item.iip.Uid.StartsWith("chest"))
            {
                cvcContributePointsBase = 1; //chest bases are all the same
                cvcContributePointsModifier = GetChestQualityModifier(Item.Uid);
            }
            else if (item.iip.Uid.StartsWith("bag"))
            {
                cvcContributePointsBase = 1;
                cvcContributePointsModifier = GetBagQualityModifier(Item.Uid);
            }
            else
            {
                int itemLevel = item.iip.ItemData.level;
                cvcContributePointsBase = Game.instance.data.GetCvcContributeItemDpPoints(itemLevel);
                cvcContributePointsModifier = GetItemQualityModifier(Item.Quality);
            }
            
            // Max comes before the ceiling. For example, base 1 times a chest modifier of 2.4
            // gives 2.4, which rounds up to 3.
            dp = Mathf.CeilToInt(Mathf.Max(1f, cvcContributePointsBase*cvcContributePointsModifier));
            return dp;
        }

        /// <summary>
        /// Maps quality 0 to 16 onto the matching constant in cvcConstants. Any other quality,
        /// negative or above 16, falls through to 0, which CalculateDP then lifts to 1 point.
        /// </summary>
        float GetItemQualityModifier(long quality)
        {
            float cvcContributePointsModifier = 0;
            
            //get the contribute modifier for how many dps is earned based on item quality
            if (quality >= 0 && quality <= 16)
            {
                switch (quality)
                {
                    case 0:
                        cvcContributePointsModifier = Game.instance.data.cvcConstants.cvcContributePointsModifierQ0;
                        break;
                    case 1:
                        cvcContributePointsModifier = Game.instance.data.cvcConstants.cvcContributePointsModifierQ1;
                        break;
                    case 2:
                        cvcContributePointsModifier = Game.instance.data.cvcConstants.cvcContributePointsModifierQ2;
                        break;
                    case 3:
                        cvcContributePointsModifier = Game.instance.data.cvcConstants.cvcContributePointsModifierQ3;
                        break;
                    case 4:
                        cvcContributePointsModifier = Game.instance.data.cvcConstants.cvcContributePointsModifierQ4;
                        break;
                    case 5:
                        cvcContributePointsModifier = Game.instance.data.cvcConstants.cvcContributePointsModifierQ5;
                        break;
                    case 6:
                        cvcContributePointsModifier = Game.instance.data.cvcConstants.cvcContributePointsModifierQ6;
                        break;
                    case 7:
                        cvcContributePointsModifier = Game.instance.data.cvcConstants.cvcContributePointsModifierQ7;
                        break;
                    case 8:
                        cvcContributePointsModifier = Game.instance.data.cvcConstants.cvcContributePointsModifierQ8;
                        break;
                    case 9:
                        cvcContributePointsModifier = Game.instance.data.cvcConstants.cvcContributePointsModifierQ9;
                        break;
                    case 10:
                        cvcContributePointsModifier = Game.instance.data.cvcConstants.cvcContributePointsModifierQ10;
                        break;
                    case 11:
                        cvcContributePointsModifier = Game.instance.data.cvcConstants.cvcContributePointsModifierQ11;
                        break;
                    case 12:
                        cvcContributePointsModifier = Game.instance.data.cvcConstants.cvcContributePointsModifierQ12;
                        break;
                    case 13:
                        cvcContributePointsModifier = Game.instance.data.cvcConstants.cvcContributePointsModifierQ13;
                        break;
                    case 14:
                        cvcContributePointsModifier = Game.instance.data.cvcConstants.cvcContributePointsModifierQ14;
                        break;
                    case 15:
                        cvcContributePointsModifier = Game.instance.data.cvcConstants.cvcContributePointsModifierQ15;
                        break;
                    case 16:
                        cvcContributePointsModifier = Game.instance.data.cvcConstants.cvcContributePointsModifierQ16;
                        break;
                }
            }
            return cvcContributePointsModifier;
        }

        /// <summary>
        /// Matches the full uid exactly. An unlisted chest name returns 0, which leaves the entry
        /// at CalculateDP's floor of 1.
        /// </summary>
        float GetChestQualityModifier(string chestName)
        {
            switch (chestName)
            {
                case "chest_wood":
                    return Game.instance.data.cvcConstants.cvcContributePointsChestWood;
                case "chest_leather":
                    return Game.instance.data.cvcConstants.cvcContributePointsChestLeather;
                case "chest_iron":
                    return Game.instance.data.cvcConstants.cvcContributePointsChestIron;
                case "chest_gold":
                    return Game.instance.data.cvcConstants.cvcContributePointsChestGold;
                case "chest_magic":
                    return Game.instance.data.cvcConstants.cvcContributePointsChestMagic;
                case "chest_dwarvish":
                    return Game.instance.data.cvcConstants.cvcContributePointsChestDwarvish;
                case "chest_primal":
                    return Game.instance.data.cvcConstants.cvcContributePointsChestPrimal;
            }
            return 0;
        }

        /// <summary>
        /// Same exact-name lookup as for chests. An unlisted bag name returns 0, and CalculateDP
        /// raises that to 1.
        /// </summary>
        float GetBagQualityModifier(string bagName)
        {
            switch (bagName)
            {
                case "bag_treasure":
                    return Game.instance.data.cvcConstants.cvcContributePointsBagTreasure;
                case "bag_mysterious":
                    return Game.instance.data.cvcConstants.cvcContributePointsBagMysterious;
                case "bag_wondrous":
                    return Game.instance.data.cvcConstants.cvcContributePointsBagWondrous;
                case "bag_legendary":
                    return Game.instance.data.cvcConstants.cvcContributePointsBagLegendary;
            }
            return 0;
        }
    }
}
