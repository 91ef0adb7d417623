/*
 * Records an unlocked achievement as a sequential event. It logs analytics, then either refreshes
 * the user's existing achievement from the event data or creates, fills and adds a new one.
 */
using UnityEngine;

namespace Bellanor
{
    [NetworkEventMetaData]
    public class AchievementUnlockedEvent : SequentialNetworkEvent
    {
        [NetworkEventAttributeAlias("uid")]
        public string achievementUid;

        public AchievementUnlockedEvent()
        {
        }

        public override NetworkEventExecuteResult Execute()
        {
            Achievement a = Game.instance.user.FindAchievementByUid(achievementUid);

            Analytics.LogEvent("Player:Achievement:Completed:" + achievementUid);
                
            // Only a newly added achievement plays the unlock sound; an already known uid is
            // updated silently.
            if (a == null)
            {
                a = new Achievement();
                a.UpdateFrom(data);
                Game.instance.user.Achievements.Add(a);
                Game.instance.soundManager.PlaySound(eSoundId.eSFX_AchievementUnlock);
            }
            else
            {
                a.UpdateFrom(data);
            }

            return NetworkEventExecuteResult.Stop;
        }
    }
}
