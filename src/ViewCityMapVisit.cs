/*
 * City map variant for visits that opts out of view pooling.
 */
using UnityEngine;

namespace Bellanor
{
	public class ViewCityMapVisit : ViewCityMap
    {
		public override bool poolView
        {
			get
            {
				return false;
			}
		}
	}
}
