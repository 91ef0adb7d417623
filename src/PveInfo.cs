using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Bellanor
{
    /// <summary>
    /// Derives tiers, caps and endless levels from the city's item count and the shared level
    /// table. Endless math needs at least two levels.
    /// </summary>
    public class PveInfo
    {
        public enum Difficulty
        {
            Easy,
            Normal,
            Hard,
            Invalid // set difficulty lazy
        }

        public Action onDifficultyChange;

        public const int START_TIER = 0; // first city PVE is tier 1 but index 0-based

        private AdventureData _advData;
        private PveData _pveData;
        private long _pveItems, _currentTier;
        private Difficulty _difficulty = Difficulty.Invalid;

        public PveInfo(PveData pveData)
        {
            _pveData = pveData;
        }

        public Difficulty difficulty
        {
            get
            {
                // fetch difficulty if we're in invalid state (i.e. called first time)
                if (_difficulty == Difficulty.Invalid)
                {
                    // The stored value is per user. Values outside 0..2 fall back to Easy, so the
                    // index lookups below stay in range.
                    var diff = Game.instance.gameCookie.GetInt("PveQuestDifficulty:" + Game.instance.user.Id, 0);
                    _difficulty = (diff >= 0 && diff <= 2) ? (Difficulty)diff : Difficulty.Easy;
                }

                return _difficulty;
            }

            set
            {
                if (_difficulty != value)
                {
                    _difficulty = value;
                    // Fires only on a real change.
                    Utils.Fire(onDifficultyChange);
                }
            }
        }

        /// <summary>
        /// LAST_TIER is the number of levels, which is a count, not the last index. Reaching it
        /// means every cap has been passed.
        /// </summary>
        public int LAST_TIER
        {
            get
            {
                return pveLevels.Count;
            }
        }

        public PveData pveData
        {
            get
            {
                return _pveData;
            }
        }
        
        public City city
        {
            get
            {
                return Game.instance.user.City;
            }
        }

        public List<PveLevelData> pveLevels
        {
            get
            {
                return Game.instance.data.pveLevels;
            }
        }

        public List<PveDifficultyData> pveDifficulties
        {
            get
            {
                return Game.instance.data.pveDifficulties;
            }
        }

        public AdventureData advData
        {
            get
            {
                // return our cached data if we have it
                if (_advData == null)
                {
                    _advData = Game.instance.data.FindAdventure(pveData.adventure);
                }

                return _advData;
            }
        }

        public long currentTier
        {
            get
            {
                // calculating the current tier is expensive
                // 1) check if it has already been calculated
                // 2) if it hasn't do it only once

                if (city.pveItem != _pveItems)
                {
                    _pveItems = city.pveItem;
                    _currentTier = START_TIER;

                    for (int i = 0; i < pveLevels.Count; i++)
                    {
                        if (_pveItems >= pveLevels[i].cap)
                        {
                            _currentTier++;
                        }
                    }
                }

                return _currentTier;
            }
        }

        public long endlessLevel
        {
            get
            {
                if (isLastTier)
                {
                    // The level starts at 1 at the last cap. With a last cap of 1000 and a step of
                    // 300, 1000..1299 items is level 1 and 1300 items is level 2.
                    var totalBeyondStart = (long)city.pveItem - pveLevels[pveLevels.Count - 1].cap;
                    return Convert.ToInt64(Math.Floor((double)totalBeyondStart / (double)itemsPerStar) + 1);
                }

                return 0; // hasn't started endless yet
            }
        }

        /**
         * endless tier stuff
         */

        public long currentEndlessItemCap
        {
            get
            {
                return pveLevels[pveLevels.Count - 1].cap + (itemsPerStar * endlessLevel);
            }
        }

        public long lastEndlessItemCap
        {
            get
            {
                return pveLevels[pveLevels.Count - 1].cap + (itemsPerStar * (endlessLevel - 1));
            }
        }

        public long itemsPerStar
        {
            get
            {
                // The endless step equals the gap between the last two caps, so the level table
                // needs two or more entries.
                var lastLevel = pveLevels[pveLevels.Count - 1];
                var secondLastLevel = pveLevels[pveLevels.Count - 2];
               
                return lastLevel.cap - secondLastLevel.cap;
            }
        }

        // current cap on items
        public long currentItemCap
        {
            get
            {
                return GetCurrentCap((long)city.pveItem);
            }
        }

        // previous cap on items
        public long lastItemCap
        {
            get
            {
                return GetLastCap((long)city.pveItem);
            }
        }

        public bool isCompleted
        {
            get
            {
                // Completed means either every tier was passed or the event ended early.
                return currentTier == LAST_TIER || city.pveEnded;
            }
        }

        public TimeSpan timeLeft
        {
            get
            {
                // The end time is Unix seconds compared in local time. The result goes negative
                // once the end has passed.
                return Utils.FromUnixTime((long)city.pveEnd).ToLocalTime() - System.DateTime.Now;
            }
        }

        public bool isLastTier
        {
            get
            {
                return currentTier == LAST_TIER;
            }
        }

        public bool isEnded
        {
            get
            {
                return city.pveEnded;
            }
        }

        public bool isCurrentTierLocked
        {
            get
            {
                return (IsTierUnlocked(currentTier) == false);
            }
        }

        public int requiredPower
        {
            get
            {
                return pveDifficulties[(int)(difficulty)].required;
            }
        }

        public int recommendedPower
        {
            get
            {
                return pveDifficulties[(int)(difficulty)].recommended;
            }
        }

        public int xp
        {
            get
            {
                return pveDifficulties[(int)(difficulty)].xp;
            }
        }

        /**
         * helper functions
         */

        public bool IsTierUnlocked(long tier)
        {
            // Tiers above the user's "pve_max" modifier are locked.
            return tier <= (long)Game.instance.user.Modifier.value["pve_max"];
        }

        /// <summary>
        /// Counts the caps that have been passed, from 0 up to Count.
        /// </summary>
        public long GetTier(long pveItems)
        {
            long index = 0;

            for (var i = 0; i < pveLevels.Count; i++)
            {
                if (pveItems >= pveLevels[i].cap)
                {
                    index++;
                }

                // This check is reached only while i stays below Count, so the endless branch
                // never runs and the count alone is returned.
                if (i == pveLevels.Count && pveItems >= pveLevels[i].cap)
                {
                    return index + GetEndlessLevel(pveItems);
                }
            }

            return index; // zero based not 1 based
        }

        public long GetEndlessLevel(long items)
        {
            // Gives 1 or more at or beyond the last cap. Below the last cap the result can be 0 or
            // negative.
            var totalBeyondStart = items - pveLevels[pveLevels.Count - 1].cap;
            var toReturn = Convert.ToInt64(Math.Floor((double)totalBeyondStart / (double)itemsPerStar) + 1);

            return toReturn;
        }

        /// <summary>
        /// When given the number of PVE items, work out the current tier cap#
        /// Current tier cap means, user is going to progress to this cap, and the bar for items will end at this point
        /// 
        /// Edge case is endless tiers, the cap will continually be extended
        /// </summary>
        /// <param name="pveItems">Number of PVE Items currently sent to city</param>
        /// <returns>Current cap on pve items for current tier</returns>
        public long GetCurrentCap(long pveItems)
        {
            // edge case, working out current cap when in endless mode
            // goes past last level, so calculate from here
            if (pveItems >= pveLevels[pveLevels.Count - 1].cap)
            {
                var level = GetEndlessLevel(pveItems);

                return pveLevels[pveLevels.Count - 1].cap + (itemsPerStar * level);
            }

            // start calculating from the end, so i loop backwards
            for (int i = pveLevels.Count - 1; i >= START_TIER; i--)
            {
                // if pveItems has passed the cap on this level...
                if (pveItems >= pveLevels[i].cap)
                {
                    // ...then the cap on the item is the next highest cap
                    if (i + 1 < pveLevels.Count) // stop overflow array
                    {
                        // Only reachable when i is below the last index, because the endless case
                        // already returned.
                        return pveLevels[i + 1].cap;
                    }
                    // we must be at the end, so well return last cap
                    else
                    {
                        return pveLevels[pveLevels.Count - 1].cap;
                    }
                }
            }

            // otherwise the item is not passed any cap, so cap is the first cap
            return pveLevels[START_TIER].cap;
        }
        
        /// <summary>
        /// When given the number of PVE items, work out the previous tier cap#
        /// Last tier cap means, user has already passed this cap, so use this for a min progress amount on PVE items
        /// 
        /// Edge case is endless tiers, the cap will continually be extended
        /// </summary>
        /// <param name="pveItems">Number of PVE Items currently sent to city</param>
        /// <returns>Previous cap on pve items for last tier</returns>
        public long GetLastCap(long pveItems)
        {
            // start calculating from the beginning, so i loop forwards
            for (int i = 0; i < pveLevels.Count; i++)
            {
                // if pveItems is lower than cap on this level...
                if (pveItems < pveLevels[i].cap)
                {
                    // ...then the previous cap is the previous cap
                    if (i > START_TIER) // don't go out of bounds
                    {
                        return pveLevels[i - 1].cap;
                    }
                    // we must be at the start
                    else
                    {
                        // Below the first cap, the previous cap is 0, because START_TIER is 0.
                        return START_TIER;
                    }
                }
            }

            // edge case, working out previous cap when in endless mode
            // pveItems have always passed last standard tier so cap will return here
            var level = GetEndlessLevel(pveItems);
            // Past every cap, this gives the start of the current endless level. With a last cap
            // of 1000, a step of 300 and 1450 items, it returns 1300.
            return pveLevels[pveLevels.Count - 1].cap + (itemsPerStar * (level - 1));
        }

        /// <summary>
        /// Returns whether pveItems exceed the cap for a given level
        /// </summary>
        /// <param name="index">Index of PVE level as per pveLevels array</param>
        /// <param name="pveItems">Number of pve items you wish to compare</param>
        /// <returns>Whether pveItems exceed the cap for level index</returns>
        public Boolean IsItemPastCap(int index, long pveItems)
        {
            return pveItems >= pveLevels[index].cap;
        }

        /// <summary>
        /// Returns whether CITY's pveItems exceed the cap for a given level
        /// </summary>
        /// <param name="index">Index of PVE level as per pveLevels array</param>
        /// <returns>Whether CITY's pveItems exceed the cap for level index</returns>
        public Boolean IsItemPastCap(int index)
        {
            return IsItemPastCap(index, city.pveItem);
        }

        /// <summary>
        /// Gets the level's cap, given its index
        /// </summary>
        /// <param name="index">Index of PVE level as per pveLevels array</param>
        /// <returns>Cap of the level at level index</returns>
        public long GetLevelCap(int index)
        {
            // Reads mLevel, not cap.
            return pveLevels[index].mLevel;
        }
    }
}
