/*
 * Moves the game machine into StateVisit with this event, then finishes with the base result.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class UpdateVisitingUser : NetworkEvent
	{
		public UpdateVisitingUser()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			Game.instance.gameMachine.TransitionTo( new StateVisit(this) );

			return base.Execute();
		}
	}
}
