using System.Collections.Generic;
using UnityEngine;
using Helpshift;

namespace Bellanor
{
	/// <summary>
	/// The game's own wrapper around the Helpshift support SDK, behind the help centre buttons
	/// (HelpControl, SettingsControl): the FAQ, a conversation with support and the rate-the-app
	/// alert. The SDK is installed on first use; the FAQ and the conversation carry the player
	/// (id, name) and the details support asks about (level, gold, gems, city, version).
	/// </summary>
	public class Help
	{
		private static Help _instance;

		private HelpshiftSdk _sdk;

		public static Help instance
		{
			get
			{
				if (_instance == null)
					_instance = new Help();
				return _instance;
			}
		}

		private HelpshiftSdk sdk
		{
			get
			{
				if (_sdk == null)
				{
					// The keys are in the SDK's own configuration.
					_sdk = HelpshiftSdk.getInstance();
					_sdk.install();
				}
				return _sdk;
			}
		}

		public void onShowFAQsClick()
		{
			sdk.showFAQs(PlayerConfig());
		}

		public void onShowConversationClick()
		{
			sdk.showConversation(PlayerConfig());
		}

		public void onShowReviewReminderClick()
		{
			sdk.showAlertToRateApp("market://details?id=" + Application.identifier);
		}

		/// <summary>
		/// Signs the player in to support and gives the details shown beside the questions.
		/// </summary>
		private Dictionary<string, object> PlayerConfig()
		{
			Dictionary<string, object> config = new Dictionary<string, object>();
			User user = Game.instance.user;
			if (user == null)
				return config;

			sdk.login(user.Id, user.PlayerName.value, null);

			Dictionary<string, object> metadata = new Dictionary<string, object>();
			metadata["level"] = (long)user.Level;
			metadata["gold"] = (long)user.Gold;
			metadata["gems"] = (long)user.Gems;
			metadata["city"] = user.City != null ? user.City.name.value : string.Empty;
			metadata["version"] = Bootstrap.instance.buildSettings.GetVersion();
			config[HelpshiftSdk.HSCUSTOMMETADATAKEY] = metadata;
			return config;
		}
	}
}
