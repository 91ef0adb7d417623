/*
 * Clones the transmuter prefab on init and shows it full screen. Shutdown removes the current
 * full-screen window.
 */
using UnityEngine;

namespace Bellanor
{
    public class ViewTransmuter : View
    {
        public TransmuterControl transmuterPrefab;
        private TransmuterControl transmuterControl;

        protected override void OnViewInit()
        {
            transmuterControl = Control.Clone(transmuterPrefab);

            WindowManager.instance.SetFullScreenWindow(transmuterControl);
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
