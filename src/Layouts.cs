/*
 * Declares six screen layouts as ViewLayout subclasses, each holding public references to the
 * views that make up that screen. Every layout carries a ViewTutorial and a ViewNavigation. All
 * but LayoutVisit also carry a ViewTopPanel, though under differing field names (Inventory,
 * TopPanel, ViewTopPanel).
 */
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// Workshop layout.
	/// </summary>
	public class LayoutWorkshop : ViewLayout
	{
		public ViewWorkshop Workshop;
		/// <summary>
		/// ViewModules reaches this shop through GetLayout&lt;LayoutWorkshop&gt;() to place bought
		/// modules and modules taken from limbo.
		/// </summary>
		public ViewShop ViewShop;
		public ViewTopPanel Inventory;
		public ViewNavigation Navigation;
		public ViewTutorial Tutorials;
    }
	/// <summary>
	/// Tavern layout.
	/// </summary>
	public class LayoutTavern : ViewLayout
	{
		public ViewTavern Tavern;
		public ViewTavernHud TavernHud;
		public ViewTopPanel Inventory;
		public ViewNavigation Navigation;
		public ViewTutorial Tutorials;
    }
	/// <summary>
	/// City layout.
	/// </summary>
	public class LayoutCity : ViewLayout
	{
		public ViewCity City;
		public ViewCityMap CityMap;
		public ViewTopPanel TopPanel;
		public ViewNavigation Navigation;
		public ViewTutorial Tutorials;
    }
	/// <summary>
	/// Visit layout.
	/// </summary>
	public class LayoutVisit : ViewLayout
	{
		public ViewShopVisit ViewShopVisit;
		public ViewVisit ViewVisit;
		public ViewTutorial Tutorials;
        public ViewNavigation Navigation;
    }
	/// <summary>
	/// Chest layout.
	/// </summary>
	public class LayoutChest : ViewLayout
	{
		public ViewChest ViewChest;
		public ViewTopPanel ViewTopPanel;
		public ViewTutorial Tutorials;
        public ViewNavigation Navigation;
    }
	/// <summary>
	/// Roulette layout.
	/// </summary>
	public class LayoutRoulette : ViewLayout
	{
		public ViewRoulette ViewRoulette;
		public ViewTopPanel ViewTopPanel;
		public ViewTutorial Tutorials;
        public ViewNavigation Navigation;
    }
}
