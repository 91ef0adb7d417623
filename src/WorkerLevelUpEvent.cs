/*
 * Applies a worker level-up from the "worker" dictionary, finding the worker by its "uid". An
 * unknown uid is ignored. Execute returns Stop instead of the base result.
 */
using System;
using System.Collections.Generic;

namespace Bellanor
{
	//  Event for updating worker level
	[NetworkEventMetaData]
	public class WorkerLevelUpEvent : SequentialNetworkEvent
	{
		/** Auto-added by Codegen - START **/
		[NetworkEventAttributeAlias("worker")]
		public Dictionary<string, object> worker;
		/** Auto-added by Codegen - END **/

		public WorkerLevelUpEvent()
		{
		}
		
		public override NetworkEventExecuteResult Execute()
		{
			Worker w = Game.instance.user.FindWorkerByUid(this.worker["uid"] as string);
			if( w != null )
			{
				// Logged before UpdateFrom, so the recorded level is the worker's level before
				// this update.
				Analytics.LogEvent(String.Format("{0}:{1}:{2}", "Worker:LevelUp", w.Uid, w.Level));
				w.UpdateFrom(this.worker);
			}
			return NetworkEventExecuteResult.Stop;
		}
	}
}
