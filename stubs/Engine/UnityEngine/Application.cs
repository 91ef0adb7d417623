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
		public static string persistentDataPath { get { return EngineLoop.PersistentDataPath; } }
		public static string bundleIdentifier { get; set; } = "";
		public static string identifier { get { return bundleIdentifier; } }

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

		public static void Quit()
		{
			EngineLoop.QuitRequested = true;
		}
	}
}
