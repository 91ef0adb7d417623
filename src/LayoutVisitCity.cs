/*
 * Layout holding inspector references to the city map, city and visit views, plus tutorials and
 * navigation.
 */
using UnityEngine;

namespace Bellanor
{
	public class LayoutVisitCity : ViewLayout
	{
		public ViewCityMapVisit ViewCityMapVisit; 
		public ViewCityVisit ViewCityVisit;
		public ViewVisit ViewVisit;
		public ViewTutorial Tutorials;
		public ViewNavigation Navigation;
	}
}
