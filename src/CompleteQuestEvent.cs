/*
 * Quest completion event that carries a chest uid; Execute returns Stop directly, without calling
 * the base class.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class CompleteQuestEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("chest")]
		public string chestUid;
		
		public CompleteQuestEvent()
		{
		}
		
		public override NetworkEventExecuteResult Execute()
		{
			return NetworkEventExecuteResult.Stop;
		}
	}	
}
