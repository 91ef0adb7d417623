/*
 * Time-delayed tutorial step that may start only while the user's first slot has no item uid set.
 */
using UnityEngine;

namespace Bellanor
{ 
	public class crafting_walkingstick : TimeDelayTutorial
	{
		public crafting_walkingstick()
		{
			_tutorialName = "TutorialCraftWalkingstick";
		}

		protected override bool CanStartTutorial()
		{
			return Game.instance.user.Slots[0].Uid.value == null;
		}
	}
}
