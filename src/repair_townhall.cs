/*
 * Time-delayed town hall repair step that sets only its tutorial name.
 */
using UnityEngine;

namespace Bellanor
{
	public class repair_townhall : TimeDelayTutorial
	{
		public repair_townhall()
		{
			_tutorialName = "TutorialRepairTownhall";
		}
	}
}
