// Stands in for the Opencoding in-game debug console (Opencoding.Console.DebugConsole): it keeps
// whether the console is switched on and draws nothing.
using UnityEngine;

namespace Opencoding.Console
{
	public class DebugConsole : MonoBehaviour
	{
		static DebugConsole _instance;

		[SerializeField]
		bool _active;

		/// <summary>
		/// The console of the scene; as the plug-in's prefab does, one is made (and kept across
		/// scene loads) when the scene has none.
		/// </summary>
		public static DebugConsole instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<DebugConsole>();
					if (_instance == null)
					{
						GameObject go = new GameObject("DebugConsole");
						DontDestroyOnLoad(go);
						_instance = go.AddComponent<DebugConsole>();
					}
				}
				return _instance;
			}
		}

		/// <summary>Whether the console can be opened.</summary>
		public bool Active
		{
			get { return _active; }
			set { _active = value; }
		}

		void Awake()
		{
			if (_instance == null)
			{
				_instance = this;
			}
		}

		void OnDestroy()
		{
			if (_instance == this)
			{
				_instance = null;
			}
		}
	}
}
