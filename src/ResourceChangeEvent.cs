/*
 * Looks up a resource by the data's "uid" entry and refreshes it from the whole data dictionary
 * before returning the base result.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class ResourceChangeEvent : NetworkEvent
	{
		public ResourceChangeEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			Resource res = Game.instance.user.FindResourceByUid(data["uid"] as string);
			res.UpdateFrom(data);
			return base.Execute();
		}
	}	
}
