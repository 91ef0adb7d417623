/*
 * Shows the unlock tree as the full-screen window for the view's lifetime: a control is cloned
 * from the prefab at init, and shutdown removes whatever full-screen window is current.
 */
namespace Bellanor
{
	public class ViewUnlockTree : View
	{
		public UnlockTreeControl unlockTreePrefab;
		private UnlockTreeControl unlockTreeControl;

		protected override void OnViewInit()
		{
			unlockTreeControl = Control.Clone<UnlockTreeControl>(unlockTreePrefab, false);
			WindowManager.instance.SetFullScreenWindow(unlockTreeControl, false);
		}

		protected override void OnViewShutdown()
		{
			WindowManager.instance.RemoveCurrentFullScreenWindow();
		}

		protected override void OnViewShow()
		{
		}

		protected override void OnViewHide()
		{
		}
	}
}
