// Stands in for the one websocket-sharp member the game calls that the NuGet build
// (WebSocketSharp-netstandard 1.0.1, the real client) lacks: Logger.SetOutput of the Unity build.
using System;

namespace WebSocketSharp
{
	public static class LoggerExtensions
	{
		/// <summary>
		/// Sets the action every log line of this logger is written to (the Output property of the
		/// package's Logger); null restores the package's default output.
		/// </summary>
		public static void SetOutput(this Logger logger, Action<LogData, string> output)
		{
			logger.Output = output;
		}
	}
}
