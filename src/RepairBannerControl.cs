/*
 * Fills the banner's top text with the localized repair label when the control starts.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor 
{
	public class RepairBannerControl : Control 
	{
		public TextMeshProUGUI topText;

		protected override void Start()
		{
			base.Start();
			topText.text = Game.instance.text.GetText("repair", true, true, false);
		}
	}
}
