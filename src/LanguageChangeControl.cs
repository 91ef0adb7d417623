/*
 * Builds the scrollable language picker. On Start it sizes the scroll content for one slab per
 * language in Bootstrap's list. It then clones a LanguageButtonControl per language under
 * contentPanel and gives each the label sprite for its code.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Bellanor
{
	public class LanguageChangeControl : Control
	{
		public VerticalLayoutGroup parentLayoutGroup;
		public LanguageButtonControl languageButtonPrefab;
		public RectTransform contentPanel;
		public ScrollRect scrollRect;

		private float _languageSlabHeight;
		private List<LanguageButtonControl> _languageButtons;

		#region LifeCycle

		protected override void Start()
		{
			base.Start();

			_languageButtons = new List<LanguageButtonControl>(Bootstrap.instance.languages.Count);
			_languageSlabHeight = languageButtonPrefab.languageBG.rectTransform.sizeDelta.y;
			// Capacity equals the language count set above. For example, 80-unit slabs with
			// spacing 10 and 5 languages give a content height of 450.
			scrollRect.content.sizeDelta = new Vector2(scrollRect.content.sizeDelta.x, (_languageSlabHeight + parentLayoutGroup.spacing) * _languageButtons.Capacity);

			AddLanguages();
		}

		#endregion

		#region UI

		private void AddLanguages()
		{
			foreach (string lang in Bootstrap.instance.languages)
			{
				LanguageButtonControl languageButton = Control.Clone(languageButtonPrefab);
				languageButton.SetParent(contentPanel);
				languageButton.language = lang;
				// Label sprites are looked up by "icon_lang_" plus the language code.
				languageButton.languageText.sprite = Game.instance.assets.GetTexture("icon_lang_" + lang);
				_languageButtons.Add(languageButton);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Only the list of references is dropped here; the cloned buttons are not destroyed by
			// this method.
			_languageButtons.Clear();
			_languageButtons = null;
		}

		#endregion
	}
}
