/*
 * Guides buying the woodworking workstation. Start allows buying modules and forces module
 * placement, the module to buy and free gems; finish turns all four back off. No position or flip
 * is set here.
 */
using UnityEngine;

namespace Bellanor
{
	public class purchase_workstation : TimeDelayTutorial
	{
		public purchase_workstation()
		{
			_tutorialName = "TutorialBuyWorkstation";
		}
		protected override void OnStartTutorial()
		{
			Game.instance.user.ForceCanBuyModules = true;
			Game.instance.user.ForceModulePosition = true;
			Game.instance.user.ForcedModuleToBuy = "woodworking";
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
