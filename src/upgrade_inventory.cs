/*
 * Guides buying a wardrobe module. Start forces placement at position (27, 25), free gems and the
 * module to buy. Finish clears those and also turns off module purchasing.
 */
using UnityEngine;

namespace Bellanor
{
	public class upgrade_inventory : TimeDelayTutorial
	{
		public upgrade_inventory()
		{
			_tutorialName = "TutorialBuyWardrobe";
		}

		protected override void OnStartTutorial()
		{
			Game.instance.user.ForceModulePosition = true;
			Game.instance.user.ForceModuleFreeGems = true;
			Game.instance.user.ForcedModulePosition = new Vector2i(27, 25);
			Game.instance.user.ForcedModuleToBuy = "wardrobe";
		}

		protected override void OnFinishTutorial()
		{
			Game.instance.user.ForceModulePosition = false;
			Game.instance.user.ForceCanBuyModules = false;
			Game.instance.user.ForceModuleFreeGems = false;
			Game.instance.user.ForcedModuleToBuy = null;
		}
	}
}
