/*
 * Clones the city finder prefab on init and shows it full screen.
 */
using UnityEngine;

namespace Bellanor
{
	public class ViewCityFinder : View
    {
		public CityFinderControl cityFinderPrefab;

		protected override void OnViewInit()
		{
			CityFinderControl cityFinderControl = Control.Clone(cityFinderPrefab);

			WindowManager.instance.SetFullScreenWindow(cityFinderControl);
		}
	}
}
