// Stand-in for UnityEngine.Application (Unity engine player settings). A desktop player; persistentDataPath is a
// folder the host names (EngineLoop.PersistentDataPath); OpenURL/ExternalEval open or run nothing, they are recorded.
using System;

namespace UnityEngine
{
	public static class Application
	{
		public static RuntimePlatform platform { get { return EngineLoop.Platform; } }
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static bool isConsolePlatform { get { return false; } }
		public static bool isFocused { get { return true; } }
		public static string persistentDataPath { get { return EngineLoop.PersistentDataPath; } }
		public static string temporaryCachePath { get { return System.IO.Path.GetTempPath(); } }
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		public static string streamingAssetsPath { get { return System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		/// <summary>The page URL of a web player; empty outside a browser.</summary>
		public static string absoluteURL { get; set; } = "";
		public static string srcValue { get { return ""; } }
		public static string version { get; set; } = "1.0";
		public static string unityVersion { get { return "5.6.0f3"; } }
		public static string bundleIdentifier { get; set; } = "";
		public static string identifier { get { return bundleIdentifier; } }
		public static string productName { get; set; } = "";
		public static string companyName { get; set; } = "";
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		public static event Action<string, string, LogType> logMessageReceived;

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}

		/// <summary>Records the URL in EngineLoop.OpenedUrls; no browser is started.</summary>
		public static void OpenURL(string url)
		{
			EngineLoop.OpenedUrls.Add(url);
			Debug.Log("Application.OpenURL: " + url);
		}

		/// <summary>There is no page to run script in: recorded in EngineLoop.OpenedUrls, not run.</summary>
		public static void ExternalEval(string script)
		{
			EngineLoop.OpenedUrls.Add("javascript:" + script);
		}

		public static void ExternalCall(string functionName, params object[] args)
		{
			EngineLoop.OpenedUrls.Add("javascript:" + functionName);
		}

		public static void Quit()
		{
			EngineLoop.QuitRequested = true;
		}

		public static void CaptureScreenshot(string filename)
		{
		}
	}
}
