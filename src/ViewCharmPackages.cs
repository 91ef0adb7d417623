/*
 * Clones the charm packages prefab on init. If the window manager's current layer is Popup or
 * System, the control opens as a popup and isPopup is set; otherwise it opens full screen.
 */
using UnityEngine;

namespace Bellanor
{   public class ViewCharmPackages : View
    {
        public CharmPackagesControl charmPackagesPrefab;
        public CharmPackagesControl charmPackagesControl;
        private bool _isPopup;

        /// <summary>
        /// False until OnViewInit opens the control as a popup.
        /// </summary>
        public bool isPopup
        {
            get
            {
                return _isPopup;
            }
        }

        protected override void OnViewInit()
        {
            charmPackagesControl = Control.Clone(charmPackagesPrefab);
            if (WindowManager.instance.currentLayer == WindowStacksManager.UILayer.Popup ||
                WindowManager.instance.currentLayer == WindowStacksManager.UILayer.System)
            {
                _isPopup = true;
                WindowManager.instance.SetPopupWindow(charmPackagesControl);
            }
            else
            {
                WindowManager.instance.SetFullScreenWindow(charmPackagesControl);
            }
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
    }
}
