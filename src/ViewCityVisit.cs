/*
 * City view variant for visits that opts out of pooling and turns off clicking.
 */
using UnityEngine;

namespace Bellanor
{
	public class ViewCityVisit : ViewCity
    {
		public override bool poolView
        {
			get
            {
				return false;
			}
		}

		public override bool canClick
        {
            get
            {
				return false;
			}
		}
	}
}
