/*
 * Lists game options on the settings screen. Start clones one row per key of the settings
 * manager's toggle table, except Fullscreen, and keeps the rows so UpdateToggledGameOptions can
 * refresh them all after outside changes. Update compares the screen's real fullscreen state with
 * the tracked fullscreen row, when there is one, and copies any difference into the settings
 * table.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Bellanor
{
	public class SettingsGameOptionsControl : Control
	{
		public RectTransform content;
		public SettingsGameOptionControl settingsGameOptionPrefab;

		private SettingsGameOptionControl fullscreenGameOption;
		private List<SettingsGameOptionControl> settingsGameOptionControls = new List<SettingsGameOptionControl>();
		//==========================================
		//
		//==========================================
		protected override void Start()
		{
			base.Start();

			foreach (SettingsManager.GameOption gameOption in Game.instance.settingsManager.gameOptionToggles.Keys)
			{
				// Fullscreen options are left out of the row list.
				if (gameOption == SettingsManager.GameOption.Fullscreen)
					continue;

				SettingsGameOptionControl clone = Clone(settingsGameOptionPrefab);
				clone.gameOption = gameOption;
				// The description comes from the settings manager's table under the same option
				// key, and UpdateUI loads the current toggle before the row is parented.
				clone.description.text = Game.instance.settingsManager.gameOptionDescriptions[gameOption];
				clone.UpdateUI();
				clone.SetParent(content);
				settingsGameOptionControls.Add(clone);

				if (gameOption == SettingsManager.GameOption.Fullscreen)
				{
					fullscreenGameOption = clone;
				}
			}
		}
		//==========================================
		//
		//==========================================
		protected override void OnDestroy()
		{
			base.OnDestroy();
		}
		//==========================================
		//
		//==========================================
		public void UpdateToggledGameOptions()
		{
			foreach (SettingsGameOptionControl control in settingsGameOptionControls)
			{
				control.UpdateUI();
			}
		}
		//==========================================
		//
		//==========================================
		void Update()
		{
			// handle changes made not in this control
			if (fullscreenGameOption != null)
			{
				// The table is written only on a mismatch, so a fullscreen change made outside
				// this control is copied once per change, not every frame.
				if (Screen.fullScreen != fullscreenGameOption.isToggled)
				{
					Game.instance.settingsManager.gameOptionToggles[fullscreenGameOption.gameOption] = Screen.fullScreen;
					fullscreenGameOption.UpdateUI();
				}
			}
		}
	}
}
