/*
 * Clones the fusion control on every show, not just on init, passing it fusionSlot, which must be
 * set first.
 */
using UnityEngine;

namespace Bellanor
{
	public class ViewFusion : View
	{
		public FusionControl fusionPrefab;
		public Slot fusionSlot;

		protected override void OnViewShow()
		{
			base.OnViewShow();

			FusionControl fusionControl = Control.Clone(fusionPrefab);
			fusionControl.slot = fusionSlot;

			WindowManager.instance.SetFullScreenWindow(fusionControl, false, true);
		}
	}
}
