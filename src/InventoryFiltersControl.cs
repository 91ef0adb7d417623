/*
 * Manages the inventory filter toggle row. It sets the icons of the two fixed buttons by mode,
 * enables each type toggle from a restriction list or from what the inventory holds, and selects a
 * starting filter. Start subscribes to the toggle group's changes and then runs RefreshFilters.
 * OnSelectedFilterChange saves the chosen filter under a per-user, per-mode cookie key for Craft
 * and None modes, and RefreshFilters reads that key back. The class also lazily builds static
 * filter rows that trade filter lists share.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Linq;

namespace Bellanor
{
    public class InventoryFiltersControl : Control
    {
        public ButtonToggleController allOrRecentBtn;
        public ButtonToggleController favOrChestBtn;
        public ButtonsToggleController toggleGroup;
        public string restriction;

        public InventoryControl.Mode mode
        { 
            get;
            set;
        }

        public Visitor visitor
        {
            get;
            set;
        }

        /// <summary>
        /// The filter key is the selected toggle's userData, such as "all", "fav" or an item type
        /// key. It is also the value stored in the cookie.
        /// </summary>
        public string currentFilter
        {
            get
            {
                return toggleGroup.selected.userData;
            }
        }

        public System.Action RefreshCallback;

        // Rows of the trade filter lists (TradeItemsFiltersControl), shared so a choice stays
        // between screens. Row 0 is "show all" and starts selected; level row n covers item levels
        // n*10-9..n*10 up to the highest item level of the static data (built on first read, once
        // the data is loaded); quality row n is quality n-1, one per quality style.
        static TradeFilterData[] _levelFilterDatas;
        static TradeFilterData[] _qualityFilterDatas;

        /// <summary>
        /// The row count rounds the highest level up to whole tens. A max level of 35 gives
        /// (35+9)/10 = 4 level rows plus row 0, so 5 entries. An empty item list gives Math.Max(1,
        /// 0) = 1, so 2 entries.
        /// </summary>
        public static TradeFilterData[] levelFilterDatas
        {
            get
            {
                if (_levelFilterDatas == null)
                {
                    var items = Game.instance.data.itemList;
                    int maxLevel = (items != null && items.Count > 0) ? items.Max(x => x.level) : 0;
                    _levelFilterDatas = BuildFilterDatas(TradeItemsFilterControl.FilterType.Level, Math.Max(1, (maxLevel + 9) / 10));
                }
                return _levelFilterDatas;
            }
        }

        public static TradeFilterData[] qualityFilterDatas
        {
            get
            {
                if (_qualityFilterDatas == null)
                {
                    _qualityFilterDatas = BuildFilterDatas(TradeItemsFilterControl.FilterType.Quality, StylesUtils.MATERIAL_NOTIF_ITEM_QUALITIES.Count);
                }
                return _qualityFilterDatas;
            }
        }

        /// <summary>
        /// Builds rows+1 entries because index 0 is the extra "show all" row. Entry i gets index i,
        /// and only entry 0 gets true as its third argument.
        /// </summary>
        static TradeFilterData[] BuildFilterDatas(TradeItemsFilterControl.FilterType filterType, int rows)
        {
            var datas = new TradeFilterData[rows + 1];
            for (int i = 0; i <= rows; i++)
            {
                datas[i] = new TradeFilterData(filterType, i, i == 0);
            }
            return datas;
        }

        protected override void Start()
        { 
            base.Start();

            // The handler is attached before the first refresh, so later selections save and fire
            // RefreshCallback.
            toggleGroup.OnChange += OnSelectedFilterChange;
            RefreshFilters();
        }

        protected override void OnDestroy()
        { 
            base.OnDestroy();

            // Detaching keeps the toggle group from calling into a destroyed control.
            toggleGroup.OnChange -= OnSelectedFilterChange;
        }
            
        void OnSelectedFilterChange()
        { 
            // Only Craft and None modes remember the choice. RefreshFilters sends every other mode
            // back to allOrRecentBtn.
            if (mode == InventoryControl.Mode.Craft || mode == InventoryControl.Mode.None)
            {
                // The key joins the user id, a fixed tag and the mode name, for example
                // "42:InventoryFilter:Craft". Flush is called right after setting the value.
                Game.instance.gameCookie.SetString(Game.instance.user.Id + ":InventoryFilter:" + mode.ToString(), currentFilter);
                Game.instance.gameCookie.Flush();
            }

            Utils.Fire(RefreshCallback);
        }

        public void RefreshFilters()
        { 
            // The same two buttons change meaning by mode. The first shows "recent" or "all", and
            // the second shows "fav" or the chest icon. Quest mode hides the second button with
            // the "invisible" sprite.
            if (mode == InventoryControl.Mode.Craft)
            {
                allOrRecentBtn.GetComponent<InventoryFilterControl>().filterImage.sprite = Game.instance.assets.GetTexture("itemtype_recent");
                favOrChestBtn.GetComponent<InventoryFilterControl>().filterImage.sprite = Game.instance.assets.GetTexture("itemtype_fav");
            }
            else if (mode == InventoryControl.Mode.Quest)
            {
                allOrRecentBtn.GetComponent<InventoryFilterControl>().filterImage.sprite = Game.instance.assets.GetTexture("itemtype_all");
                favOrChestBtn.GetComponent<InventoryFilterControl>().filterImage.sprite = Game.instance.assets.GetTexture("invisible");
            }
            else if (mode == InventoryControl.Mode.Trade)
            {
                allOrRecentBtn.GetComponent<InventoryFilterControl>().filterImage.sprite = Game.instance.assets.GetTexture("itemtype_recent");
                favOrChestBtn.GetComponent<InventoryFilterControl>().filterImage.sprite = Game.instance.assets.GetTexture("itemtype_ch");
            }
            else if (mode == InventoryControl.Mode.Fusion)
            {
                allOrRecentBtn.GetComponent<InventoryFilterControl>().filterImage.sprite = Game.instance.assets.GetTexture("itemtype_all");
                favOrChestBtn.GetComponent<InventoryFilterControl>().filterImage.sprite = Game.instance.assets.GetTexture("itemtype_fav");
            }
            else
            {
                allOrRecentBtn.GetComponent<InventoryFilterControl>().filterImage.sprite = Game.instance.assets.GetTexture("itemtype_all");
                favOrChestBtn.GetComponent<InventoryFilterControl>().filterImage.sprite = Game.instance.assets.GetTexture("itemtype_ch");
            }

            var currentDisciplines = Game.instance.user.CurrentDisciplines;

            foreach (var toggle in toggleGroup.toggles)
            {
                var btg = toggle;

                // The "all" and "fav" toggles skip the type checks and are always enabled, except
                // "fav" in Quest mode.
                if (btg.userData == "all" || btg.userData == "fav")
                { 
                    btg.isEnabled = true;

                    if (mode == InventoryControl.Mode.Quest && btg.userData == "fav")
                    {
                        btg.isEnabled = false;
                    }
                }
                else
                {
                    string[] typeRestricts = null;

                    // A non-empty restriction is a comma-separated list of type keys. It overrides
                    // every mode rule. For example, "a,b" enables only the toggles whose userData
                    // is "a" or "b".
                    if (!string.IsNullOrEmpty(restriction))
                    { 
                        typeRestricts = restriction.Split(',');
                    }

                    if (typeRestricts == null)
                    {
                        if (mode == InventoryControl.Mode.Craft)
                        {
                            var craftVisionDisabled = Game.instance.settingsManager.craftVisionDisabled;

                            // In Craft mode, a type is enabled when some inventory item has that
                            // type. When craft vision is disabled, that item must also be
                            // craftable (items of type "si" are exempt) and must match the user's
                            // current disciplines.
                            btg.isEnabled = Game.instance.user.Inventory.Count(x =>
                                    x.itemData.type == btg.userData &&
                                                    ((craftVisionDisabled ? x.CanCraft : true) || x.itemData.type == "si")
                                                    && (craftVisionDisabled ? x.HaveDisciplines(currentDisciplines, false) : true)
                                                ) > 0;
                        }
                        else if (mode == InventoryControl.Mode.Visitor)
                        {
                            // Visitor mode needs both conditions: the visitor's customer accepts
                            // the type, and the proxy inventory holds at least one item of that
                            // type with positive quantity.
                            btg.isEnabled = visitor.Customer.CanUseItemType(btg.userData) &&
                                Game.instance.user.InventoryProxy.Count(x => x.Quantity > 0 && x.ItemData.type == btg.userData) > 0;
                        }
                        else
                        {
                            btg.isEnabled = true;
                        }
                    }
                    else
                    {
                        btg.isEnabled = typeRestricts.SingleOrDefault(x => x == btg.userData) != null;
                    }
                }
            }

            // Only craftable favorites count here. In Craft and Fusion modes the second button is
            // the "fav" filter, and this check runs after the loop so it overrides whatever the
            // loop set for that button.
            var hasFavItem = Game.instance.user.Inventory.FirstOrDefault(x =>  x.CanCraft && x.IsFavorite) != null;

            if (!hasFavItem)
            {
                if (mode == InventoryControl.Mode.Craft || mode == InventoryControl.Mode.Fusion)
                {
                    favOrChestBtn.isEnabled = false;
                }
            }

            if (mode == InventoryControl.Mode.Craft || mode == InventoryControl.Mode.None)
            {
                var cookieFilter = Game.instance.gameCookie.GetString(Game.instance.user.Id + ":InventoryFilter:" + mode.ToString(), string.Empty);

                if (!string.IsNullOrEmpty(cookieFilter))
                {
                    // A saved "fav" is restored only while a craftable favorite exists. A saved
                    // key that matches no toggle falls back to allOrRecentBtn.
                    if (cookieFilter != "fav" || (cookieFilter == "fav" && hasFavItem))
                    {
                        var btg = toggleGroup.toggles.SingleOrDefault(x => x.userData == cookieFilter);

                        if (btg != null)
                        {
                            toggleGroup.OnToggle(btg);
                        }
                        else
                        {
                            toggleGroup.OnToggle(allOrRecentBtn);
                        }
                    }
                    else
                    {
                        toggleGroup.OnToggle(allOrRecentBtn);
                    }
                }
                else
                {
                    // With no saved filter, the first button is selected.
                    toggleGroup.OnToggle(allOrRecentBtn);
                }
            }
            else
            {
                // Quest, Trade, Fusion and Visitor modes always start on the first button.
                toggleGroup.OnToggle(allOrRecentBtn);
            }
        }
    }
}
