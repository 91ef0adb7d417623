/*
 * Time-delayed tutorial step that only sets its tutorial name.
 */
using UnityEngine;

namespace Bellanor
{
	public class player_level_2 : TimeDelayTutorial
	{
		public player_level_2()
		{
			_tutorialName = "TutorialPlayerLevel2";
		}
	}
}
