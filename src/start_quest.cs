/*
 * Starts the quest tutorial after the go_in_inn flag is set, reusing the go_in_inn search for an
 * item that needs an "si" ingredient. It forces that ingredient as the quest reward and "theor" as
 * the hero. It writes the ingredient's item name into the second intro text and makes the fourth
 * goal wait for that reward event. Both forced selections are cleared once the tutorial has
 * finished.
 */
using UnityEngine;

namespace Bellanor
{
	public class start_quest : go_in_inn
	{
		public override bool StartTutorial(bool firstTutorialOfSession)
		{
			if (!_tutorial)
			{
				_tutorial = Game.instance.assets.CloneGameObject<Tutorial>("TutorialStartQuest");
				_tutorial.name = "TutorialStartQuest";
			}

			TutorialData previous = Game.instance.data.tutorials["go_in_inn"];
			bool started = Game.instance.user.Tutorials.HasFlag(previous.index);
			if (started)
			{
				foreach (InventoryItem ii in Game.instance.user.Inventory)
				{
					_si = GetNeededSi(ii);
					if (_si != null)
					{
						_siNeeded = true;
						break;
					}
				}

				// _si is null if no inventory item needs an "si" ingredient; the assert below
				// checks _siNeeded for that case.
				Game.instance.user.ForceSelectQuestReward = _si;
				Game.instance.user.ForceSelectHero = "theor";

				// we don't expect that it happens, but if it does, we have to change the text design
				Debug.Assert(_siNeeded);

				ItemData item = Game.instance.data.FindItem(_si);
				_tutorial.intro[1].SetCustomText(string.Format(Game.instance.text.GetText(_tutorial.intro[1].eventName), item.name));

				// The goal's event name is "Reward" followed by the ingredient id, so it matches
				// the forced reward.
				_tutorial.goals[3].eventName = "Reward" + _si;

				_tutorial.Play(data.index, data.hideObjectivesPanel);
			}
			return started;
		}

		public override bool TutorialFinished()
		{
			bool finished = _tutorial.IsFinished;
			if (finished)
			{
				Game.instance.user.ForceSelectQuestReward = null;
				Game.instance.user.ForceSelectHero = null;
			}
			return _tutorial.IsFinished;
		}
	}
}
