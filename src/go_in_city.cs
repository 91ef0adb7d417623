/*
 * Clones the city-entry tutorial on the first call. It plays the tutorial only when the user's
 * tutorial investment has reached cityUnlockInvestTotal; below that it returns false and is tried
 * again later.
 */
using UnityEngine;

namespace Bellanor
{
	public class go_in_city : TutorialChecker
	{
		public override bool StartTutorial(bool firstTutorialOfSession)
		{
			if (!_tutorial)
			{
				_tutorial = Game.instance.assets.CloneGameObject<Tutorial>("TutorialGoInCity");
				_tutorial.name = "TutorialGoInCity";
			}
			
			bool started = Game.instance.user.TutorialInvest >= Game.instance.data.Constants.cityUnlockInvestTotal;
			if (started)
				_tutorial.Play(data.index, data.hideObjectivesPanel);
			
			return started;
		}

		public override bool TutorialFinished()
		{
			return _tutorial.IsFinished;
		}
	}
}
