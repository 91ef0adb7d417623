/*
 * An otherwise empty view whose one behaviour is CloseWindow, which has the view manager dispose
 * this view.
 */
using UnityEngine;

namespace Bellanor
{
	public class ViewRanking : View
	{
		protected override void OnViewInit()
		{
		}
		
		protected override void OnViewShutdown()
		{
		}
		
		protected override void OnViewShow()
		{
			
		}
		
		protected override void OnViewHide()
		{
			
		}


		public void CloseWindow()
		{
			Game.instance.views.ViewDispose (this);
		}
    }
}
