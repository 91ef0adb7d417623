/*
 * Empties the full-screen window stack, then shows the roulette layout; update always returns
 * Continue and leaving does nothing.
 */
namespace Bellanor
{
    public class StateRoulette : State
    {
		public StateRoulette()
		{
		}

		protected override void TransitionIn(State previous)
		{
			WindowManager.instance.stacksManager.fullscreenStack.RemoveAllWindow();
			Game.instance.views.SetLayout<LayoutRoulette>();
		}

		protected override Result Update()
        {
			return Result.Continue;
		}

		protected override void TransitionOut(State next)
		{
		}
	}
}
