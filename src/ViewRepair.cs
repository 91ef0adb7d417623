/*
 * Shows a full-screen repair window. The control is cloned once at init and gets the quest on each
 * show. The current full-screen window is removed on shutdown.
 */
using UnityEngine;

namespace Bellanor
{
    public class ViewRepair : View
    {
        public RepairControl repairPrefab;
        private RepairControl repairControl;

        public Quest quest { get; set; }
        public ViewQuest viewQuest { get; set; }

        protected override void OnViewInit()
        {
            base.OnViewInit();
            repairControl = Control.Clone<RepairControl>(repairPrefab);
            WindowManager.instance.SetFullScreenWindow(repairControl);
        }

        protected override void OnViewShow()
        {
            base.OnViewShow();
            // Set quest before ViewShow, because it is passed to the control only here, after init
            // has created it.
            repairControl.quest = quest;
        }

        protected override void OnViewShutdown()
        {
            base.OnViewShutdown();
            WindowManager.instance.RemoveCurrentFullScreenWindow();
        }
    }
}
