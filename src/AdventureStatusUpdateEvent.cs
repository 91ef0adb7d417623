/*
 * Applies a server update to the user's adventure status with the event's uid. A matching entry is
 * updated in place; when none matches, a new status is built from the same data and appended.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class AdventureStatusUpdateEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("uid")]
		public string uid;

		public override NetworkEventExecuteResult Execute ()
		{
			AdventureStatus status = Game.instance.user.FindAdventureStatusByUid(uid);
			if(status != null)
			{
				status.UpdateFrom(data);
			}
			else
			{
				status = new AdventureStatus();
				status.UpdateFrom(data);
				Game.instance.user.AdventureStatuses.Add(status);
			}

            return base.Execute();
		}
	}
}
