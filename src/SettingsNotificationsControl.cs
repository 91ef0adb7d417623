/*
 * Shows push-notification switches. Start builds a fixed list of six setting names, clones a
 * toggle row for each, and hands each row to its SettingInfo. Each SettingInfo binds one name to
 * one row: it loads the user's stored value and the localized label, and on every click writes the
 * flipped value back to the user's settings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace Bellanor
{
	/// <summary>
	/// Pairs a setting name with its toggle row. The name must be set before SetToggle, which uses
	/// it for both the stored value and the label text.
	/// </summary>
	class SettingInfo
	{
		public string name;
		private ToggleSettingControl _toggleControl;

		//==========================================
		//
		//==========================================
		public void SetToggle(ToggleSettingControl toggle)
		{
			_toggleControl = toggle;
			_toggleControl.button.onClick.AddListener(OnSetting);

			// initialise toggle value
			bool toggled = Game.instance.user.Settings.GetSetting(name);
			// Setting isToggled repaints the row, so the row shows the stored value at once.
			_toggleControl.isToggled = toggled;
			toggle.descriptionText.text = Game.instance.text.GetText(name);
		}
		//==========================================
		//
		//==========================================
		void OnSetting()
		{
			_toggleControl.isToggled = !_toggleControl.isToggled;
			// The stored value follows the row's flipped state, so the row and the user's settings
			// match after each click.
			Game.instance.user.Settings.SetSetting(name, _toggleControl.isToggled);
		}
	}

	public class SettingsNotificationsControl : Control
	{
		public ToggleSettingControl settingTogglePrefab;
		public RectTransform content;
		private List<SettingInfo> _settings;
		//==========================================
		//
		//==========================================
		protected override void Start()
		{
			base.Start();
			_settings = new List<SettingInfo>()
			{
				new SettingInfo() { name = "craft_push_notifications" },
				new SettingInfo() { name = "quest_push_notifications" },
				new SettingInfo() { name = "trade_push_notifications" },
				new SettingInfo() { name = "module_upgrade_push_notifications" },
				new SettingInfo() { name = "pvp_push_notifications" },
				new SettingInfo() { name = "daily_push_notifications" }
			};

			foreach (var setting in _settings)
			{
				var toggle = Clone(settingTogglePrefab);
				toggle.SetParent(content);
				setting.SetToggle(toggle);
			}
		}
		//==========================================
		//
		//==========================================
		protected override void OnDestroy()
		{
			base.OnDestroy();
		}
	}
}
