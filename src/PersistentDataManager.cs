using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// Keeps the player's local data (the game cookie) written to disk during play: once the
	/// player's data is ready (Init, from User.Init) it flushes the cookie every SAVE_INTERVAL
	/// seconds and when the application pauses or quits. Game turns it off (enable) while the
	/// player visits another shop and at shutdown.
	/// </summary>
	public class PersistentDataManager : MonoBehaviour
	{
		public const float SAVE_INTERVAL = 30f;

		public bool enable = true;

		bool _initialized = false;
		public bool initialized { get { return _initialized; } }

		float _sinceSave = 0f;

		public void Init()
		{
			_initialized = true;
			_sinceSave = 0f;
		}

		void Update()
		{
			if (!_initialized || !enable)
				return;

			_sinceSave += Time.deltaTime;
			if (_sinceSave >= SAVE_INTERVAL)
			{
				_sinceSave = 0f;
				Save();
			}
		}

		void OnApplicationPause(bool paused)
		{
			if (paused)
				Save();
		}

		void OnApplicationQuit()
		{
			Save();
		}

		public void Save()
		{
			if (!_initialized || !enable || Game.instance == null)
				return;
			Game.instance.gameCookie.Flush();
		}
	}
}
