/*
 * Starts the quest speed-up tutorial after the start_quest flag is set. If the first quest is
 * already complete, the step is flagged and finished at once. Otherwise it grants a free speed-up,
 * moves to the tavern and returns false until the tavern is shown outside a transition, then
 * plays.
 */
using System;
using UnityEngine;

namespace Bellanor
{
	public class speedup_quest : TutorialChecker
	{
		protected bool _alreadyCompleted;

		public override bool StartTutorial(bool firstTutorialOfSession)
		{
			TutorialData previous = Game.instance.data.tutorials["start_quest"];
			bool started = Game.instance.user.Tutorials.HasFlag(previous.index);
			if (started)
			{
				if (!_tutorial)
				{
					_tutorial = Game.instance.assets.CloneGameObject<Tutorial>("TutorialSpeedupQuest");
					_tutorial.name = "TutorialSpeedupQuest";
				}

				_alreadyCompleted = QuestFinished();
				if (_alreadyCompleted)
				{
					_tutorial.SetFlag(data.index);
					_tutorial.Finish();
					return true;
				}

				// The free speed-up is granted before the tavern check, so it already holds during
				// the transition.
				Game.instance.user.FreeSpeedUp = true;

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

		bool QuestFinished()
		{
			// A quest counts as finished when the first quest slot holds a uid and its local
			// completion time is earlier than now.
			return Game.instance.user.Quests[0].Uid.value != null && Game.instance.user.Quests[0].LocalCompleteAt < DateTime.Now;
		}

		public override bool TutorialFinished()
		{
			if (_alreadyCompleted)
				return true;
			// A finished quest also removes the free speed-up and ends the step under its flag, as
			// in StartTutorial.
			bool finished = _tutorial.IsFinished || QuestFinished();
			if (finished)
			{
				Game.instance.user.FreeSpeedUp = false;
				if (!_tutorial.IsFinished)
				{
					_tutorial.SetFlag(data.index);
					_tutorial.Finish();
				}
			}
			return finished;
		}
	}
}
