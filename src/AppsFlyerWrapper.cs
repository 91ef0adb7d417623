namespace Bellanor
{
	public sealed class AppsFlyerWrapper
	{
		public static void Init()
		{
			// The key is set before the launch is reported.
			AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
			AppsFlyer.trackAppLaunch();
		}

		public static void LogSignIn(string playername)
		{
			AppsFlyer.setCustomerUserID(playername);
		}

		/// <summary>
		/// An offer wall reward (Tapjoy), with the rewarded item and the local time of the reward.
		/// </summary>
		public static void TrackOfferWall(string itemId, string time)
		{
			var values = new System.Collections.Generic.Dictionary<string, string>();
			values["item_id"] = itemId;
			values["time"] = time;
			AppsFlyer.trackRichEvent("offer_wall_reward", values);
		}

		public static void TrackNewsClosed()
		{
			AppsFlyer.trackRichEvent("news_closed", new System.Collections.Generic.Dictionary<string, string>());
		}
	}
}
