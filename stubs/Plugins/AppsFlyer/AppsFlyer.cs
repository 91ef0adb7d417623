// Stands in for the AppsFlyer install-attribution SDK (global static AppsFlyer): it keeps the key and
// the customer id it is given and reports nothing anywhere, launches and in-app events alike.
public static class AppsFlyer
{
	static string _devKey;
	static string _customerUserId;
	static bool _launchTracked;

	public static void setAppsFlyerKey(string key)
	{
		_devKey = key;
	}

	/// <summary>
	/// Marks the launch as tracked once a key is set; no report leaves the machine.
	/// </summary>
	public static void trackAppLaunch()
	{
		if (string.IsNullOrEmpty(_devKey))
		{
			UnityEngine.Debug.LogWarning("AppsFlyer: trackAppLaunch called before setAppsFlyerKey");
			return;
		}
		_launchTracked = true;
	}

	public static void setCustomerUserID(string id)
	{
		_customerUserId = id;
	}

	/// <summary>
	/// An in-app event with its values; reported nowhere.
	/// </summary>
	public static void trackRichEvent(string eventName, System.Collections.Generic.Dictionary<string, string> eventValues)
	{
	}
}
