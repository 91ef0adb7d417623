/*
 * Banner showing the user's city name and its player count against capacity. Start sets the name
 * once and subscribes to city changes, which rewrite the pop/cap line, such as 8/20. OnDestroy
 * unsubscribes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0162
#pragma warning disable 0219
#pragma warning disable 0414

namespace Bellanor
{
	public class NeighbourBannerControl : Control
	{
		public TextMeshProUGUI topText;
		public Text asianFallbackName;
		public TextMeshProUGUI descText1;
		public TextMeshProControl descText2;

		#region Unity

		protected override void Start()
		{
			base.Start();

			string name = Game.instance.user.City.GetName();
			// Names that IsAsianLanguage accepts go to the legacy Text and the TextMeshPro label
			// is blanked; other names go the other way. Only one label shows the name.
			if (Game.instance.IsAsianLanguage(name))
			{
				asianFallbackName.text = name;
				topText.text = string.Empty;
			}
			else
			{
				asianFallbackName.text = string.Empty;
				topText.text = name;
			}
			descText1.text = string.Format("{0}:", Game.instance.text.GetText("players", true, true));
			Game.instance.user.City.callbackContext.onChanges += new System.EventHandler<CallbackArgs>(OnCityChanges);
			// Fills the count right away, since the handler runs only on later city changes.
			UpdateUI();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Game.instance.user.City.callbackContext.onChanges -= new System.EventHandler<CallbackArgs>(OnCityChanges);
		}
		#endregion

		void OnCityChanges(object sender, CallbackArgs e)
		{
			UpdateUI();
		}

		void UpdateUI()
		{
			descText2.text = string.Format("{0}/{1}", Game.instance.user.City.pop.ToString(), Game.instance.user.City.cap.ToString());
		}
	}
}
