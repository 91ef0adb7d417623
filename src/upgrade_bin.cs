/*
 * Starts the bin upgrade tutorial when the workshop layout is shown outside a transition and the
 * user has invested in a city. While it plays, the upgradable module is forced to "wood01" and
 * modules cost no gems. A TutorialFinished call that sees the tutorial finished clears both.
 */
using UnityEngine;

namespace Bellanor
{
	public class upgrade_bin : TutorialChecker
	{
		public override bool StartTutorial(bool firstTutorialOfSession)
		{
			ViewLayout l = Game.instance.views.layout;
			bool started = !Game.instance.views.IsInTransition() && l is LayoutWorkshop && Game.instance.user.HasInvestCity();
			if (started)
			{
				if (!_tutorial)
				{
					_tutorial = Game.instance.assets.CloneGameObject<Tutorial>("TutorialUpgradeBin");
					_tutorial.name = "TutorialUpgradeBin";
				}

				Game.instance.user.ForceCanUpgradeModule = "wood01";
				Game.instance.user.ForceModuleFreeGems = true;
				_tutorial.Play(data.index, data.hideObjectivesPanel);
			}
			return started;
		}

		public override bool TutorialFinished()
		{
			bool finished = _tutorial.IsFinished;
			if (finished)
			{
				Game.instance.user.ForceCanUpgradeModule = null;
				Game.instance.user.ForceModuleFreeGems = false;
			}
			return finished;
		}
	}
}
