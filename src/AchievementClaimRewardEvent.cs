/*
 * Handles an achievement-claim reply: it logs the uid to analytics, refreshes the user's matching
 * achievement from the event data and returns Stop.
 */
using UnityEngine;

namespace Bellanor
{
    [NetworkEventMetaData]
    public class AchievementClaimRewardEvent : NetworkEvent
    {
        [NetworkEventAttributeAlias("uid")]
        public string uid;

        public AchievementClaimRewardEvent()
        {
        }

        public override NetworkEventExecuteResult Execute()
        {
            Analytics.LogEvent("Player:Achievement:Claim:" + uid);
            var achievement = Game.instance.user.FindAchievementByUid(uid);
            // An unknown uid is ignored here, while the unlock event creates a new achievement in
            // that case.
            if (achievement != null)
            {
                achievement.UpdateFrom(data);
            }
            return NetworkEventExecuteResult.Stop;
        }
    }
}
