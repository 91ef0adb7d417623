/*
 * Shop-story game state that switches the views to the city layout on entry and otherwise stays
 * idle.
 */
using UnityEngine.Assertions;

namespace Bellanor
{
	public class StateCity : StateShopstory
	{
		protected override void TransitionIn(State previous)
		{
			Game.instance.views.SetLayout<LayoutCity>();
		}

		protected override Result Update()
		{
			return Result.Continue;
		}

		protected override void TransitionOut(State next)
		{
		}
	}
}//namespace
