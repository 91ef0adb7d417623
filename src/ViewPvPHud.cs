/*
 * Hosts the PvP HUD by creating its control when the view is shown and destroying it on shutdown.
 */
using UnityEngine;
namespace Bellanor
{
    public class ViewPvPHud : View {

        public PvPHudControl hudPrefab;
        public RectTransform content;

        private PvPHudControl _hudControl;
        public PvPHudControl hudControl {
            get { return _hudControl; }
        }

        protected override void OnViewShow() {
            base.OnViewShow();
            // A new clone is made on every show, and hudControl returns the latest one.
            _hudControl = Control.Clone<PvPHudControl>(hudPrefab);
            _hudControl.SetParent(content);
        }

        protected override void OnViewShutdown() {
            base.OnViewShutdown();
            Control.Destroy(_hudControl);
        }
    }
}
