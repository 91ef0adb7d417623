/*
 * Derives the state of one cvc building from live game data: on every access the CvcData uid is
 * used to find the matching building in the user's city, and its members' dp, click counts and
 * flags are read from there. Total city dp is compared against the caps in the shared level table,
 * which are treated as ascending thresholds, to get a tier. Past the last cap, an endless level
 * grows by a fixed step. Investment costs come from per-click rate tables that repeat their final
 * price once exhausted. Apart from a small tier cache, nothing is stored, so each property
 * reflects the data at the moment it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class CvcInfo
    {     

      /// <summary>
      /// Tier count before any cap is reached. currentTier counts up from here while GetTier starts
      /// at 1, so below the last cap the two differ by one.
      /// </summary>
      public const int START_TIER = 0;

        private CvcData _cvcData;

        /// <summary>
        /// Total city dp the cached tier was computed for. It starts at 0, so a city with 0 dp
        /// never triggers a recount and keeps START_TIER.
        /// </summary>
        private long _dp;
        private long _currentTier;

        public CvcInfo(CvcData cvcData)
        {
          _cvcData = cvcData;
        }
        
        /// <summary>
        /// Equals the number of levels, which is the value currentTier reaches once every cap is
        /// met.
        /// </summary>
        public int LAST_TIER { get { return cvcLevels.Count; }}

        public CvcData cvcData
        {
            get
            {
              return _cvcData;
            }
        }

        public City city
        {
            get
            {
                return Game.instance.user.City;
            }
        }

        public List<CvcLevelsData> cvcLevels
        {
          get
          {
            return Game.instance.data.cvcLevels;
          }
        }

        public long currentTier
        {
          get
          {
            var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
            // Recounts only when the building exists and total dp changed since the last read.
            // Otherwise the cached tier is returned, including after the building has left the
            // list. Example: caps 100, 250, 500 with 300 dp count two caps, giving tier 2.
            if (building != null && totalCityDp != _dp)
            {
              _dp = totalCityDp;
              _currentTier = START_TIER;
              for (int i = 0; i < cvcLevels.Count; ++i)
              {
                if ( _dp >= cvcLevels[i].cap)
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
              var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
              // Levels past the last cap, counted from 1 at exactly that cap. Example: last caps
              // 250 and 500 give a step of 250, and 760 dp leaves 260, so floor(260/250)+1 = 2.
              var dpLeft = totalCityDp - cvcLevels[cvcLevels.Count - 1].cap;

              return Convert.ToInt64(Math.Floor(dpLeft / ((double)(itemsPerStar))) + 1.0d);
            }

            // Zero while any regular cap is still unmet, so the two endless caps below fall back
            // to the last cap and to one step under it.
            return 0;
          }
        }

        public long currentEndlessItemCap
        {
          get
          {
            // Next endless threshold. With the example above, 500 + 250 × 2 = 1000.
            return cvcLevels[cvcLevels.Count - 1].cap + itemsPerStar * endlessLevel;
          }
        }

        public long lastEndlessItemCap
        {
          get
          {
            // Threshold of the endless level just reached: 500 + 250 × 1 = 750, so 760 dp sits
            // between this and currentEndlessItemCap.
            return cvcLevels[cvcLevels.Count - 1].cap + itemsPerStar * (endlessLevel - 1);
          }
        }

        public long itemsPerStar
        {
          get
          {
            // The endless step is the gap between the final two caps, so the table needs at least
            // two levels for any endless value.
            return cvcLevels[cvcLevels.Count - 1].cap - cvcLevels[cvcLevels.Count - 2].cap;
          }
        }

        public long currentItemCap
        {
          get
          {
            // Together with lastItemCap this brackets the dp: lastItemCap <= totalCityDp <
            // currentItemCap, and below the first cap the bracket is 0 to the first cap.
            return GetCurrentCap( totalCityDp );
          }
        }

        public long lastItemCap
        {
          get
          {
            return GetLastCap( totalCityDp );
          }
        }

        public bool isCompleted
        {
          get
          {
            // SingleOrDefault throws if two buildings share the uid and yields null if none
            // matches, so this getter assumes exactly one match.
            var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);

            return building.ended;
          }
        }

        public TimeSpan timeLeft
        {
          get
          {
            var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
            var localEndTime = Utils.FromUnixTime(building.end).ToLocalTime();

            // Negative once the end time has passed. Both sides are local times, so the difference
            // is plain elapsed time.
            return localEndTime - System.DateTime.Now;
          }
        }

        public bool isLastTier { get { return currentTier == LAST_TIER; }}

        public bool isEnded
        {
          get
          {
            var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
            if (building != null)
            {
              // Less than one second remaining counts as ended even while ended is still false. A
              // building missing from the city also counts as ended.
              return building.ended || timeLeft.TotalSeconds < 1;
            }

            return true;
          }
        }

        public long dp
        {
          get
          {
            var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
            var member = building.members.SingleOrDefault(x => x.id == Game.instance.user.Id);

            // The current user's own dp, or 0 when the user is not among the members.
            return member != null ? (long)member.dp : 0;
          }
        }

        public string contributeDailyCategory
        {
          get
          {
            var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
            return building.contribDailyCat;
          }
          set
          {
            var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
            // Mutates the building's stored category object in place; nothing in this class holds
            // the value.
            building.contribDailyCat.value = value;
          }
        }

        public int contributeFreeSets
        {
          get
          {
            var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
            var member = building.members.SingleOrDefault(x => x.id == Game.instance.user.Id);

            // A non-member sees the full daily refill count, while the premium, bonus and purchase
            // counts below default to 0.
            int freeSets = Game.instance.data.cvcConstants.cvcContributeDailyRefillCount;

            if (member != null)
            {
              freeSets = (int)member.freeContribSets;         
            }

            return freeSets;
          }
        }

        public int contributePremiumSets
        {
          get
          {
            var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
            var member = building.members.SingleOrDefault(x => x.id == Game.instance.user.Id);
            int premiumSets = 0;

            if (member != null)
            {
              premiumSets = (int)member.paidContribSets;
            }

            return premiumSets;
          }
        }

        public int contributeDailyBonusCount
        {
          get
          {
            var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
            var member = building.members.SingleOrDefault(x => x.id == Game.instance.user.Id);

            int contributeDailyBonus = 0;

            if (member != null)
            {
              contributeDailyBonus = (int)member.contribDailyBonusCount;
            }

            return contributeDailyBonus;
          }
        }

        public int contributeDailyPurchaseCount
        {
          get
          {
            var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
            var member = building.members.SingleOrDefault(x => x.id == Game.instance.user.Id);

            int contributeDailyPurchase = 0;

            if (member != null)
            {
              contributeDailyPurchase = (int)member.contribDailyPurchaseCount;
            }

            return contributeDailyPurchase;
          }
        }        

        public bool isLastGoldLevel
        {
          get
          {
            var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
            var member = building.members.SingleOrDefault(x => x.id == Game.instance.user.Id);
            int currentGoldIndex = 0;

            if (member != null)
            {
              currentGoldIndex = (int)member.goldInvestmentClicks;
            }

            // True once the click count reaches the table length, meaning every listed price has
            // been paid once.
            return currentGoldIndex >= Game.instance.data.cvcGoldInvestRate.Count;
          }
        }

        public bool isLastGemsLevel
        {
          get
          {
            var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
            var member = building.members.SingleOrDefault(x => x.id == Game.instance.user.Id);
            int currentGemsIndex = 0;

            if (member != null)
            {
              currentGemsIndex = (int)member.gemsInvestmentClicks;
            }

            return currentGemsIndex >= Game.instance.data.cvcGemsInvestRate.Count;
          }
        }

        public long goldInvestCost
        {
          get
          {
            var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
            var member = building.members.SingleOrDefault(x => x.id == Game.instance.user.Id);
            int currentGoldIndex = 0;

            if (member != null)
            {
              currentGoldIndex = (int)member.goldInvestmentClicks;
            }

            // Clamped twice: Math.Min here caps at the table length, and GetGoldPerInvestmentClick
            // caps at the last index, so past the table the last price repeats. Example: with
            // prices 100, 200, 400, five clicks make the next cost 400.
            return GetGoldPerInvestmentClick(Math.Min(currentGoldIndex, Game.instance.data.cvcGoldInvestRate.Count));

          }
        }

        public long gemsInvestCost
        {
          get
          {
            var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
            var member = building.members.SingleOrDefault(x => x.id == Game.instance.user.Id);
            int currentGemsIndex = 0;

            if (member != null)
            {
              currentGemsIndex = (int)member.gemsInvestmentClicks;
            }

            return GetGemsPerInvestmentClick(Math.Min(currentGemsIndex, Game.instance.data.cvcGemsInvestRate.Count));
          }
        }

        public long goldInvested
        {
          get
          {
            return GetGoldInvestedByMember(Game.instance.user.Id);
          }
        }

        /// <summary>
        /// Sums the price of every click this member has made, each priced as
        /// GetGoldPerInvestmentClick prices it. Example: prices 100, 200, 400 and 5 clicks give
        /// 100+200+400+400+400 = 1500. A missing member gives 0.
        /// </summary>
        private long GetGoldInvestedByMember(string uid)
        {
          var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
          var member = building.members.SingleOrDefault(x => x.id == uid);
          int currentGoldIndex = 0;
          int iterator = 0;

          if (member != null)
          {
            currentGoldIndex = (int)member.goldInvestmentClicks;
          }

          long investedGold = 0;

          while (iterator < currentGoldIndex)
          {
            investedGold += GetGoldPerInvestmentClick(iterator++);
          }

          return investedGold;
        }

        private long GetGoldPerInvestmentClick(int goldClicks)
        {
          // The index is clamped to the last entry, so any click count beyond the table reuses the
          // final cost. The table needs at least one entry.
          return Game.instance.data.cvcGoldInvestRate[Math.Min(goldClicks, Game.instance.data.cvcGoldInvestRate.Count - 1)].cost;
        }

        public long gemsInvested
        {
          get
          {
            return GetGemsInvestedByMember(Game.instance.user.Id);
          }
        }

        /// <summary>
        /// Same summation as the gold version, over the gems rate table.
        /// </summary>
        private long GetGemsInvestedByMember(string uid)
        {
          var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
          var member = building.members.SingleOrDefault(x => x.id == uid);
          int currentGemsIndex = 0;
          int iterator = 0;

          if (member != null)
          {
            currentGemsIndex = (int)member.gemsInvestmentClicks;
          }

          long investedGems = 0;

          while (iterator < currentGemsIndex)
          {
            investedGems += GetGemsPerInvestmentClick(iterator++);
          }

          return investedGems;
        }

        private long GetGemsPerInvestmentClick(int gemsClicks)
        {
          return Game.instance.data.cvcGemsInvestRate[Math.Min(gemsClicks, Game.instance.data.cvcGemsInvestRate.Count - 1)].cost;
        }

        public long goldInvestedByCity
        {
          get
          {
            var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
            long investedGold = 0;
            // Each member's sum looks up the building and the member again, so the work grows with
            // the square of the member count.
            foreach (var member in building.members)
            {
              investedGold += GetGoldInvestedByMember(member.id);
            }

            return investedGold;
          }
        }

        public long gemsInvestedByCity
        {
          get
          {
            var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
            long investedGems = 0;
            foreach (var member in building.members)
            {
              investedGems += GetGemsInvestedByMember(member.id);
            }

            return investedGems;
          }
        }

        public long totalCityDp
        {
          get
          {
            var building = city.cvc.SingleOrDefault(x => x.uid == cvcData.uid);
            long totalDp = 0;

            foreach (var member in building.members)
            {
              // Member dp is widened to long before adding. This total feeds currentTier's cache
              // check and every cap property.
              totalDp += (long)member.dp;
            }

            return totalDp;
          }
        }

        /// <summary>
        /// One-based tier for any dp, including endless levels once the last cap is met. Example
        /// with caps 100, 250, 500: dp 50 gives 1, dp 300 gives 3, and dp 760 gives 1 + 3 + 2 = 6.
        /// An empty table gives 1.
        /// </summary>
        public long GetTier(long dp)
        {
          long tier = 1;

          for (int i = 0; i < cvcLevels.Count; ++i)
          {
            if (dp >= cvcLevels[i].cap)
            {
              tier++;
            }

            // Checked after the increment, so the endless levels are added on top of the full cap
            // count.
            if (i == cvcLevels.Count - 1 && dp >= cvcLevels[i].cap)
            {
              return tier + GetEndlessLevel(dp);
            }
          }

          return tier;
        }

        /// <summary>
        /// Below the last cap the result is 0 or negative. For example, 300 dp with cap 500 and
        /// step 250 gives floor(-0.8)+1 = 0. Callers in this class only reach it at or past the
        /// last cap.
        /// </summary>
        public long GetEndlessLevel(long items)
        {
          long dpLeft = items - cvcLevels[cvcLevels.Count - 1].cap;
          long endlessLevel = System.Convert.ToInt64( Math.Floor(dpLeft / ((double)(itemsPerStar))) + 1.0d );
          
          return endlessLevel;
        }

        /// <summary>
        /// Next threshold above dp: the next endless cap past the last level, the cap after the
        /// highest one reached, or the first cap when none is reached. Example with caps 100, 250,
        /// 500: dp 50 gives 100, dp 300 gives 500, dp 760 gives 1000.
        /// </summary>
        public long GetCurrentCap(long dp)
        {
          if (dp >= cvcLevels[cvcLevels.Count - 1].cap)
          {
            long eLevel = GetEndlessLevel(dp);

            return cvcLevels[cvcLevels.Count - 1].cap + itemsPerStar * eLevel;
          }

          // Scans downward so the first hit is the highest cap already reached.
          for (int i = cvcLevels.Count - 1; i >= 0; --i)
          {
            if (dp >= cvcLevels[i].cap)
            {
              if (i + 1 < cvcLevels.Count)
              {
                return cvcLevels[i + 1].cap;
              }

              return cvcLevels[cvcLevels.Count - 1].cap;
            }
          }

          return cvcLevels[START_TIER].cap;
        }

        /// <summary>
        /// Threshold at or below dp: the cap before the first unmet one, 0 below the first cap, or
        /// the start of the current endless level past the last cap. Example: dp 300 gives 250, dp
        /// 500 gives 500, dp 760 gives 750.
        /// </summary>
        public long GetLastCap(long dp)
        {
          for (int i = 0; i < cvcLevels.Count; ++i)
          {
            if (dp < cvcLevels[i].cap)
            {
              if (i > 0)
              {
                return cvcLevels[i - 1].cap;
              }
              return 0;
            }
          }

          long endlessLevel = GetEndlessLevel(dp);
          return cvcLevels[cvcLevels.Count - 1].cap + itemsPerStar * (endlessLevel - 1);

        }

        public bool IsItemPastCap( int index, long dp)
        {
            // index must be a valid level position. A cap exactly equal to dp counts as passed.
            return dp >= cvcLevels[index].cap;
        }

        public bool IsItemPastCap( int index )
        {
          return IsItemPastCap( index, totalCityDp );
        }

        public long GetLevelCap(int index)
        {
          return cvcLevels[index].cap;
        }
    }
}
