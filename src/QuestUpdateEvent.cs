/*
 * Finds the user's quest by index and refreshes it from the event data, then returns the base
 * Execute result.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class QuestUpdateEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("index")]
		public long index;

		public QuestUpdateEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			Quest q = Game.instance.user.FindQuestByIndex(index);
			q.UpdateFrom (data);
			return base.Execute();
		}
	}	
}
