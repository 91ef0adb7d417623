/*
 * Handles the city-joining step. If the user already has a city name or is above level 5, it sets
 * the step's flag and finishes at once, and TutorialFinished then reports true without checking
 * the tutorial. Otherwise it needs level exactly 5 and no transition. It then allows joining and
 * returns false after requesting the city state, until the city layout is shown.
 */
using UnityEngine;

namespace Bellanor
{
	public class join_city : TutorialChecker
	{
		bool _alreadyCompleted;

		public override bool StartTutorial(bool firstTutorialOfSession)
		{
			_alreadyCompleted = !string.IsNullOrEmpty(Game.instance.user.City.name) || Game.instance.user.Level > 5;
			if (_alreadyCompleted)
			{
				CreateTuto();
				_tutorial.SetFlag(data.index);
				_tutorial.Finish();
				return true;
			}

			// Level 5 is the only level that reaches this point without being treated as already
			// completed.
			bool started = Game.instance.user.Level == 5 && !Game.instance.views.IsInTransition();
			if (started)
			{
				Game.instance.user.ForceCanJoinCity = true;
				ViewLayout l = Game.instance.views.layout;
				if (!(l is LayoutCity))
				{
					Game.instance.gameMachine.TransitionTo<StateCity>();
					return false;
				}
				CreateTuto();
				_tutorial.Play(data.index, data.hideObjectivesPanel);
			}
			return started;
		}

		public override bool TutorialFinished()
		{
			if (_alreadyCompleted)
				return true;
			return _tutorial.IsFinished;
		}

		void CreateTuto()
		{
			if (!_tutorial)
			{
				_tutorial = Game.instance.assets.CloneGameObject<Tutorial>("TutorialJoinCity");
				_tutorial.name = "TutorialJoinCity";
			}
		}
	}
}
