/*
 * Adds a cloned chat control to the HUD on init and destroys it on shutdown. The static isVisible
 * tracks this lifetime.
 */
using UnityEngine;

namespace Bellanor
{
	public class ViewChat: View
	{
		public ChatControl chatPrefab;
		public ChatControl chatControl {get; set;}

        /// <summary>
        /// Static, so it reflects the chat view across all instances.
        /// </summary>
        public static bool isVisible{get; private set;}

		protected override void OnViewInit()
		{
			base.OnViewInit ();

            isVisible = true;

			chatControl = Control.Clone(chatPrefab);

            WindowManager.instance.AddUIHudControl(chatControl);
		}

        protected override void OnViewShutdown()
        {
            isVisible = false;

            Control.Destroy(chatControl);
        }
	}
}
