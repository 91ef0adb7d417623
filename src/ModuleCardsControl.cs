/*
 * Fills a list view with shop cards for the filter chosen in the sibling filters panel, and passes
 * the picked card on through onModuleCardSelected. RefreshItems clears the list, then builds one
 * of two kinds of list: catalogue entries (ModuleData) narrowed by category, or, for the limbo
 * filter, the user's own Module instances marked inLimbo. It then sorts them with the comparers
 * below and adds them in order. The sort key chosen by RefreshItems is kept in _filterType, which
 * FilterBySoldOut reads on every comparison, so it must be set before sorting. currentFilter reads
 * through moduleControl, which must be assigned before RefreshItems first runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Reflection;

namespace Bellanor
{
    public class ModuleCardsControl : Control
    {
        public ListView listView;
        /// <summary>
        /// Raised with the selected list item, which may be a ShopLevelData, a ModuleData or a
        /// Module depending on the filter.
        /// </summary>
        public Action<object> onModuleCardSelected;

        /// <summary>
        /// Secondary sort key used by FilterBySoldOut after sold-out ordering; RefreshItems
        /// rewrites it before each sort.
        /// </summary>
        private FilterType _filterType = FilterType.levelRequirement;

        public ModuleControl moduleControl { get; set; }

        /// <summary>
        /// Throws a NullReferenceException if moduleControl or its moduleFilters is not yet
        /// assigned; ModuleControl sets both in its Start.
        /// </summary>
        private string currentFilter { get { return moduleControl.moduleFilters.currentFilter;} }

        protected override void Start()
        {
            base.Start();

            RefreshItems();

            // Subscribed here and removed in OnDestroy, so a destroyed control is not called back
            // by the list.
            listView.onObjectSelected += OnSelectedObjectChange;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            listView.onObjectSelected -= OnSelectedObjectChange;
        }

        /// <summary>
        /// Rebuilds the whole list for currentFilter; it runs at Start and again through
        /// ModuleControl whenever the filter selection changes.
        /// </summary>
        public void RefreshItems()
        {
            // Clearing first keeps repeated refreshes from stacking duplicate cards.
            listView.DeleteAll();

            var user = Game.instance.user;
            // Scrolling is only ever disabled here; nothing in this method turns it back on during
            // a later refresh.
            var scrollable = user.CanScrollModules();
            if (scrollable == false)
            {
                listView.DisableScroll();
            }

            if (currentFilter != ModuleFiltersControl.T_LIMBO)
            {
                var moduleList = new List<ModuleData>();

                // A forced purchase replaces the whole catalogue: only level 1 of that module is
                // listed, no category filter applies and the shop upgrade card is skipped below.
                if (Game.instance.user.ForcedModuleToBuy != null)
                {
                    var module = Game.instance.data.FindModule(Game.instance.user.ForcedModuleToBuy, 1);
                    moduleList.Add(module);
                }
                else
                {
                    // Each family contributes only the first entry of its list, so one card per
                    // family is shown.
                    foreach (var moduleFamily in Game.instance.data.Modules)
                    {
                        moduleList.Add(moduleFamily.Value[0]);
                    }

                    // The decoration filters allow one level ahead: a user at level 4 sees modules
                    // with levelRequirement up to 5, since 4 + 1 >= 5. Every category also drops
                    // entries whose maximum is 0, and a filter matching no case leaves the full
                    // family list.
                    var userLevel = Game.instance.user.Level;
                    switch (currentFilter)
                    {
                        case ModuleFiltersControl.T_RESOURCES:
                            moduleList = moduleList.Where(x => {
                                return Game.instance.data.FindModuleSpeciality(x).speciality == ModuleSpecialityData.Speciality.Resource && x.maximum > 0;
                            }).ToList();
                            break;
                        case ModuleFiltersControl.T_FLOOR:
                            moduleList = moduleList.Where(x => {
                                return x.type == ModuleFiltersControl.T_FLOOR && userLevel + 1 >= x.levelRequirement && Game.instance.data.FindModuleSpeciality(x).speciality == ModuleSpecialityData.Speciality.Appeal && x.maximum > 0;
                            }).ToList();
                            break;
                        case ModuleFiltersControl.T_OBJECT:
                            moduleList = moduleList.Where(x => {
                                return x.type == ModuleFiltersControl.T_OBJECT && userLevel + 1 >= x.levelRequirement && Game.instance.data.FindModuleSpeciality(x).speciality == ModuleSpecialityData.Speciality.Appeal && x.maximum > 0;
                            }).ToList();
                            break;
                        case ModuleFiltersControl.T_WALL:
                            moduleList = moduleList.Where(x => {
                                return x.type == ModuleFiltersControl.T_WALL && userLevel + 1 >= x.levelRequirement && Game.instance.data.FindModuleSpeciality(x).speciality == ModuleSpecialityData.Speciality.Appeal && x.maximum > 0;
                            }).ToList();
                            break;
                        case ModuleFiltersControl.T_EXTERIOR:
                            moduleList = moduleList.Where(x => {
                                return x.type == ModuleFiltersControl.T_EXTERIOR && userLevel + 1 >= x.levelRequirement && Game.instance.data.FindModuleSpeciality(x).speciality == ModuleSpecialityData.Speciality.Appeal && x.maximum > 0;
                            }).ToList();
                            break;
                        // Racks also need the user to hold a recipe for the item type named by the
                        // speciality's uid.
                        case ModuleFiltersControl.T_RACKS:
                            moduleList = moduleList.Where(x => {
                                return Game.instance.data.FindModuleSpeciality(x).speciality == ModuleSpecialityData.Speciality.EnergyBonus
                                    && x.maximum > 0
                                    && user.HasRecipeForItemType(Game.instance.data.FindModuleSpeciality(x).specialityUid);
                            }).ToList();
                            break;
                        case ModuleFiltersControl.T_STORAGE:
                            moduleList = moduleList.Where(x => {
                                return Game.instance.data.FindModuleSpeciality(x).speciality == ModuleSpecialityData.Speciality.Storage && x.maximum > 0;
                            }).ToList();
                            break;
                        // Workstations take both Fusion and Discipline specialities into one list,
                        // which FilterByDiscipline then orders.
                        case ModuleFiltersControl.T_WORKSTATIONS:
                            moduleList = moduleList.Where(x => {
                                return (Game.instance.data.FindModuleSpeciality(x).speciality == ModuleSpecialityData.Speciality.Fusion
                                    || Game.instance.data.FindModuleSpeciality(x).speciality == ModuleSpecialityData.Speciality.Discipline)
                                    && x.maximum > 0;
                            }).ToList();
                            break;
                    }
                }

                var moduleArray = moduleList.ToArray();

                // Workstations sort by discipline, resources by resourceIndex, and every other
                // category by levelRequirement and then level.
                if (currentFilter == ModuleFiltersControl.T_WORKSTATIONS)
                {
                    _filterType = FilterType.discipline;
                }
                else if (currentFilter == ModuleFiltersControl.T_RESOURCES)
                {
                    _filterType = FilterType.resource;
                }
                else
                {
                    _filterType = FilterType.levelRequirement;
                }
                // Sold-out families go last; within each group the comparer chosen by _filterType
                // decides.
                moduleArray.Quicksort((a , b) => { return FilterBySoldOut(a , b); });

                ShopLevelData shopLevelData = null;
                // The upgrade card needs a next shop level to exist. At shop level 2 with four
                // levels defined, 2 + 1 < 4, so level 3 data is fetched; at shop level 3 it is
                // not.
                if ((Game.instance.user.ShopLevel.value + 1) < Game.instance.data.shopLevels.Count && Game.instance.user.CanUpgradeShop() && Game.instance.user.ForcedModuleToBuy == null)
                {
                    shopLevelData = Game.instance.data.GetShopLevelData(Game.instance.user.ShopLevel.value + 1);
                }
                // Added before the modules so it appears as the first card.
                if (shopLevelData != null && Game.instance.user.CanUpgradeShopLevel())
                {
                    listView.AddItem(shopLevelData);
                }

                foreach (var module in moduleArray)
                {
                    listView.AddItem(module);
                }
            }
            else
            {
                // Limbo lists the user's owned Module instances rather than catalogue data, with
                // no category filter and no upgrade card.
                var modules = Game.instance.user.Modules.Where(x => x.inLimbo == true).ToArray();
                modules.Quicksort((a, b) => { return FilterByLimbo(a, b); });

                foreach (var module in modules)
                {
                    listView.AddItem(module);
                }

            }
        }

        /// <summary>
        /// Orders limbo modules by speciality enum order, and two Resource modules fall back to
        /// resourceIndex. The casts assume both items are Module.
        /// </summary>
        private int FilterByLimbo(object a, object b)
        {
            var modA = a as Module;
            var modB = b as Module;

            if (modA.speciality.speciality == ModuleSpecialityData.Speciality.Resource && modB.speciality.speciality == ModuleSpecialityData.Speciality.Resource)
            {
                return FilterByResource(a, b);
            }

            return modA.speciality.speciality.CompareTo(modB.speciality.speciality);
        }

        /// <summary>
        /// Modules with fusionMax above zero sort after those without. Next, modules whose
        /// discipline has an unlocked worker come first, and remaining ties go by disciplineIndex.
        /// For example, an unlocked discipline module with index 5 precedes a locked one with index
        /// 1.
        /// </summary>
        private int FilterByDiscipline(object a, object b)
        {
            var modA = a as ModuleData;
            var modB = b as ModuleData;

            if (modA.fusionMax > 0 && modB.fusionMax == 0)
            {
                return 1;
            }
            if (modA.fusionMax == 0 && modB.fusionMax > 0)
            {
                return -1;
            }

            bool unlockedA = Game.instance.user.HasUnlockedWorkerWithSpeciality(modA.DisciplineUid);
            bool unlockedB = Game.instance.user.HasUnlockedWorkerWithSpeciality(modB.DisciplineUid);

            if (unlockedA == true && unlockedB == false)
            {
                return -1;
            }
            if (unlockedA == false && unlockedB == true)
            {
                return 1;
            }

            return modA.disciplineIndex.CompareTo(modB.disciplineIndex);
        }

        /// <summary>
        /// Sorts by ascending levelRequirement and breaks ties by level: two entries that both
        /// require 3, with levels 2 and 1, put the level 1 entry first.
        /// </summary>
        private int FilterByLevelRequirement(object a, object b)
        {
            var modA = a as ModuleData;
            var modB = b as ModuleData;

            if (modA.levelRequirement > modB.levelRequirement)
            {
                return 1;
            }
            if (modA.levelRequirement < modB.levelRequirement)
            {
                return -1;
            }

            return FilterByLevel(a, b);
        }

        private int FilterByLevel(object a, object b)
        {
            var modA = a as ModuleData;
            var modB = b as ModuleData;

            return modA.level.CompareTo(modB.level);
        }

        /// <summary>
        /// Compares resourceIndex, reading it through Data when both items are owned Module
        /// instances and directly when they are ModuleData.
        /// </summary>
        private int FilterByResource(object a, object b)
        {
            if (a is Module && b is Module)
            {
                var modA = a as Module;
                var modB = b as Module;
                return modA.Data.resourceIndex.CompareTo(modB.Data.resourceIndex);
            }

            var firstData = a as ModuleData;
            var secondData = b as ModuleData;
            return firstData.resourceIndex.CompareTo(secondData.resourceIndex);
        }

        /// <summary>
        /// A family counts as sold out when the user owns exactly its maximum. For example, family
        /// A with maximum 2 and two owned, against family B with maximum 3 and one owned, returns 1
        /// and places A after B. Only when both or neither are sold out does the _filterType
        /// comparer decide.
        /// </summary>
        private int FilterBySoldOut(object a, object b)
        {
            // This branch mirrors the ModuleData branch below, but reads family and maximum
            // through Data.
            if (a is Module && b is Module)
            {
                var mo1 = a as Module;
                var mo2 = b as Module;

                if (Game.instance.user.Modules.Count(x => x.Family == mo1.Data.family) == mo1.Data.maximum && Game.instance.user.Modules.Count(x => x.Family == mo2.Data.family) != mo2.Data.maximum)
                {
                    return 1;
                }
                if (Game.instance.user.Modules.Count(x => x.Family == mo1.Data.family) != mo1.Data.maximum && Game.instance.user.Modules.Count(x => x.Family == mo2.Data.family) == mo2.Data.maximum)
                {
                    return -1;
                }

                if (_filterType == FilterType.resource)
                {
                    return FilterByResource(a, b);
                }
                else if (_filterType == FilterType.level)
                {
                    return FilterByLevel(a, b);
                }
                else if (_filterType == FilterType.discipline)
                {
                    return FilterByDiscipline(a, b);
                }
                else if (_filterType == FilterType.levelRequirement)
                {
                    return FilterByLevelRequirement(a, b);
                }

                return 0;
            }

            var m1 = a as ModuleData;
            var m2 = b as ModuleData;

            if (Game.instance.user.Modules.Count(x => x.Family == m1.family) == m1.maximum && Game.instance.user.Modules.Count(x => x.Family == m2.family) != m2.maximum)
            {
                return 1;
            }
            if (Game.instance.user.Modules.Count(x => x.Family == m1.family) != m1.maximum && Game.instance.user.Modules.Count(x => x.Family == m2.family) == m2.maximum)
            {
                return -1;
            }

            if (_filterType == FilterType.resource)
            {
                return FilterByResource(a, b);
            }
            else if (_filterType == FilterType.level)
            {
                return FilterByLevel(a, b);
            }
            else if (_filterType == FilterType.discipline)
            {
                return FilterByDiscipline(a, b);
            }
            else if (_filterType == FilterType.levelRequirement)
            {
                return FilterByLevelRequirement(a, b);
            }

            return 0;
        }

        private void OnSelectedObjectChange()
        {
            // Forwards whatever the list reports as selected, so listeners must handle every item
            // type that RefreshItems adds.
            if (onModuleCardSelected != null)
            {
                onModuleCardSelected.Fire(listView.SelectedObject);
            }
        }

        /// <summary>
        /// Chooses the tie-breaker that FilterBySoldOut uses.
        /// </summary>
        private enum FilterType
        {
            resource,
            levelRequirement,
            discipline,
            level
        }
    }
}
