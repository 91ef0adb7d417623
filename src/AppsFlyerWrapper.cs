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
	}
}
