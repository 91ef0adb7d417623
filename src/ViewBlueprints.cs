/*
 * Clones the blueprints prefab on init and shows it full screen. Shutdown removes whichever
 * full-screen window is current, assuming it is still this one.
 */
using UnityEngine;

namespace Bellanor
{
    public class ViewBlueprints : View
    {
        public BlueprintsControl blueprintsPrefab;
        private BlueprintsControl blueprintsControl;

        protected override void OnViewInit()
        {
            blueprintsControl = Control.Clone(blueprintsPrefab);

            WindowManager.instance.SetFullScreenWindow(blueprintsControl);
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
