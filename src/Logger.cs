using System;

namespace Bellanor
{
	/// <summary>
	/// Tagged game log. Lines go to the engine log as "[Category] text". Callers pass either a
	/// preformatted line or a format with its arguments; logging never throws.
	/// </summary>
	public static class Logger
	{
		/// <summary>
		/// Master switch; RegisterCore sets it from the build settings (on in dev builds).
		/// </summary>
		public static bool Enable = true;

		public static void Log(LogCategory category, string format, params object[] args)
		{
			if (!Enable)
				return;

			UnityEngine.Debug.Log(Format(category, format, args));
		}

		/// <summary>
		/// Without arguments the text is taken as is, so a preformatted line holding braces (JSON)
		/// is not read as a format. A bad format keeps the text and appends the arguments.
		/// </summary>
		public static string Format(LogCategory category, string format, object[] args)
		{
			string text = format ?? "null";
			if (args != null && args.Length > 0)
			{
				try
				{
					text = string.Format(System.Globalization.CultureInfo.InvariantCulture, text, args);
				}
				catch (FormatException)
				{
					text = text + " " + string.Join(" ", Array.ConvertAll(args, a => a == null ? "null" : a.ToString()));
				}
			}
			return "[" + category + "] " + text;
		}
	}
}
