/*
 * Shows the workshop layout on entry, as StatePlay leads here; update always returns Continue.
 */
namespace Bellanor
{
	public class StateWorkshop : State
	{
		public StateWorkshop()
		{
		}

		protected override void TransitionIn(State previous)
		{
			Game.instance.views.SetLayout<LayoutWorkshop>();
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
