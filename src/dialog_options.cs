/*
 * Starts the dialog tutorial only when the user can open a dialog and a ViewDialog exists. It
 * clones the tutorial object on the first start and replays it on later calls, and finishing
 * follows the tutorial object's own finished state.
 */
using UnityEngine;

namespace Bellanor
{
	public class dialog_options : TutorialChecker
	{
		public override bool StartTutorial(bool firstTutorialOfSession)
		{
			bool started = Game.instance.user.CanDialog() && Game.instance.views.GetView<ViewDialog>() != null;
			if (started)
			{
				if (!_tutorial)
				{
					_tutorial = Game.instance.assets.CloneGameObject<Tutorial>("TutorialDialog");
					_tutorial.name = "TutorialDialog";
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
