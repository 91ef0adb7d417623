/*
 * Starts the hero-equipping tutorial once the open_chest step's flag is set, but never while the
 * chest layout is shown. It allows hero viewing, then moves the game to the tavern. It returns
 * false until the tavern layout is up and no view transition runs, so a later call starts it.
 * While the tutorial plays, hero selection is forced to "theor", and that is cleared once it has
 * finished.
 */
using UnityEngine;

namespace Bellanor
{
	public class equip_hero : TutorialChecker
	{
		public override bool StartTutorial(bool firstTutorialOfSession)
		{
			TutorialData chest = Game.instance.data.tutorials["open_chest"];
			bool started = Game.instance.user.Tutorials.HasFlag(chest.index);

			// Checked before the flag, so nothing is changed while the chest layout is showing.
			if (Game.instance.views.layout is LayoutChest)
				return false;

			if (started)
			{
				Game.instance.user.ForceCanViewHeroes = true;
				if (!_tutorial)
				{
					_tutorial = Game.instance.assets.CloneGameObject<Tutorial>("TutorialEquipHero");
					_tutorial.name = "TutorialEquipHero";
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

				Game.instance.user.ForceSelectHero = "theor";

				_tutorial.Play(data.index, data.hideObjectivesPanel);
			}
			return started;
		}

		public override bool TutorialFinished()
		{
			bool finished = _tutorial.IsFinished;
			if (finished)
				Game.instance.user.ForceSelectHero = null;
			return _tutorial.IsFinished;
		}
	}
}
