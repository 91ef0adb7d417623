/*
 * Layout holding inspector references to the PvP, HUD, top panel, navigation and tutorial views.
 */
using UnityEngine;

namespace Bellanor
{
	public class LayoutPvP : ViewLayout
	{
		public ViewPvP PvP;
		public ViewPvPHud PvPHud;
		public ViewTopPanel Inventory;
		public ViewNavigation Navigation;
		public ViewTutorial Tutorials;
	}
}
