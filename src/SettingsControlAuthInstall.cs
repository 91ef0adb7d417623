/*
 * Two store buttons, hooked on Start and unhooked in Shutdown. Each click runs JavaScript in the
 * hosting page through Application.ExternalEval to open a store link in a new browser window.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class SettingsControlAuthInstall : Control
	{
		public ButtonController googlePlayButton;
		public ButtonController appStoreButton;


		protected override void Start()
		{
			base.Start();
			googlePlayButton.onClick.AddListener(OnGooglePlayClick);
			appStoreButton.onClick.AddListener(OnAppStoreClick);
		}

		protected override void Shutdown()
		{
            googlePlayButton.onClick.RemoveListener(OnGooglePlayClick);
            appStoreButton.onClick.RemoveListener(OnAppStoreClick);
			base.Shutdown();
		}

		void OnGooglePlayClick()
		{
			Application.ExternalEval("window.open('http://app.appsflyer.com/YOUR_ANDROID_APP_ID?pid=Kongregate&c=test','_blank')");
		}

		void OnAppStoreClick()
		{
			Application.ExternalEval("window.open('https://app.appsflyer.com/idYOUR_IOS_APP_ID?pid=Kongregate&c=test','_blank')");
		}
	}
}
