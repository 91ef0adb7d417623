/*
 * Starts a fusion in the user's slot at index. It begins crafting with the given type and times,
 * then appends one FusionItem for each entry of fItems.
 */
using System.Collections.Generic;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class StartFusionEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("index")]
		public long index;

		[NetworkEventAttributeAlias("type")]
		public string type;

		[NetworkEventAttributeAlias("uid")]
		public string uid;

		[NetworkEventAttributeAlias("begin")]
		public long begin;

		[NetworkEventAttributeAlias("end")]
		public long end;

		[NetworkEventAttributeAlias("secondsCompletedIn")]
		public long secondsCompletedIn;

		[NetworkEventAttributeAlias("fItems")]
		public List<object> fItems;

		public override NetworkEventExecuteResult Execute()
		{
			// A slot must exist at this index, since the result is used without a check.
			Slot slot = Game.instance.user.FindFusionByIndex(index);
			slot.BeginCrafting(type, null, begin, end, secondsCompletedIn, false);
			foreach(object item in fItems)
			{
				FusionItem foodItem = new FusionItem();
				// Each entry must be a dictionary. Items are appended to whatever FusionItems the
				// slot already holds.
				foodItem.UpdateFrom(item as Dictionary<string, object>);
				slot.FusionItems.Add(foodItem);
			}

			return base.Execute();
		}
	}
}
