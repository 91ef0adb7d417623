/*
 * Sends GameAnalytics design and error events and a sign-in identity, with every call skipped in
 * dev builds. It also times a load between a BeginLoading/EndLoading pair, which share two static
 * fields. The first completed load on a device is reported under separate event names, tracked by
 * a persisted cookie flag.
 */
using UnityEngine;

namespace Bellanor
{
	public sealed class Analytics
	{
		private static float _beginLoadingTime;
		private static bool _firstLoading;

		public static bool Enable
		{
			get { return !Bootstrap.instance.buildSettings.IsDevVersion(); }
		}

		public static void LogSignIn(string playerId, string secretKey)
		{
			if (Enable)
			{
				GA.SettingsGA.SetCustomUserID(playerId);
				// Each sign-in starts a new session id.
				GA.API.GenericInfo.SetSessionUUID(System.Guid.NewGuid().ToString());
				GA.SettingsGA.Build = Bootstrap.instance.buildSettings.GetVersion();
			}
		}

		public static void LogEvent(string e)
		{
			if (Enable)
			{
				GA.API.Design.NewEvent(e, 1f);
			}
		}

		public static void LogEvent(string e, float value)
		{
			if (Enable)
			{
				GA.API.Design.NewEvent(e, value);
			}
		}

		public static void BeginLoading()
		{
			if (Enable)
			{
				// A cookie value of 0, the default when the key is absent, means no load has
				// finished yet on this device.
				_firstLoading = Game.instance.gameCookie.GetInt("firstLoading", 0) == 0;
				if (_firstLoading)
				{
					LogEvent("Loading:FirstBegin");
				}
				else
				{
					LogEvent("Loading:Begin");
				}
				_beginLoadingTime = Time.time;
			}
		}

		public static void EndLoading()
		{
			if (Enable)
			{
				if (_firstLoading)
				{
					// Seconds since BeginLoading, e.g. begin at 2.5 and end at 10.0 reports 7.5;
					// without a prior BeginLoading the start time is still 0.
					LogEvent("Loading:FirstTotalTime", Time.time - _beginLoadingTime);
					// Flushing persists the flag so later loads report the non-first events.
					Game.instance.gameCookie.SetInt("firstLoading", 1);
					Game.instance.gameCookie.Flush();
				}
				else
				{
					LogEvent("Loading:TotalTime", Time.time - _beginLoadingTime);
				}
			}
		}

		public static void LogAssert(string message)
		{
			if (Enable)
			{
				GA.API.Error.NewErrorEvent(GA_Error.SeverityType.error, message);
			}
		}
	}
}
