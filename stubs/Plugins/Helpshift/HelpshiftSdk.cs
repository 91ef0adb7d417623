// Stands in for the Helpshift support SDK (Helpshift.HelpshiftSdk): the support service is outside
// this build, so each call is written to the Unity log and no help screen, conversation or rating
// alert opens.
using System.Collections.Generic;
using UnityEngine;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		/// <summary>The config key of the player's details shown to the support staff.</summary>
		public const string HSCUSTOMMETADATAKEY = "hs-custom-metadata";

		static HelpshiftSdk _instance;

		public static HelpshiftSdk getInstance()
		{
			if (_instance == null)
			{
				_instance = new HelpshiftSdk();
			}
			return _instance;
		}

		/// <summary>Sets the SDK up from its own configuration (keys, domain, app id).</summary>
		public void install()
		{
			Log("install");
		}

		public void login(string identifier, string userName, string email)
		{
			Log("login " + identifier + " (" + userName + ")");
		}

		public void showFAQs(Dictionary<string, object> configMap)
		{
			Log("showFAQs" + Describe(configMap));
		}

		public void showConversation(Dictionary<string, object> configMap)
		{
			Log("showConversation" + Describe(configMap));
		}

		public void showAlertToRateApp(string url)
		{
			Log("showAlertToRateApp " + url);
		}

		static string Describe(Dictionary<string, object> configMap)
		{
			object metadata;
			if (configMap == null || !configMap.TryGetValue(HSCUSTOMMETADATAKEY, out metadata) || !(metadata is Dictionary<string, object>))
			{
				return string.Empty;
			}
			List<string> parts = new List<string>();
			foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)metadata)
			{
				parts.Add(pair.Key + "=" + pair.Value);
			}
			return " " + string.Join(", ", parts.ToArray());
		}

		static void Log(string message)
		{
			Debug.Log("Helpshift: " + message + " (support service not here)");
		}
	}
}
