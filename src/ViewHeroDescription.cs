/*
 * On each show it clones a card-mode hero description for hero, whose closing calls ViewClose.
 * Shutdown runs the base shutdown and then removes the current full-screen window.
 */
using UnityEngine;

namespace Bellanor
{
	public class ViewHeroDescription : View
	{
		public Customer hero { get; set; }
		public HeroDescriptionControl descriptionPrefab;

		protected override void OnViewShow()
        {
			base.OnViewShow();

			HeroDescriptionControl control = Control.Clone(descriptionPrefab);
			control.mode = HeroDescriptionControl.Mode.Card;
			control.hero = hero;
			control.onClosing = ViewClose;

			WindowManager.instance.SetFullScreenWindow(control);
		}

		protected override void OnViewShutdown()
        {
			base.OnViewShutdown();
			WindowManager.instance.RemoveCurrentFullScreenWindow();
		}
	}
}
