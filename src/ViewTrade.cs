/*
 * Trade screen view that clones the trade control and then the trade HUD from prefabs into
 * tradePanel when initialised, and destroys both on shutdown, while show and hide do nothing.
 */
using UnityEngine;

namespace Bellanor
{
	public class ViewTrade : View
	{
		public TradeControl tradePrefab;
		public TradeControl tradeControl;
		public TradeHudControl tradeHudPrefab;
		private TradeHudControl tradeHudControl;
		public RectTransform tradePanel;

		public Trade trade { get; set; }

		protected override void OnViewInit()
		{
			tradeControl = Control.Clone<TradeControl>(tradePrefab, false);
			tradeControl.SetParent(tradePanel);
			tradeHudControl = Control.Clone<TradeHudControl>(tradeHudPrefab, false);
			tradeHudControl.SetParent(tradePanel);
		}

		protected override void OnViewShutdown()
		{
			Control.Destroy(tradeControl);
			Control.Destroy(tradeHudControl);
		}

		protected override void OnViewShow()
		{
		}

		protected override void OnViewHide()
		{
		}
	}
}
