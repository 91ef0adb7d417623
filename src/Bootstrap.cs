/*
 * Boots the game from a scene object, drives its per-frame update and hosts process-wide services:
 * a registry of objects grouped by ObjectCacheType, the exit and connection-error popups, the FPS
 * counter and a debug status line. Start calls StartGame when autoBoot is set. StartGame keeps the
 * object across scene loads, runs the core initializers and then Game.Init, and OnApplicationQuit
 * calls Game.Shutdown. Other code reaches it through the static instance, which is found by
 * GameObject name on first use. Awake builds the per-type sets, so it must run before any
 * RegisterObject call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = Bellanor.Debug;
using System.Text;

public class Bootstrap : MonoBehaviour {
	/// <summary>
	/// Cached result of the scene lookup. Unity's overloaded == makes a destroyed component compare
	/// equal to null, so the getter searches again after that.
	/// </summary>
	private static Bootstrap _instance;
	public static Bootstrap instance {
		get {
			if (_instance == null) {
				// Requires a GameObject named exactly "Bootstrap" that carries this component in a
				// loaded scene when this is first read.
				_instance = GameObject.Find("Bootstrap").GetComponent<Bootstrap>();
			}
			return _instance;
		}
	}

	public bool exitOnTestErrors = true;

	/// <summary>
	/// Type of objects which wanna be registered to receive global events
	/// </summary>
	public enum ObjectCacheType {
		ActiveIsoSorting,
		ActiveCameraApsectRatio,

		/// <summary>
		/// Not a real kind: its value, 2 here, is the number of kinds and sizes the array in Awake,
		/// so it must stay last and new kinds go above it.
		/// </summary>
		TypeCount
	}

	public Bellanor.BuildSettings buildSettings;

	public bool autoBoot = true;

	/// <summary>
	/// One set per ObjectCacheType, indexed by the enum value; a HashSet holds each registered
	/// object at most once.
	/// </summary>
	private HashSet<UnityEngine.Object>[] _objectCacheType;

	public MasterAudio masterAudioPrefab;

	private void Awake() {
		// Until this runs the array is null, so RegisterObject and GetObjects fail if called
		// before Awake.
		_objectCacheType = new HashSet<UnityEngine.Object>[(int)ObjectCacheType.TypeCount];
		for (int i = 0; i < _objectCacheType.Length; i++) {
			_objectCacheType[i] = new HashSet<UnityEngine.Object>();
		}
	}

	/// <summary>
	/// helper for object to register itself for source event notification
	/// </summary>
	/// <param name="t">Object type</param>
	/// <param name="o">Object instance</param>
	public static void RegisterObject(ObjectCacheType t, UnityEngine.Object o) {
		// Registration is expected only while a Game exists, that is after StartGame has called
		// Game.Init.
		Debug.Assert(Bellanor.Game.instance != null, "object must but enable after game start: {0}", o.name);
		// HashSet.Add returns false when o is already registered, so a double registration reaches
		// Debug.Check as false.
		Debug.Check(instance._objectCacheType[(int)t].Add(o));
	}

	/// <summary>
	/// helper for object to un-register self from this cache 
	/// </summary>
	/// <param name="t">Object type</param>
	/// <param name="o">Object instance</param>
	public static void UnRegisterObject(ObjectCacheType t, UnityEngine.Object o) {
		Debug.Assert(Bellanor.Game.instance != null, "object must but disabled/destroyed before the game shutdown: {0}", o.name);
		// Remove returns false when o was never registered or was already removed, and that result
		// goes to Debug.Check.
		Debug.Check(instance._objectCacheType[(int)t].Remove(o));
	}

	/// <summary>
	/// Same, and with silent the object may already be gone from the cache or the game already
	/// shut down (objects destroyed with the scene): nothing is checked then.
	/// </summary>
	public static void UnRegisterObject(ObjectCacheType t, UnityEngine.Object o, bool silent) {
		if (!silent) {
			UnRegisterObject(t, o);
			return;
		}
		// The silent path checks the instance and its cache for null and ignores Remove's result
		// instead of checking it.
		if (instance != null && instance._objectCacheType != null) {
			instance._objectCacheType[(int)t].Remove(o);
		}
	}

	/// <summary>
	/// Returns the live set, not a copy, so an object registering or unregistering itself during
	/// enumeration makes the enumerator throw.
	/// </summary>
	public IEnumerable<UnityEngine.Object> GetObjects(ObjectCacheType t) {
		return _objectCacheType[(int)t];
	}

	public List<TextAsset> Languages;

	/// <summary>
	/// The language codes of Languages, in order: each asset's name after its last '_', '-' or
	/// '.' (the whole name when it has none), which is what Game matches with EndsWith.
	/// </summary>
	public List<string> languages {
		get {
			List<string> codes = new List<string>();
			if (Languages == null) {
				return codes;
			}
			foreach (TextAsset asset in Languages) {
				// Null entries are skipped, so codes can be shorter than Languages, and indexes
				// then no longer line up.
				if (asset == null) {
					continue;
				}
				string name = asset.name;
				// Splits at the last separator of any of the three kinds: "strings_en" gives "en",
				// "lang.pt-BR" gives "BR", and "english" has none and is kept whole.
				int cut = name.LastIndexOfAny(new char[] { '_', '-', '.' });
				codes.Add(cut >= 0 ? name.Substring(cut + 1) : name);
			}
			return codes;
		}
	}

	/// <summary>
	/// Whether the game runs embedded in a web portal's page. This build runs as a program of its
	/// own, never inside one of them.
	/// </summary>
	public static bool insideFacebookCanvas { get { return false; } }
	public static bool insideKongregate { get { return false; } }
	public static bool insideMiniclip { get { return false; } }
	public static bool insideU77 { get { return false; } }
	public static bool insideArmorGames { get { return false; } }

	void Start() {
		// With autoBoot off, other code must call StartGame, or Game is never initialized and
		// Update only checks the key.
		if (autoBoot) {
			StartGame();
		}
	}

	public void StartGame() {
		Bellanor.AppsFlyerWrapper.Init();
		// Keeps this object, and with it the components added next, alive across scene loads.
		DontDestroyOnLoad(gameObject);
		gameObject.AddComponent<Bellanor.CrashHandler>();
		DisplayFps(true);

		Bellanor.RegisterCore.Initialize();

		// Checked again after the core registration: if the component is disabled by then,
		// Game.Init and the audio prefab are skipped, and Update and OnApplicationQuit also stay
		// idle.
		if (!enabled) {
			return;
		}

		Bellanor.Game.Init();
		Instantiate(masterAudioPrefab);
	}

	public void OnApplicationQuit() {
		// Mirrors StartGame, so Game.Shutdown runs only when this component is enabled.
		if (!enabled) {
			return;
		}

		Bellanor.Game.Shutdown();
	}

	void Update() {
		if (!enabled) {
			return;
		}

		// update game first
		if (Bellanor.Game.instance != null) {
			Bellanor.Game.instance.Update();
		}

		// GetKeyDown is true only on the frame the key goes down, so holding Escape opens one
		// popup, and the guard in ShowExitPopup blocks repeats while it is open.
		if (Input.GetKeyDown(KeyCode.Escape)) {
			ShowExitPopup();
		}
	}

	Bellanor.OkCancelPopupControl _exitPopup;

	public void ShowExitPopup() {
		if (_exitPopup != null) {
			return;
		}

		// Uses a fixed English prompt while Game.instance.data is null and the localized text
		// otherwise. The callback clears _exitPopup for either answer, so Escape can reopen it,
		// and it quits only on OK.
		_exitPopup = Bellanor.OkCancelPopupControl.ShowDialog(
			Bellanor.Game.instance.data == null ? "Exit Game ?" : Bellanor.Game.instance.text.GetText("exit_game_question"),
			(result) => {
				if (result) {
					Bellanor.Utils.Quit();
				}
				_exitPopup = null;
			},
			true
		);
	}

	Bellanor.OKPopupControl _connectionErrorPopup;
	public Bellanor.OKPopupControl ShowConnectionErrorPopup(Bellanor.Game.ServerSocketState previousState, ushort code) {
		// A normal disconnect shows nothing, and neither does a second error while the first popup
		// is open. Both cases return null, so callers must check the result.
		if (code == Bellanor.Game.ServerDisconnectedEvent.DISCONNECTED_NORMAL) {
			return null;
		}

		if (_connectionErrorPopup != null) {
			return null;
		}

		string topTitle, popupText;
		bool shouldShowAction = true;
		// Specific codes are tested first, and any other code falls to the two generic branches
		// picked by previousState. Example: code 42 after being Connected gives the
		// connection_lost title and the connection_lost_body text followed by " (42)".
		if (code == Bellanor.Game.ServerDisconnectedEvent.DISCONNECTED_GAME_SERVER_NOT_FOUND) {
			topTitle = Bellanor.Game.instance.text.GetText("cannot_connect");
			popupText = Bellanor.Game.instance.text.GetText("cannot_connect_body");
		} else if (code == Bellanor.Game.ServerDisconnectedEvent.DISCONNECTED_DUPLICATE) {
			topTitle = Bellanor.Game.instance.text.GetText("connection_lost");
			popupText = Bellanor.Game.instance.text.GetText("connection_lost_duplicate");
		} else if (code == Bellanor.Game.ServerDisconnectedEvent.DISCONNECTED_ACCOUNT_LOCKED) {
			topTitle = Bellanor.Game.instance.text.GetText("connection_lost");
			popupText = Bellanor.Game.instance.text.GetText("account_under_review");
		} else if (code == Bellanor.Game.ServerDisconnectedEvent.DISCONNECTED_STATIC_DATA_CODE_CRC_ERROR) {
			topTitle = Bellanor.Game.instance.text.GetText("cannot_connect");
			popupText = string.Format("{0} ({1})", Bellanor.Game.instance.text.GetText("new_version_available"), code);
		} else if (code == Bellanor.Game.ServerDisconnectedEvent.DISCONNECTED_WHILE_PLAYIING) {
			topTitle = Bellanor.Game.instance.text.GetText("reconnecting");
			popupText = Bellanor.Game.instance.text.GetText("reconnecting_body");
			// This case hides the OK button further down.
			shouldShowAction = false;
		} else if (previousState == Bellanor.Game.ServerSocketState.Connected) {
			topTitle = Bellanor.Game.instance.text.GetText("connection_lost");
			popupText = string.Format("{0} ({1})", Bellanor.Game.instance.text.GetText("connection_lost_body"), code);
		} else {
			topTitle = Bellanor.Game.instance.text.GetText("cannot_connect");
			popupText = string.Format("{0} ({1})", Bellanor.Game.instance.text.GetText("cannot_connect_body"), code);
		}

		_connectionErrorPopup = Bellanor.OKPopupControl.ShowDialog(popupText, delegate {
			// Clearing the field on close lets the next error show a popup.
			_connectionErrorPopup = null;
		}, true);
		// Title and button state are set on the popup object after ShowDialog has created it.
		_connectionErrorPopup.topTitle.text = topTitle;
		_connectionErrorPopup.okButton.gameObject.SetActive(shouldShowAction);
		return _connectionErrorPopup;
	}


	public void DisplayFps(bool visible) {
		Bellanor.FpsDisplay fps = GetComponent<Bellanor.FpsDisplay>();
		// Adds at most one FpsDisplay and removes it when hidden. Either branch does nothing when
		// the component is already in the wanted state.
		if (visible && fps == null) {
			gameObject.AddComponent<Bellanor.FpsDisplay>();
		} else if (visible == false && fps != null) {
			DestroyObject(fps);
		}
	}

    GUIStyle guiHudInfoStyle;

	string _debugInfoVersion;
	string _debugInfoMem;

	bool _displayDebugString = false;
	/// <summary>
	/// With BELLANOR_DEBUG undefined, calls to this method are removed at compile time and the
	/// overlay can never be turned on.
	/// </summary>
	[Conditional("BELLANOR_DEBUG")]
	public void ToggleDebugDisplayString() {
		_displayDebugString = !_displayDebugString;
	}

	void OnGUI() {
		// Draws only after Game exists, because the line below reads Game.instance throughout.
		if (Bellanor.Game.instance != null && _displayDebugString) {
			// Built lazily here because GUI.skin may only be used from inside OnGUI.
			if (guiHudInfoStyle == null) {
				guiHudInfoStyle = new GUIStyle(GUI.skin.label);
				guiHudInfoStyle.normal.textColor = Color.white;
				guiHudInfoStyle.fontSize = 18;
				guiHudInfoStyle.alignment = TextAnchor.MiddleLeft;
			}

			StringBuilder sb = new StringBuilder(128);
			// Built on the first drawn frame and reused after that.
			if (_debugInfoVersion == null) {
				_debugInfoVersion = string.Format("|{0}|", instance.buildSettings.GetVersion());
			}
			sb.Append(_debugInfoVersion);

			if (Bellanor.AuthenticationManager.instance.currentAuthentication != null) {
				sb.Append(Bellanor.AuthenticationManager.instance.currentAuthentication);
				sb.Append("|");
			}

			if (Bellanor.Game.instance.serverState == Bellanor.Game.ServerSocketState.Connected) {
				if (Bellanor.Game.instance.user != null && !string.IsNullOrEmpty(Bellanor.Game.instance.user.PlayerName)) {
					sb.Append(Bellanor.Game.instance.user.PlayerName);
					sb.Append("@");
				}
				sb.Append(Bellanor.Game.instance.serverAddress);
				sb.Append("|");
			}

			Bellanor.FpsDisplay fps = GetComponent<Bellanor.FpsDisplay>();
			if (fps != null) {
				// fps
				sb.Append("fps:");
				sb.Append((int)fps.averagefps);

				// peak 
				sb.Append(" peak:");
				// worseTime is scaled by 1000 and truncated, so 0.0334 shows as 33ms.
				sb.Append((int)(fps.worseTime * 1000));
				sb.Append("ms|");
			}

			// mem
			if (Time.frameCount % 60 == 0 || _debugInfoMem == null) {
				// Dividing by 1048576 turns bytes into MiB, so 52428800 bytes shows as 50.0.
				float mono = Profiler.GetMonoUsedSize() / 1048576.0f;
				float reserved = Profiler.GetTotalReservedMemory() / 1048576.0f;
				float allocated = Profiler.GetTotalAllocatedMemory() / 1048576.0f;
				float gc = GC.GetTotalMemory(false) / 1048576.0f;
				// The first pair adds the managed heap in use to both the total allocated and the
				// total reserved memory.
				_debugInfoMem = string.Format("mem:{0:0.0}/{1:0.0} gc:{2:0.0}|", allocated + mono, reserved + mono, gc);
			}
			sb.AppendFormat(_debugInfoMem);

			if (Bellanor.Game.instance.serverState == Bellanor.Game.ServerSocketState.Connected) {
				sb.Append("ack: ");
				sb.Append(Bellanor.Game.instance.webSocketSendId);
				sb.Append("/");
				sb.Append(Bellanor.Game.instance.webSocketAckdId);
				// When the last sent id and the last acknowledged id differ, the line adds a
				// waiting marker.
				if (Bellanor.Game.instance.webSocketSendId != Bellanor.Game.instance.webSocketAckdId) {
					sb.Append("<- waiting...");
				}
				sb.Append("|");
			}

			// put it in screen bottom
			int width = Screen.width;
			int height = 20;
			// A 20-pixel strip across the full screen width, at the bottom edge.
			GUI.Label(new Rect(0, Screen.height - height, width, height), sb.ToString(), guiHudInfoStyle);
		}
	}
}
