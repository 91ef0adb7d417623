// Stand-in for UnityEngine.Debug (Unity engine log). Messages go to EngineLoop.Log (standard error by default)
// and to Application.logMessageReceived; drawing calls draw nothing.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>A "Development Build" player (false by default, as a release player); the host may set it.</summary>
		public static bool isDebugBuild { get; set; }

		private static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			TextWriter().WriteLine((type == LogType.Log ? "" : type + ": ") + text);
			Application.RaiseLog(text, "", type);
		}

		private static System.IO.TextWriter TextWriter()
		{
			return EngineLoop.Log ?? System.IO.TextWriter.Null;
		}

		public static void Log(object message) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }

		public static void Assert(bool condition)
		{
			if (!condition)
				Write(LogType.Assert, "Assertion failed");
		}
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}
}
