using System;

namespace Bellanor
{
	/// <summary>
	/// The game's checks and logs. Inside namespace Bellanor it hides UnityEngine.Debug. A failed
	/// Assert or Check logs an error with its call stack and the game goes on, as Unity's Assert
	/// does. Check is for calls whose side effect matters (Check(set.Add(o))): it is a plain method,
	/// so its argument is evaluated in every build.
	/// </summary>
	public static class Debug
	{
		public static void Assert(bool condition)
		{
			if (!condition)
				Fail("Assertion failed");
		}

		public static void Assert(bool condition, string message)
		{
			if (!condition)
				Fail("Assertion failed: " + message);
		}

		public static void Assert(bool condition, string format, params object[] args)
		{
			if (!condition)
				Fail("Assertion failed: " + SafeFormat(format, args));
		}

		public static void Check(bool condition)
		{
			if (!condition)
				Fail("Check failed");
		}

		/// <summary>
		/// Logs a warning when the condition does not hold.
		/// </summary>
		public static void Warning(bool condition, string message)
		{
			if (!condition)
				UnityEngine.Debug.LogWarning("Warning: " + message);
		}

		public static void Log(object message)
		{
			UnityEngine.Debug.Log(message);
		}

		public static void LogError(object message)
		{
			UnityEngine.Debug.LogError(message);
		}

		static void Fail(string message)
		{
			// Frame 0 is Fail, frame 1 the Assert/Check overload: the stack starts at the caller.
			UnityEngine.Debug.LogError(message + "\n" + new System.Diagnostics.StackTrace(2, true));
		}

		static string SafeFormat(string format, object[] args)
		{
			if (format == null)
				return "null";
			if (args == null || args.Length == 0)
				return format;
			try
			{
				return string.Format(format, args);
			}
			catch (FormatException)
			{
				return format;
			}
		}
	}
}
