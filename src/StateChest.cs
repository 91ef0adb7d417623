/*
 * Game state that, on entry, empties the fullscreen window stack and then shows the chest layout.
 * Its update keeps returning Continue.
 */
using UnityEngine.Assertions;

namespace Bellanor
{
	public class StateChest : State
	{
		protected override void TransitionIn(State previous)
		{
			WindowManager.instance.stacksManager.fullscreenStack.RemoveAllWindow();

			Game.instance.views.SetLayout<LayoutChest>();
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
