/*
 * Copies the event data into the user's achievement statistics, then returns the base Execute
 * result.
 */
using UnityEngine;

namespace Bellanor
{
    [NetworkEventMetaData]
    public class AchievementUpdateEvent : NetworkEvent
    {

        public AchievementUpdateEvent()
        {
        }

        public override NetworkEventExecuteResult Execute()
        {
            Game.instance.user.AchievementStats.UpdateFrom(data);
            return base.Execute();
        }
    }
}
