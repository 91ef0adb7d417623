/*
 * Workshop view marked for pooling that clones its shop HUD control into workshopPanel at init and
 * destroys it at shutdown, while show and hide do nothing.
 */
using UnityEngine;

namespace Bellanor
{
	public class ViewWorkshop : View
	{
		public ShopHudControl workshopControlPrefab;
		public RectTransform workshopPanel;
		private ShopHudControl workshopControl;

		public override bool poolView
		{
			get { return true; }
		}

		protected override void OnViewInit()
		{
			workshopControl = Control.Clone<ShopHudControl>(workshopControlPrefab, false);
			workshopControl.SetParent(workshopPanel);
		}

		protected override void OnViewShutdown()
		{
			Control.Destroy(workshopControl);
		}

		protected override void OnViewShow()
		{
		}

		protected override void OnViewHide()
		{
		}
	}
}
