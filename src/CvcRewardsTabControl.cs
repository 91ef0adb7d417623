/*
 * Fills a scroll list with one CvcRewardsControl row per reward of the CvcInfo held in data, keyed
 * by index in rewardsMap. The first update clones and parents the rows, and later updates only
 * redraw them. The list redraws on enable, with the scroll reset to the top, and on cvc changes
 * while active. It subscribes in Start and unsubscribes in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class CvcRewardsTabControl : ObjectControl
	{
		#region Public Variables
		public RectTransform control;
		public ScrollRect scrollRect;
		public CvcRewardsControl prefab;
		#endregion

		#region Private Variables
		private Dictionary<int, CvcRewardsControl> rewardsMap = new Dictionary<int, CvcRewardsControl>();
		#endregion

		#region Properties
		CvcInfo cInfo
		{
			get
			{
				return this.data as CvcInfo;
			}
		}
		#endregion

		#region Public Methodss
		private void Start()
		{
			Game.instance.user.City.cvc.onChange += OnCvcChange;
		}

		private void OnEnable()
		{
			// In ScrollRect normalized coordinates, y = 1 is the top.
			scrollRect.normalizedPosition = new Vector2(0f, 1f);
			UpdateUI();
		}

		private void OnCvcChange(object sender, CallbackArg e)
		{
			if (this.gameObject.activeInHierarchy)
				UpdateUI();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Game.instance.user.City.cvc.onChange -= OnCvcChange;
		}

		protected override void OnUpdateUI()
		{
			// Nothing is built without a CvcInfo or while this component is disabled.
			if (cInfo == null || !enabled)
				return;

			var i = 0;
			// Any existing child is taken as the full row set, so rewardsMap must hold keys 0 to
			// rewards.Count - 1 or the lookup throws.
			if (control.transform.childCount > 0)
			{
				for (int j = 0; j < cInfo.cvcData.rewards.Count; j++)
				{
					var data = new CvcRewardsControl.Info(this.cInfo, i);
					{
						this.rewardsMap[i].UpdateUI();
						i++;
					}
				}
			}
			else
			{
				for (int j = 0; j < cInfo.cvcData.rewards.Count; j++)
				{
					var control = Clone<CvcRewardsControl>(this.prefab, false);
					control.transform.SetParent(this.control);
					// SetParent keeps world scale by default, so the local scale is reset after
					// reparenting.
					control.transform.localScale = Vector3.one;
					var data = new CvcRewardsControl.Info(this.cInfo, i);
					{
						this.rewardsMap.Add(i, control);
						control.data = data;
						i++;
					}
				}
			}
		}
		#endregion
	}
}
