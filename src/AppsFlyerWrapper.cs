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
			TrackEvent("offer_wall_reward", values);
		}

		public static void TrackNewsClosed()
		{
			TrackEvent("news_closed", new System.Collections.Generic.Dictionary<string, string>());
		}

		/// <summary>
		/// The AppsFlyer stand-in has no in-app event call, so the event goes to the game log only.
		/// </summary>
		private static void TrackEvent(string eventName, System.Collections.Generic.Dictionary<string, string> values)
		{
			var parts = new System.Collections.Generic.List<string>();
			foreach (var pair in values)
				parts.Add(pair.Key + "=" + pair.Value);
			Logger.Log(LogCategory.Game, "AppsFlyer event {0} {1}", eventName, string.Join(",", parts.ToArray()));
		}
	}
}
