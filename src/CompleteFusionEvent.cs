/*
 * Finishes a fusion in a crafting slot. It finds the slot by index, offers the new uid and quality
 * to it through TrySetValue, then ends crafting.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class CompleteFusionEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("index")]
		public long index;
		[NetworkEventAttributeAlias("uid")]
		public string uid;
		[NetworkEventAttributeAlias("quality")]
		public long quality;

		public CompleteFusionEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			Slot s = Game.instance.user.FindSlotByIndex(index);
			s.Uid.TrySetValue(uid);
			s.Quality.TrySetValue(quality);
			s.EndCrafting();
			return base.Execute();
		}
	}
	
}
