using System.Collections.Generic;

namespace Bellanor
{
	/// <summary>
	/// A worker gained xp from a craft: worker is the worker's new state (with "uid"), gained the
	/// xp added. The worker is updated here, so readers of the event find the total already
	/// raised (CraftingSlotControl rebuilds the previous total as Xp - gained).
	/// </summary>
	[NetworkEventMetaData]
	public class WorkerGainXpEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("worker")]
		public Dictionary<string, object> worker;

		[NetworkEventAttributeAlias("gained")]
		public long gained;

		public WorkerGainXpEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			if (worker != null && Game.instance.user != null)
			{
				var uid = worker.ContainsKey("uid") ? worker["uid"] as string : null;
				var target = uid != null ? Game.instance.user.FindWorkerByUid(uid) : null;
				if (target != null)
					target.UpdateFrom(worker);
				else
					Logger.Log(LogCategory.Net, "WorkerGainXpEvent: unknown worker {0}", uid);
			}
			return NetworkEventExecuteResult.Stop;
		}
	}
}
