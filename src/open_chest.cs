/*
 * Starts the chest-opening tutorial after the finish_quest flag is set. It first blocks closing
 * the quest window and grants a free chest. It then moves to the tavern and returns false until
 * the tavern is shown outside a transition. When the tutorial has finished, it restores quest
 * window closing, removes the fake gem amount from the gems, allows paying with gems again and
 * turns on hero viewing.
 */
using UnityEngine;

namespace Bellanor
{
	public class open_chest : TutorialChecker
	{
		public override bool StartTutorial(bool firstTutorialOfSession)
		{
			if (!_tutorial)
			{
				_tutorial = Game.instance.assets.CloneGameObject<Tutorial>("TutorialOpenChest");
				_tutorial.name = "TutorialOpenChest";
			}

			TutorialData previous = Game.instance.data.tutorials["finish_quest"];
			bool started = Game.instance.user.Tutorials.HasFlag(previous.index);
			if (started)
			{
				// These are set before the tavern check, so they already hold while the transition
				// runs.
				Game.instance.user.CanCloseQuestWindow = false;
				Game.instance.user.FreeChest = true;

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
			if (_tutorial.IsFinished)
			{
				Game.instance.user.CanCloseQuestWindow = true;
				// FreeChest stays true until the step's chest is opened (ChestControl.OnGems); hero
				// viewing is turned on after the step.
				Game.instance.user.FreeChest = true;
				Game.instance.user.Gems.value -= Game.instance.user.FakeGemAmount;
				Game.instance.user.ForceCannotPayWithGems = false;
				Game.instance.user.ForceCanViewHeroes = true;
			}
			return _tutorial.IsFinished;
		}
	}
}
