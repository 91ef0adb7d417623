/*
 * Shows one fusion result from data read as FusionControl.OutputInfo: a small item icon, a "+N"
 * label for quality above 6, and a success percentage. With null data the icon is hidden and both
 * labels are cleared.
 */
using System;
using UnityEngine;
using TMPro;

namespace Bellanor
{
	public class FusionItemProbControl : ObjectControl
	{
		public RectTransform itemContent;

		public ItemControl itemPrefab;

		private ItemControl itemControl;

		public TextMeshPro successText;

		public TextMeshPro mythicText;

		private FusionControl.OutputInfo oi
		{
			get { return data != null ? data as FusionControl.OutputInfo : null; }
		}

		protected override void OnUpdateUI()
		{
			// The item control is cloned on the first update and reused after that.
			if (itemControl == null)
			{
				itemControl = Control.Clone<ItemControl>(itemPrefab);
				itemControl.SetParent(itemContent);
				itemControl.size = ItemControl.Size.Small;
			}

			if (data != null)
			{
				itemControl.gameObject.SetActive(true);
				itemControl.quality = oi.quality;
				itemControl.data = oi.itemData;

				// Quality 8 gives "+2"; a quality of 6 or below leaves the label empty.
				if (oi.quality > 6)
				{
					mythicText.text = String.Format("+{0}", oi.quality - 6);
				}
				else
				{
					mythicText.text = String.Empty;
				}

                String percentFormat = "{0:0.00}%";
                // A probability of exactly 1 prints "100%". Other values use two decimals, for
                // example 0.5 gives "50.00%", and values above 100% are capped, so 1.2 prints
                // "100.00%".
                if (oi.probability == 1) {
                    percentFormat = "{0}%";
                }
                double percentValue = oi.probability * 100.0;
                successText.text = String.Format(percentFormat, Math.Min(100.0, percentValue));
			}
			else
			{
				itemControl.gameObject.SetActive(false);
				successText.text = String.Empty;
				mythicText.text = String.Empty;
			}
		}
	}
}
