/*
 * Runs the base init, then clones the bulk prefab and shows it full screen. Shutdown removes the
 * current full-screen window.
 */
using UnityEngine;

namespace Bellanor
{
    public class ViewBulk : View
    {
        public BulkControl bulkPrefab;
        private BulkControl bulkControl;

        protected override void OnViewInit()
        {
            base.OnViewInit();

            bulkControl = Control.Clone(bulkPrefab);

            WindowManager.instance.SetFullScreenWindow(bulkControl);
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
