using System;
using System.IO;
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// Added to Bootstrap at start: an exception nobody caught is logged and appended, with the
	/// time and the build version, to crash.log in the persistent data folder, so a crash report
	/// survives the process.
	/// </summary>
	public class CrashHandler : MonoBehaviour
	{
		public const string FILE_NAME = "crash.log";

		void Awake()
		{
			AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
		}

		void OnDestroy()
		{
			AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
		}

		void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Report(e.ExceptionObject as Exception);
		}

		public void Report(Exception exception)
		{
			string version = "?";
			try
			{
				Bootstrap bootstrap = Bootstrap.instance;
				if (bootstrap != null && bootstrap.buildSettings != null)
					version = bootstrap.buildSettings.GetVersion();
			}
			catch (Exception)
			{
				// The report must not fail on a scene already torn down.
			}

			string text = string.Format("{0:u} version {1}\n{2}\n\n", DateTime.UtcNow, version, exception);
			Debug.LogError("CrashHandler: " + text);
			try
			{
				string folder = Application.persistentDataPath;
				if (!string.IsNullOrEmpty(folder))
				{
					Directory.CreateDirectory(folder);
					File.AppendAllText(Path.Combine(folder, FILE_NAME), text);
				}
			}
			catch (Exception)
			{
				// Nothing else can be done for a crash report that cannot be written.
			}
		}
	}
}
