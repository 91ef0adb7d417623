/*
 * City view: init clones the city HUD into cityPanel and shutdown destroys it, while clicking an
 * improvement opens a detail view. CloseCityImprovementPopup does nothing.
 */
namespace Bellanor
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Events;

    public class ViewCity : View
	{

        public Image improvementCityFocus;
        public CityHudControl cityPrefab;
        private CityHudControl cityControl;
        public RectTransform cityPanel;

        protected override void OnViewInit()
        {
            cityControl = Control.Clone<CityHudControl>(cityPrefab, false);
            cityControl.SetParent(cityPanel);
        }

        protected override void OnViewShutdown()
        {
            Control.Destroy(cityControl);
        }

        protected override void OnViewShow()
        {
        }

        protected override void OnViewHide()
        {
        }

        /// <summary>
        /// Creates a new ViewDetail on every call and sets isMaxed and building before ViewShow, so
        /// both are set by the time the view is shown.
        /// </summary>
        public void OnImprovementControlClick(ImprovementData improvementData, bool isMaxed = false)
        {
            var viewDetail = Game.instance.views.ViewCreate<ViewDetail>();
            viewDetail.isMaxed = isMaxed;
            viewDetail.building = improvementData;
            viewDetail.ViewShow();
        }

        public void CloseCityImprovementPopup()
        {
        }
    }
}
