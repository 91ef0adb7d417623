/*
 * One entry in the language list. On Start it hooks its click and shows the active marker when its
 * language is the current one. Clicking a different language shows a restart warning, which
 * changes the language on OK and fires updateLanguage on cancel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class LanguageButtonControl : Control
	{
		public ButtonController languageButton;
		public Image languageBG;
		public Image languageText;
		public GameObject activeLanguageUi;

		public System.Action updateLanguage;

		#region Property

		public string language
		{
			get;
			set;
		}

		#endregion

		#region LifeCycle

		protected override void Start()
		{
			base.Start();

			languageButton.onClick.AddListener(OnLanguageClick);
			// language must be assigned before Start runs, as LanguageChangeControl does right
			// after cloning the button.
			if (Game.instance.currentLanguage == language)
			{
				activeLanguageUi.SetActive(true);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			languageButton.onClick.RemoveListener(OnLanguageClick);
		}

		#endregion

		#region Listener

		void OnLanguageClick()
		{
			OnLanguageChange(language);
		}

		void OnLanguageChange(string lang)
		{
			// Clicking the language already in use does nothing.
			if (Game.instance.currentLanguage != lang)
			{
				PopupUtils.OkCancelPopupShow("Shop Heroes", Game.instance.text.GetText("game_need_restart", true, true, false), () => {
					Game.instance.ChangeLanguage(lang, true, true);
				}, () => {
					Utils.Fire(updateLanguage);
				}, false, true, true, false, false, "ok", AlertPopupControl.Button.Mode.Positive, AlertPopupControl.Button.Mode.Negative);
			}
		}

		#endregion
	}
}
