/*
 * Opens the settings screen as a popup window, cloning settingsPrefab at init and keeping the
 * clone in settingsControl.
 */
using UnityEngine;
namespace Bellanor {
	public class ViewSettings : View {
		public SettingsControl settingsPrefab;
		public SettingsControl settingsControl;

		protected override void OnViewInit() {
            settingsControl = Control.Clone<SettingsControl>(settingsPrefab);
            WindowManager.instance.SetPopupWindow(settingsControl);
        }
	}
}
