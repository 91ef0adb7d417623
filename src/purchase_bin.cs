/*
 * Guides buying a wood bin. On start it allows module purchases, forces placement at position (27,
 * 25) without flipping and makes the module free of gems. On finish it lifts the forced position,
 * the purchase permission, the forced module and the free gems.
 */
using UnityEngine;

namespace Bellanor
{
	public class purchase_bin : TimeDelayTutorial
	{
		public purchase_bin()
		{
			_tutorialName = "TutorialBuyWoodBin";
		}
		protected override void OnStartTutorial()
		{
			Game.instance.user.ForceCanBuyModules = true;
			Game.instance.user.ForceModulePosition = true;
			Game.instance.user.ForceModuleFlip = false;
			Game.instance.user.ForcedModulePosition = new Vector2i(27, 25);
			Game.instance.user.ForcedModuleToBuy = "wood";
			Game.instance.user.ForceModuleFreeGems = true;
		}

		protected override void OnFinishTutorial()
		{
			Game.instance.user.ForceModulePosition = false;
			Game.instance.user.ForceCanBuyModules = false;
			Game.instance.user.ForcedModuleToBuy = null;
			Game.instance.user.ForceModuleFreeGems = false;
		}
	}
}
