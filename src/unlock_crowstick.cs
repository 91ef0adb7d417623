/*
 * Time-delayed tutorial step that sets only its tutorial name.
 */
using UnityEngine;

namespace Bellanor
{
	public class unlock_crowstick : TimeDelayTutorial
	{
		public unlock_crowstick()
		{
			_tutorialName = "TutorialUnlockCrowstick";
		}
	}
}
