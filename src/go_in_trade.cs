/*
 * Starts the trade tutorial only at user level exactly 10 and outside a view transition. It then
 * allows the trade screen and refreshes the navigation control's visibility, so the newly allowed
 * entry shows before the tutorial is cloned once and played.
 */
using UnityEngine;

namespace Bellanor
{
	public class go_in_trade : TutorialChecker
	{
		public override bool StartTutorial(bool firstTutorialOfSession)
		{
			bool started = Game.instance.user.Level == 10 && !Game.instance.views.IsInTransition();
			if (started)
			{
				Game.instance.user.ForceCanGoInTrade = true;
				Game.instance.views.GetLayoutView<ViewNavigation>().GetNavigationControl().UpdateVisibility();
				if (!_tutorial)
				{
					_tutorial = Game.instance.assets.CloneGameObject<Tutorial>("TutorialGoInTrade");
					_tutorial.name = "TutorialGoInTrade";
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
