// Plain stand-in for the game's own wrapper around the Helpshift support SDK (FAQ, contact-us
// conversation, rate-the-app reminder). That SDK is an outside support service and is not part of
// this build, so each call only logs that the support SDK is not available.
namespace Bellanor
{
	/// <summary>
	/// Entry point of the help centre buttons (HelpControl, SettingsControl). Each call would open the
	/// matching support SDK screen; without the SDK it logs and nothing opens.
	/// </summary>
	public class Help
	{
		private static Help _instance;

		public static Help instance
		{
			get
			{
				if (_instance == null)
					_instance = new Help();
				return _instance;
			}
		}

		public void onShowFAQsClick()
		{
			LogUnavailable("FAQs");
		}

		public void onShowConversationClick()
		{
			LogUnavailable("conversation");
		}

		public void onShowReviewReminderClick()
		{
			LogUnavailable("review reminder");
		}

		private static void LogUnavailable(string screen)
		{
			Logger.Log(LogCategory.Game, "Help: cannot show {0}: support SDK not available in this build", screen);
		}
	}
}
