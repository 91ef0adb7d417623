using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// First step of Bootstrap.StartGame, before Game.Init: checks that the scene gives the game
	/// what it cannot start without (the build settings, a folder for its persistent data) and
	/// switches the game log on for dev builds. When a check fails it logs why and disables
	/// Bootstrap, which then never starts the game.
	/// </summary>
	public static class RegisterCore
	{
		static bool _initialized = false;
		public static bool initialized { get { return _initialized; } }

		public static void Initialize()
		{
			Bootstrap bootstrap = Bootstrap.instance;
			if (bootstrap.buildSettings == null)
			{
				Debug.LogError("RegisterCore: Bootstrap has no BuildSettings, the game cannot start");
				bootstrap.enabled = false;
				return;
			}

			if (string.IsNullOrEmpty(Application.persistentDataPath))
			{
				Debug.LogError("RegisterCore: no persistentDataPath, the game cannot keep its settings");
				bootstrap.enabled = false;
				return;
			}

			Logger.Enable = bootstrap.buildSettings.IsDevVersion();
			Logger.Log(LogCategory.Game, "RegisterCore: version {0}", bootstrap.buildSettings.GetVersion());
			_initialized = true;
		}
	}
}
