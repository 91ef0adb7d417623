/*
 * Starts the city-investment tutorial once three conditions hold: the go_in_city flag is set, the
 * loading level is at least 2 and no view transition runs. While it plays, building clicks are
 * forced to "ironmine". A TutorialFinished call that sees the tutorial finished clears that
 * setting again.
 */
using UnityEngine;

namespace Bellanor
{ 
	public class invest_city : TutorialChecker
	{
		public override bool StartTutorial(bool firstTutorialOfSession)
		{
			if (!_tutorial)
			{
				_tutorial = Game.instance.assets.CloneGameObject<Tutorial>("TutorialCityInvest");
				_tutorial.name = "TutorialCityInvest";
			}
			
			TutorialData previous = Game.instance.data.tutorials["go_in_city"];
			bool started = Game.instance.user.Tutorials.HasFlag(previous.index)
				&& LoadingManager.instance.currentLoadLevel >= 2
				&& !Game.instance.views.IsInTransition();
			if (started)
			{
				Game.instance.user.ForceBuildingClick = "ironmine";
				_tutorial.Play(data.index, data.hideObjectivesPanel);
			}
			
			return started;
		}

		public override bool TutorialFinished()
		{
			bool finished = _tutorial.IsFinished;
			if (finished)
				Game.instance.user.ForceBuildingClick = null;
			return _tutorial.IsFinished;
		}
	}
}
