/*
 * Shows the tavern layout on entry, leaving open windows as they are; update always returns
 * Continue and exit does nothing.
 */
namespace Bellanor
{
    public class StateTavern : State
    {
	    public StateTavern()
	    {
	    }

	    protected override void TransitionIn(State previous)
	    {
            Game.instance.views.SetLayout<LayoutTavern>();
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
