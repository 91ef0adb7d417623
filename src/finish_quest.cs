/*
 * Starts the quest-finishing tutorial after the speedup_quest flag is set. If the tavern layout is
 * not shown, it requests a transition and returns false. It also returns false during a
 * transition, so the caller must call again until the tavern is stable and Play runs.
 */
using UnityEngine;

namespace Bellanor
{
	public class finish_quest : TutorialChecker
	{
		public override bool StartTutorial(bool firstTutorialOfSession)
		{
			TutorialData previous = Game.instance.data.tutorials["speedup_quest"];
			bool started = Game.instance.user.Tutorials.HasFlag(previous.index);
			if (started)
			{
				if (!_tutorial)
				{
					_tutorial = Game.instance.assets.CloneGameObject<Tutorial>("TutorialFinishQuest");
					_tutorial.name = "TutorialFinishQuest";
				}

				ViewLayout l = Game.instance.views.layout;
				if (!(l is LayoutTavern))
				{
					Game.instance.gameMachine.TransitionTo<StateTavern>();
					return false;
				}
				else if (Game.instance.views.IsInTransition())
				{
					return false;
				}

				_tutorial.Play(data.index, data.hideObjectivesPanel);
			}
			return started;
		}

		public override bool TutorialFinished()
		{
			return _tutorial.IsFinished;
		}
	}
}
