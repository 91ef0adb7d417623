/*
 * Builds the achievement list shown on the local user's shopkeeper detail panel, one entry per
 * achievement family. RefreshItems groups the user's achievements by family twice: once for all of
 * them, to find the highest level reached, and once for only the visible unclaimed ones, which
 * travel with each entry. It then walks the game's family table to pick the next, final or first
 * achievement for each family. Finally it sorts the entries so families with unclaimed rewards
 * come first and pushes them into the list view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
    public class DetailShopkeeperAchievementsControl : Control
    {
        public ListView listView;
        /// <summary>
        /// Parent detail control; its mode decides in Start whether this list is filled at all.
        /// </summary>
        public DetailShopkeeperControl skControl;

        public DetailShopkeeperAchievementsControl():base()
        {

        }

        protected override void Start()
        {
            base.Start();
            // Only User mode fills the list, because RefreshItems always reads the local user's
            // achievements, not a viewed city member's.
            if(skControl.mode == DetailShopkeeperControl.Mode.User)
            {
                RefreshItems();
            }
        }

        private void RefreshItems()
        {
            // Clears earlier rows so a repeated refresh does not append duplicates.
            listView.DeleteAll();

            // Family to visible, unclaimed achievement data; each entry gets its family's list, or
            // an empty list, as its pending rewards.
            Dictionary<string, List<AchievementData> > achievementFamilies = new Dictionary<string, List<AchievementData>>();
            List<DetailShopkeeperAchievementControl.Info> achievementInfos = new List<DetailShopkeeperAchievementControl.Info>();

            // Family to every achievement the user holds, hidden or claimed included, used only to
            // find the highest level reached.
            Dictionary<string, List<Achievement>> familyTopLevels = new Dictionary<string, List<Achievement>>();
            foreach (Achievement achievement in Game.instance.user.Achievements)
            {
                Utils.AddValueToList(familyTopLevels, achievement.data.family, achievement);
                if (!achievement.data.hidden && !achievement.claimed)
                {
                    Utils.AddValueToList(achievementFamilies, achievement.data.family, achievement.data);
                }
            }

            foreach (string family in familyTopLevels.Keys)
            {
                // Descending by level, so First() below is the highest level the user has in that
                // family.
                familyTopLevels[family].Sort((Achievement a, Achievement b) =>
                {
                    return b.data.level.CompareTo(a.data.level);
                });
            }

            // Walks the game's family table rather than the user's, so families the user has not
            // started still get an entry.
            foreach (string family in Game.instance.data.AchievementFamilies.Keys)
            {
                if (familyTopLevels.ContainsKey(family))
                {
                    AchievementData topAchievement = familyTopLevels[family].First().data;
                    if (!topAchievement.hidden)
                    {
                        // Picks the entry at the index equal to the top level; with top level 2
                        // and five entries in the family it takes index 2. When the level reaches
                        // the entry count, the family is finished and the top achievement itself
                        // is shown.
                        if (topAchievement.level < Game.instance.data.AchievementFamilies[family].Count)
                        {
                            AchievementData nextAchievement = Game.instance.data.AchievementFamilies[family][Convert.ToInt32(topAchievement.level)];
                            achievementInfos.Add(
                                new DetailShopkeeperAchievementControl.Info(
                                    nextAchievement,
                                    achievementFamilies.ContainsKey(nextAchievement.family) ? achievementFamilies[nextAchievement.family] : Enumerable.Empty<AchievementData>().ToList()
                                )
                            );
                        }
                        else
                        {
                            achievementInfos.Add(
                                new DetailShopkeeperAchievementControl.Info(
                                    topAchievement,
                                    achievementFamilies.ContainsKey(topAchievement.family) ? achievementFamilies[topAchievement.family] : Enumerable.Empty<AchievementData>().ToList()
                                )
                            );
                        }
                    }
                }
                else
                {
                    // The user has nothing in this family, so its entry at index 0 is offered,
                    // unless that entry is hidden.
                    AchievementData topAchievement = Game.instance.data.AchievementFamilies[family][0];
                    if (!topAchievement.hidden)
                    {
                        achievementInfos.Add(
                            new DetailShopkeeperAchievementControl.Info(
                                topAchievement,
                                achievementFamilies.ContainsKey(topAchievement.family) ? achievementFamilies[topAchievement.family] : Enumerable.Empty<AchievementData>().ToList()
                            )
                        );
                    }
                }
            }

            // Orders entries by unclaimed count, highest first, then by distance to the threshold;
            // List.Sort is unstable, so entries that compare equal keep no guaranteed order.
            achievementInfos.Sort((DetailShopkeeperAchievementControl.Info a, DetailShopkeeperAchievementControl.Info b) =>
            {
                if (a.unclaimedAchievements.Count < b.unclaimedAchievements.Count)
                    return 1;
                else if (a.unclaimedAchievements.Count > b.unclaimedAchievements.Count)
                    return -1;
                else
                {
                    // Remaining amount to the threshold; zero or below means the threshold has
                    // been reached.
                    long aDiff = a.achievementData.threshold - Game.instance.user.AchievementStats.GetValue(a.achievementData.family);
                    long bDiff = b.achievementData.threshold - Game.instance.user.AchievementStats.GetValue(b.achievementData.family);
                    // A reached entry sorts after an unreached one; when both are reached, the
                    // comparison falls through to 0.
                    if (aDiff<= 0 || bDiff <=0)
                    {
                        if (aDiff <= 0 && bDiff > 0)
                            return 1;
                        else if (aDiff > 0 && bDiff <= 0)
                            return -1;
                    }
                    else
                    {
                        // Both unreached: the smaller remaining amount comes first, so 50 left
                        // sorts before 200 left.
                        if (aDiff < bDiff)
                            return -1;
                        else if (aDiff > bDiff)
                            return 1;
                    }
                        

                    return 0;
                }
            });
            foreach (DetailShopkeeperAchievementControl.Info item in achievementInfos)
            {
                listView.AddItem(item);
            }
        }
    }
}
