/*
 * Skill icon whose button, when clicked, clones the tooltip prefab and initialises it with this
 * control's rect transform and tooltipDescription. Nothing happens while the description is null
 * or empty. The listener is added in Start and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class DetailHeroSkillTooltipControl : Control
	{
		public ImageLoader            background;
		public ImageLoader            image;
		public ButtonController       tooltipButton;
		public TooltipControl         tooltipPrefab;

		public string tooltipDescription { get; set; }

		protected override void Start()
		{
			tooltipButton.onClick.AddListener(OnTooltip);
		}

		protected override void OnDestroy()
		{
			tooltipButton.onClick.RemoveListener(OnTooltip);
		}

		void OnTooltip()
		{
			if (!string.IsNullOrEmpty(tooltipDescription))
			{
				var control = Clone<TooltipControl>(tooltipPrefab);
				control.Init(rectTransform, tooltipDescription);
			}
		}
	}
}
