/*
 * Time-delayed tutorial that allows shop upgrades from its start until it finishes.
 */
using UnityEngine;

namespace Bellanor
{
	public class shop_expansion : TimeDelayTutorial
	{
		public shop_expansion()
		{
			_tutorialName = "TutorialShopExpansion";
		}

		protected override void OnStartTutorial()
		{
			Game.instance.user.ForceCanUpgradeShop = true;
		}

		protected override void OnFinishTutorial()
		{
			Game.instance.user.ForceCanUpgradeShop = false;
		}
	}
}
