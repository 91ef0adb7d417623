/*
 * Shows the neighbour control as the full-screen window for the view's lifetime. Init clones and
 * installs it, and shutdown removes the current full-screen window.
 */
using UnityEngine;

namespace Bellanor
{
	public class ViewNeighbours : View
	{
		public NeighbourControl neighbourPrefab;

		private NeighbourControl neighbourControl;

		protected override void OnViewInit()
		{
			neighbourControl = Control.Clone( neighbourPrefab );

			WindowManager.instance.SetFullScreenWindow( neighbourControl );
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
