/*
 * Holds the single running game: the scene managers it looks up, the loaded static and text data,
 * the game state machine, the signed-in and visited users, and one WebSocket link to the game
 * server. Init builds the instance and registers ServerUpdate, UpdateFsm and the start-up manager
 * with a Scheduler, so those three run from Update. Socket callbacks only push into lock-guarded
 * queues. ServerUpdate drains the connection status, parses JSON replies into network events and
 * sends queued requests one at a time, and each reply without an "isLoop" key acknowledges the
 * request in flight. Disconnects either hand over to StateSoftReconnect or tear down the user and
 * return to StateLogin.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using WebSocketSharp;

namespace Bellanor
{
	public class Game : Disposable
    {
	    /// <summary>
	    /// Set by Init and cleared by Shutdown; the static Destroy checks it to choose how objects
	    /// are destroyed.
	    /// </summary>
	    static Game _instance = null;
		public static Game instance { get { return _instance; } }

		/// <summary>
		/// Runs after the field initializers, so gameCookie and the "en" default already exist when
		/// the stored language is loaded.
		/// </summary>
		public Game()
		{
			LoadDefaultLanguage();
			_gameMachine = new Machine("Game");
			_gameMachine.logEnable = true;
		}

		public event EventHandler<ServerConnectedEvent> OnConnected;
		public event EventHandler<ServerDisconnectedEvent> OnDisconnected;

		public class ServerConnectedEvent : EventArgs
		{
		}

		public class ServerDisconnectedEvent : EventArgs
		{
			/// <summary>
			/// InternalOnDisconnected treats DUPLICATE and ACCOUNT_LOCKED as final, and
			/// StateSoftReconnect shows WHILE_PLAYIING in its popup; values from 4000 lie in the
			/// WebSocket close-code range left for applications.
			/// </summary>
			public static ushort DISCONNECTED_NORMAL = 1000;
			public static ushort DISCONNECTED_SHUTDOWN = 1001;
			public static ushort DISCONNECTED_DUPLICATE = 1002;
			public static ushort DISCONNECTED_ACCOUNT_LOCKED = 1003;
			public static ushort DISCONNECTED_GAME_SERVER_NOT_FOUND = 1006;

			public static ushort DISCONNECTED_SETTING_FILE_ERROR = 4000;
			public static ushort DISCONNECTED_STATIC_DATA_ERROR = 4001;
			public static ushort DISCONNECTED_STATIC_DATA_CODE_CRC_ERROR = 4002;
			public static ushort DISCONNECTED_FAT_ERROR = 4004;
			public static ushort DISCONNECTED_BUNDLE_ERROR = 4005;
			public static ushort DISCONNECTED_WHILE_PLAYIING = 4006;

			/// <summary>
			/// previousState is the socket state just before the drop: Connecting when a connect
			/// attempt failed, Disconnecting after a local close. volontary comes from the last
			/// ServerDisconnect call, e.g. true after Relog or GotoLoginScreen.
			/// </summary>
			public ServerDisconnectedEvent(ServerSocketState previousState, ushort code, bool volontary)
			{
				this.previousState = previousState;
				this.code = code;
				this.volontary = volontary;
			}

			public ServerSocketState previousState { get; private set; }
			public ushort code { get; private set; }
			public bool volontary { get; private set; }
		}

		/// <summary>
		/// Written by ServerConnect, ServerDisconnect, the open handler and ServertDisconnected;
		/// the disconnect event copies it to decide between soft reconnect and login.
		/// </summary>
		public enum ServerSocketState
		{
			Connecting,
			Connected,
			Disconnecting,
			Disconnected
		}

		/// <summary>
		/// Whether the connection is kept alive: DISCONNECTED lets it idle, anything above pings
		/// the server every five minutes. Callers that need the link kept during a pause raise it
		/// by one and lower it after (the value counts them).
		/// </summary>
		public enum ServerDisconnectMode
		{
			DISCONNECTED = 0,
			CONNECTED = 1
		}

		public const string KEEP_ALIVE_COMMAND = "KeepAlive";

		/// <summary>
		/// InternalOnConnected sets CONNECTED and InternalOnDisconnected resets it to DISCONNECTED
		/// regardless of its current value.
		/// </summary>
		public ServerDisconnectMode disconnectMode { get; set; }

		Scheduler _gameScheduler;
		public Scheduler gameScheduler { get { return _gameScheduler; } }

		int _frame = 0;
		public int frame { get { return _frame; } }

		float _deltaTime = 0;
		public float deltaTime { get { return _deltaTime; } }

		private User _user = null;
		public User user { get { return _user; } }

		private User _visitingUser = null;
		public User visitingUser { get { return _visitingUser; } }

		public InventoryItemProxy currentChestOpening { get; set; }

		public bool visiting { get { return _visitingUser != null; } }
        /// <summary>
        /// The visited player from StartVisitUser until StopVisitUser, otherwise the signed-in
        /// player, which is null before a connection and after ShutDownGameAndUser.
        /// </summary>
        public User currentShopUser
        {
            get
            {
                if (_visitingUser != null)
                {
                    return _visitingUser;
                }
                return _user;
            }
        }

        bool _exiting = false;
		public bool exiting { get { return _exiting; } }

		/// <summary>
		/// True only inside Shutdown and ShutDownGameAndUser, so objects destroyed during teardown
		/// go at once instead of at frame end.
		/// </summary>
		bool _destroyImmediate = false;

		StaticData _data = null;
		public StaticData data { get { return _data; } }

		TextData _text = null;
		public TextData text { get { return _text; } }

		Machine _gameMachine = null;
		public Machine gameMachine { get { return _gameMachine; } }

		public Chat chat { get; set; }

		ViewManager _views;
		public ViewManager views { get { return _views; } }

		private Cookie _gameCookie = new Cookie();
		public Cookie gameCookie { get { return _gameCookie; } }

		// User data with interface
		AssetManager _assets;
		public AssetManager assets { get { return _assets; } }
		public RecentUnlockManager recentUnlockManager { get; set; }
		PersistentDataManager _persistentData;
		public PersistentDataManager persistentData { get { return _persistentData; } }
		FxManager _fxManager;
		public FxManager fxManager { get { return _fxManager; } }
		SettingsManager _settingsManager;
		public SettingsManager settingsManager { get { return _settingsManager; } }
		SoundManager _soundManager;
		public SoundManager soundManager { get { return _soundManager; } }
		InputManager _inputManager;
		public InputManager inputManager { get { return _inputManager; } }
		Formulas _formulas;
		public Formulas formulas { get { return _formulas; } }
		InfoPanel _infoPanel;
		public InfoPanel infoPanel { get { return _infoPanel; } }
		public PlayerHudControl playerHud { get; set; }
		public System.Object[] detailsArray { get; set; }

		/// <summary>
		/// True while any sequential event waits in the queue, including one held at the head
		/// because it returned Continue.
		/// </summary>
		public bool inSequentialEvents
		{
			get
			{
				return _sequentialNetworkEvents.Count > 0;
			}
		}

		private Payments _paymentsManager;
		public Payments paymentsManager { get { return _paymentsManager; } }

		AdNetworks _adNetworksManager;
		public AdNetworks adNetworksManager { get { return _adNetworksManager; } }

		StartUpManager _startUpManager = new StartUpManager();
		public StartUpManager startUpManager { get { return _startUpManager; } }

		Machine _keepAliveMachine;

		/// <summary>
		/// The font of the scene's FontHolder, for names written in an asian script.
		/// </summary>
		public Font asianFont
		{
			get
			{
				FontHolder holder = GameObject.FindObjectOfType<FontHolder>();
				return holder != null ? holder.asianFont : null;
			}
		}

		/// <summary>
		/// Without text: whether the game's language is Japanese, Korean or Chinese. With text:
		/// whether it holds characters of those scripts.
		/// </summary>
		public bool IsAsianLanguage(string text = null)
		{
			if (text == null)
			{
				// The current language wins, and before any load the default is used; e.g. "zh-TW"
				// or "ja" give true.
				string lang = _currentLanguage ?? _defaultLanguage;
				return lang != null && (lang.StartsWith("ja") || lang.StartsWith("ko") || lang.StartsWith("zh"));
			}

			// Returns on the first character in any listed block; an empty string gives false.
			foreach (char c in text)
			{
				if ((c >= '\u3040' && c <= '\u30FF') ||	// kana
					(c >= '\u3400' && c <= '\u4DBF') ||	// CJK extension A
					(c >= '\u4E00' && c <= '\u9FFF') ||	// CJK ideographs
					(c >= '\uAC00' && c <= '\uD7AF') ||	// hangul syllables
					(c >= '\u1100' && c <= '\u11FF') ||	// hangul jamo
					(c >= '\u3130' && c <= '\u318F') ||	// hangul compatibility jamo
					(c >= '\uFF00' && c <= '\uFFEF'))		// full width forms
					return true;
			}
			return false;
		}

		City _visitingCity;

		/// <summary>
		/// The city on screen: the one being visited, else the player's own.
		/// </summary>
		public City currentCity
		{
			get
			{
				if (_visitingCity != null)
					return _visitingCity;
				return _user != null ? _user.City : null;
			}
		}

		public void StartVisitCity(City city)
		{
			_visitingCity = city;
		}

		public void StopVisitCity()
		{
			_visitingCity = null;
		}

		/// <summary>
		/// False only when the build settings mark a dev build.
		/// </summary>
		public static bool IsFinalVersion()
		{
			if (Bootstrap.instance.buildSettings.IsDevVersion())
				return false;

            return true;
		}

		/// <summary>
		/// Order matters here. The constructor loads the language and creates the game machine.
		/// Scene components are found next, and FindObjectOfType yields null for a missing one. The
		/// scheduler gets its three updates, and only after WindowManager is ready does the game
		/// machine enter StateLogin.
		/// </summary>
		public static void Init()
        {
			Logger.Log(LogCategory.Game, "Game.Init Begin");

            _instance = new Game();
			_instance._views = ViewManager.instance;
			_instance._formulas = GameObject.FindObjectOfType<Formulas>();
			_instance._assets = GameObject.FindObjectOfType<AssetManager>();
			_instance._persistentData = GameObject.FindObjectOfType<PersistentDataManager>();
			_instance._fxManager = GameObject.FindObjectOfType<FxManager>();
			_instance._settingsManager = GameObject.FindObjectOfType<SettingsManager>();
			_instance._soundManager = GameObject.FindObjectOfType<SoundManager>();
			_instance._inputManager = GameObject.FindObjectOfType<InputManager>();
			_instance._gameScheduler = new Scheduler();
			_instance._paymentsManager = new Payments();
			_instance._adNetworksManager = GameObject.FindObjectOfType<AdNetworks>();

			_instance.gameScheduler.RegisterUpdate(_instance.ServerUpdate, Scheduler.Priority.ServerEvent);
			_instance.gameScheduler.RegisterUpdate(_instance.UpdateFsm, Scheduler.Priority.Fsm);
			_instance.gameScheduler.RegisterUpdate(_instance._startUpManager.Update, Scheduler.Priority.Ui);
			_instance._keepAliveMachine = new Machine("KeepAlive");
			// The keep-alive machine starts in its off state; UpdateFsm ticks it next to the game
			// machine.
			_instance._keepAliveMachine.TransitionTo<StateServerKeepAliveOff>();
			_instance.recentUnlockManager = new RecentUnlockManager();

            WindowManager.Init();
			_instance._gameMachine.TransitionTo<StateLogin>();

			// Loading failures report a code here, which LoadingManagerOnShutdown turns into a
			// disconnect.
			LoadingManager.instance.OnShutdown += _instance.LoadingManagerOnShutdown;

			_instance._infoPanel = GameObject.Find("InfoPanel").GetComponent<InfoPanel>();

			Logger.Log(LogCategory.Game, "Game.Init Done");
		}

		/// <summary>
		/// exiting and _destroyImmediate stay true only for the Dispose call, so teardown destroys
		/// objects immediately and code reading exiting sees the game as leaving.
		/// </summary>
		public static void Shutdown()
        {
			if (_instance == null)
				return;

			_instance._exiting = true;
			_instance._destroyImmediate = true;
			_instance.Dispose();
			_instance._exiting = false;
			_instance._destroyImmediate = false;
			_instance = null;
        }

        /// <summary>
        /// The socket is closed only when it is not already Disconnected. Its close is queued as a
        /// status, but once the scheduler is unregistered ServerUpdate no longer runs to handle it.
        /// </summary>
        protected override void Dispose(bool diposing)
        {
			if (diposing)
			{
				if (chat != null)
				{
					chat.Dispose();
					chat = null;
				}

                WindowManager.Shutdowm();
                
				Bootstrap.instance.GetComponent<PersistentDataManager>().enable = false;
				_views.Shutdown();
				_views = null;
				_formulas = null;
				_assets = null;
				_persistentData = null;
				_settingsManager = null;
				_fxManager = null;
				_soundManager = null;
				_inputManager = null;
				_infoPanel = null;

				if (_serverSocket != null && _serverState != ServerSocketState.Disconnected)
					ServerDisconnect();

				_gameScheduler.UnregisterAll();
				_gameScheduler = null;

				_gameMachine.Stop();
				_gameMachine.Dispose();
				_gameMachine = null;

				_startUpManager.Reset();
				_keepAliveMachine.Stop();
				_keepAliveMachine.Dispose();
				_keepAliveMachine = null;
			}

            base.Dispose(diposing);
        }

		/// <summary>
		/// Instance form of Destroy that follows the same teardown flag on the static instance.
		/// </summary>
		public void DestroyObject(UnityEngine.Object obj)
		{
			if (_instance._destroyImmediate)
				UnityEngine.Object.DestroyImmediate(obj);
			else
				UnityEngine.Object.Destroy(obj);
		}

		/// <summary>
		/// Unity's Destroy defers removal to the end of the frame, while teardown needs objects
		/// gone at once. With no game instance it always destroys immediately.
		/// </summary>
		public static void Destroy(UnityEngine.Object obj)
		{
			if (_instance != null)
			{
				if (_instance._destroyImmediate)
					UnityEngine.Object.DestroyImmediate(obj);
				else
					UnityEngine.Object.Destroy(obj);
			}
			else
			{
                Debug.Assert(_instance == null || !Application.isPlaying, "Cannot destroy an object in playmode, you probably missing cleanup");
                UnityEngine.Object.DestroyImmediate(obj);
			}
		}

		string _defaultLanguage = "en";
		public string defaultLanguage
		{
			get
			{
				return _defaultLanguage;
			}
			set
			{
				_defaultLanguage = value;
			}
		}

		private string _currentLanguage = null;
		public string currentLanguage { get { return _currentLanguage; } }

		/// <summary>
		/// Does nothing once a language is loaded; otherwise uses the language stored in the game
		/// cookie, or the default when none is stored.
		/// </summary>
		public void LoadDefaultLanguage()
		{
			if (_currentLanguage != null)
				return;

			LoadLanguage(gameCookie.GetString("language", _defaultLanguage));
		}

		/// <summary>
		/// With force the language is loaded and stored in the cookie. Without force it is loaded
		/// only when no choice has been stored, so an earlier stored choice wins and nothing is
		/// persisted. relog then reconnects through Relog whether or not a load happened.
		/// </summary>
		public void ChangeLanguage(string lang, bool force, bool relog)
		{
			if (force)
			{
				LoadLanguage(lang);
				gameCookie.SetString("language", lang);
			}
			else if (!gameCookie.HasKey("language"))
			{
				LoadLanguage(lang);
			}

			if (relog)
			{
				instance.Relog();
			}
		}

		/// <summary>
		/// Takes Languages[0] as a fallback, then any later asset whose name ends with lang, the
		/// last match winning; e.g. lang "fr" with assets [base, text_fr] loads text_fr. With no
		/// match the fallback is loaded, but _currentLanguage still becomes lang. An empty list
		/// leaves everything unchanged.
		/// </summary>
		private void LoadLanguage(string lang)
		{
			if (_currentLanguage == lang)
				return;

			TextAsset textAsset = null;

			for (int i = 0; i < Bootstrap.instance.Languages.Count; ++i)
			{
				if (i == 0)
					textAsset = Bootstrap.instance.Languages[0]; // Default langauge
				else if (Bootstrap.instance.Languages[i].name.EndsWith(lang))
					textAsset = Bootstrap.instance.Languages[i]; // User lang
			}

			if (textAsset == null)
				return;

			// A new TextData replaces the old one before it is filled, so code holding the old
			// reference keeps the previous text.
			_text = new TextData();
			using (BinaryReader reader = new BinaryReader(new MemoryStream(textAsset.bytes)))
			{
				_text.DeSerialize(reader);
			}

			_currentLanguage = lang;
		}

		/// <summary>
		/// Deserializes the asset into a fresh StaticData; Init runs after the profiled using block
		/// has closed.
		/// </summary>
		public void LoadStaticData(Bellanor.LoadingReference staticData)
		{
			using (var p = new SimpleScopeProfiler("Game.LoadStaticData()"))
			{
				TextAsset textAsset = staticData.GetAsset<TextAsset>();

				_data = new StaticData();
				{
					using (BinaryReader reader = new BinaryReader(new MemoryStream(textAsset.bytes)))
						_data.DeSerialize(reader);
				}
			}

			_data.Init();
		}

		/// <summary>
		/// Each machine is ticked only once it has started; the keep-alive machine is null-checked
		/// because Dispose clears it.
		/// </summary>
		public void UpdateFsm()
		{
			if (_gameMachine.started)
				_gameMachine.Update();

			if (_keepAliveMachine != null && _keepAliveMachine.started)
				_keepAliveMachine.Update();
		}

		/// <summary>
		/// Tells the server the player is still there (it answers with an empty reply). Only a
		/// signed-in, connected game sends it.
		/// </summary>
		public void KeepAlive()
		{
			if (_serverState != ServerSocketState.Connected || _user == null || string.IsNullOrEmpty(_user.Id))
				return;

			// The two arguments go through MiniJSON.Json.Construct in ServerSend and wait in the
			// send queue like any other request.
			ServerSend("command", KEEP_ALIVE_COMMAND);
		}

		/** WebSocket **/

		ServerSocketState _serverState = ServerSocketState.Disconnected;
		public ServerSocketState serverState { get { return _serverState; } }

		string _serverSocketAddress = null;
		public string serverSocketAddress { get { return _serverSocketAddress; } }

		/// <summary>
		/// Filled by the socket's message handler and drained by ServerProcessReceivedData; the
		/// lock lets the handler enqueue from whatever thread the socket raises it on.
		/// </summary>
		Queue<WebSocketSharp.MessageEventArgs> _serverReceivedData = new Queue<WebSocketSharp.MessageEventArgs>();
		object _serverReceivedDataLock = new object();

		void EnqueueServerReceivedData(WebSocketSharp.MessageEventArgs args)
		{
			lock (_serverReceivedDataLock)
			{
				_serverReceivedData.Enqueue(args);
			}
		}

		/// <summary>
		/// Returns false and sets args to null when empty, so callers can loop while it returns
		/// true.
		/// </summary>
		bool DequeueServerReceivedData(ref WebSocketSharp.MessageEventArgs args)
		{
			lock (_serverReceivedDataLock)
			{
				if (_serverReceivedData.Count == 0)
				{
					args = null;
					return false;
				}
				args = _serverReceivedData.Dequeue();
				return true;
			}
		}

		/// <summary>
		/// Used by ShutDownGameAndUser so that replies from an old session are not processed after
		/// teardown.
		/// </summary>
		void ClearServerReceivedData()
		{
			lock (_serverReceivedDataLock)
			{
				_serverReceivedData.Clear();
			}
		}

		/// <summary>
		/// Carries ServerConnectedEvent and ServerDisconnectedEvent from the socket handlers to
		/// ServerUpdate, where the game-side work happens in arrival order.
		/// </summary>
		Queue<EventArgs> _webSocketStatusQueue = new Queue<EventArgs>();
		object _webSocketStatusQueueLock = new object();

		void EnqueueWebSocketStatus(EventArgs args)
		{
			lock (_webSocketStatusQueueLock)
			{
				_webSocketStatusQueue.Enqueue(args);
			}
		}

		bool DequeueWebSocketStatus(ref EventArgs args)
		{
			lock (_webSocketStatusQueueLock)
			{
				if (_webSocketStatusQueue.Count == 0)
				{
					args = null;
					return false;
				}
				args = _webSocketStatusQueue.Dequeue();
				return true;
			}
		}

		NetworkEventDispatcher _serverEventDispatcher = new NetworkEventDispatcher();
		public NetworkEventDispatcher serverEventDispatcher
		{
			get
			{
				return _serverEventDispatcher;
			}
			set
			{
				_serverEventDispatcher = value;
			}
		}

		/// <summary>
		/// Raised with the new acknowledged id and the events parsed from that reply; a caller can
		/// match the id to the one ServerSend returned.
		/// </summary>
		System.Action<int, List<INetworkEvent>> _onWebSocketAcknowledged;
		public event System.Action<int, List<INetworkEvent>> onWebSocketAcknowledged
		{
			add
			{
				_onWebSocketAcknowledged += value;
			}

			remove
			{
				_onWebSocketAcknowledged -= value;
			}
		}

		/// <summary>
		/// Both restart at -1 on connect. The first ServerSend returns 0 and the first
		/// acknowledging reply raises webSocketAckdId to 0, so they stay paired while each request
		/// gets one reply, as only one is in flight at a time.
		/// </summary>
		private int _webSocketSendId = -1;		public int webSocketSendId { get { return _webSocketSendId; } }
		private int _webSocketAckdId = -1;		public int webSocketAckdId { get { return _webSocketAckdId; } }

		/// <summary>
		/// When false, ServerUpdate still handles connects and disconnects but leaves received
		/// messages and outgoing requests queued. The receive loop checks it per message, so an
		/// event that clears it stops the rest of the batch.
		/// </summary>
		bool _serverProcessMessage = true;

		public bool ServerProcessMessage
		{
			get
			{
				return _serverProcessMessage;
			}
			set
			{
				_serverProcessMessage = value;
			}
		}

		string _serverVersion;
		public string ServerVersion
		{
			get{ return _serverVersion; }
			set{ _serverVersion = value; }
		}

		/// <summary>
		/// True when no version is known or it ends with ".00000", e.g. "3.1.00000".
		/// </summary>
		public bool ServerIsDevVersion
		{
			get{ return _serverVersion == null || _serverVersion.EndsWith(".00000"); }
		}

		public bool ServerIsDevelopment
		{
			get { return ServerIsDevVersion; }
		}

		/// <summary>
		/// Caches this frame's delta time, then runs the scheduler, which calls ServerUpdate,
		/// UpdateFsm and the start-up manager update registered by Init.
		/// </summary>
		public void Update()
		{
			_deltaTime = Time.deltaTime;
			_gameScheduler.Update();
		}

		/// <summary>
		/// Status events come first. A disconnect fires the public OnDisconnected before
		/// InternalOnDisconnected changes state, while a connect lets InternalOnConnected create
		/// the user before OnConnected fires. Receiving runs before sending, so a reply that clears
		/// the busy flag lets the next queued request go out in the same update.
		/// </summary>
		void ServerUpdate()
		{
			EventArgs status = null;
			while (DequeueWebSocketStatus(ref status))
			{
				if (status is Bellanor.Game.ServerDisconnectedEvent)
				{
					var e = status as Bellanor.Game.ServerDisconnectedEvent;
					Utils.Fire(OnDisconnected, this, e);
					InternalOnDisconnected(e);
				}

				else if (status is Bellanor.Game.ServerConnectedEvent)
					InternalOnConnected(status as Bellanor.Game.ServerConnectedEvent);
			}

			if (ServerProcessMessage)
			{
				ServerProcessReceivedData();
				ServerProcessSendedEvent();
			}

		}

		private void LogReceivedEvents(List<object> events, WebSocketSharp.MessageEventArgs msg)
		{
			if (Logger.Enable)
			{
				// Only log if the single event is not a resource change or resources update, to prevent log spamming.
				if (events != null && events.Count == 1)
				{
					Dictionary<string, object> evt = events[0] as Dictionary<string, object>;
					string evtName = evt["event"] as string;

					if (evtName == "ResourceChangeEvent" ||
						evtName == "UpdateResourcesEvent")
						return;
				}

				Logger.Log(LogCategory.Net, "ServerReceived: {0}", msg.Data);
			}
		}

		/// <summary>
		/// Each message must be a JSON object, and its optional "events" list becomes
		/// INetworkEvents through NetworkEventRegistry. Non-sequential events run and are
		/// dispatched at once, while sequential ones are queued for the loop below. A message
		/// without an "isLoop" key counts as the reply to the request in flight; an "isLoop"
		/// message acknowledges nothing.
		/// </summary>
		void ServerProcessReceivedData()
		{
			WebSocketSharp.MessageEventArgs args = null;
			while (ServerProcessMessage && DequeueServerReceivedData(ref args))
			{
				var data = MiniJSON.Json.Deserialize(args.Data) as Dictionary<string, object>;

				if (data == null)
				{
					Logger.Log(LogCategory.Net, "UpdateServerEvent: Skip WebSocket event data, it's not a Dictionary<string, object> : {0}", args.Data.ToString());
					continue;
				}

				var events = data.ContainsKey("events") ? data["events"] as List<object> : null;
				var listOfEvent = new List<INetworkEvent>();
				LogReceivedEvents(events, args);

				if (events != null)
				{
					for (int i = 0; i < events.Count; ++i)
					{
						var evt = events[i] as Dictionary<string, object>;
						var eventType = evt["event"] as string;
						// An event whose data is missing or not an object is skipped and kept out
						// of the acknowledgement list.
						var evtData = evt.ContainsKey("data") ? evt["data"] as Dictionary<string, object> : null;

						if (evtData == null)
						{
							Logger.Log(LogCategory.Net, "UpdateServerEvent: Skip Event {0} beacause is data is not a Dictionary<string, object> : {0}", eventType, evtData);
							continue;
						}

						INetworkEvent networkEvent = NetworkEventRegistry.CreateEvent(eventType);
						networkEvent.data = evtData;
						listOfEvent.Add(networkEvent);

						if (networkEvent is SequentialNetworkEvent)
						{
							_sequentialNetworkEvents.Enqueue(networkEvent as SequentialNetworkEvent);
						}
						else
						{
							NetworkEventExecuteResult result = networkEvent.Execute();

							// Sequential event dispatch the event one after each execution.
							Debug.Warning(result != NetworkEventExecuteResult.Continue, "Only SequentialNetworkEvent should return continue");
							_serverEventDispatcher.Dispatch(networkEvent);
						}
					}
				}

				// E.g. after two ServerSend calls (ids 0 and 1), the first reply sets
				// webSocketAckdId to 0 and frees the slot, so id 1 is sent in the same
				// ServerUpdate.
				if (!data.ContainsKey("isLoop"))
				{
					_webSocketAckdId++;
                    Utils.Fire(_onWebSocketAcknowledged, _webSocketAckdId, listOfEvent);
					_serverBusy = false;
				}
			}

			// Show all current sequential event at the same time.
			while (_sequentialNetworkEvents.Count > 0)
			{
				// The head event runs every update but is dispatched only on its first run,
				// tracked by _lastSequentialNetworkEvent. While it returns Continue it stays at
				// the head and blocks the rest; otherwise it is removed and the next one runs in
				// the same update.
				SequentialNetworkEvent currentSeuqentialEvent = _sequentialNetworkEvents.Peek();
				var result = currentSeuqentialEvent.Execute();
				if(_lastSequentialNetworkEvent != currentSeuqentialEvent)
				{
					_lastSequentialNetworkEvent = currentSeuqentialEvent;
					_serverEventDispatcher.Dispatch(currentSeuqentialEvent);
				}

				if(result == NetworkEventExecuteResult.Continue)
				{
					// Exit loop to wait user input.
					break;
				}
				else
				{
					_lastSequentialNetworkEvent = null;
					_sequentialNetworkEvents.Dequeue();
				}
			}
		}

		bool _serverBusy;
		/// <summary>
		/// Sends at most one queued request per call, and only when no request awaits its reply.
		/// _serverBusy is cleared by an acknowledging message, by a new connection or by
		/// ShutDownGameAndUser.
		/// </summary>
		void ServerProcessSendedEvent()
		{
			if (_serverBusy || _ServerSendedData.Count == 0)
				return;

			_serverBusy = true;

			string data = _ServerSendedData.Dequeue();
			Logger.Log(LogCategory.Net, "Shopstory.ServerSend: {0}", data);
			_serverSocket.Send(data);
		}

		Queue<string> _ServerSendedData = new Queue<string>();
		Queue<SequentialNetworkEvent> _sequentialNetworkEvents = new Queue<SequentialNetworkEvent>();
		SequentialNetworkEvent _lastSequentialNetworkEvent;

		/// <summary>
		/// Queues a request and returns its id. A single argument must be a string and is sent as
		/// is, while two or more go through MiniJSON.Json.Construct. The id is counted at queue
		/// time, not at send time.
		/// </summary>
		public int ServerSend(params object[] data)
		{
			_webSocketSendId++;
			Debug.Assert(data.Length != 0);

			string str;
			if (data.Length == 1)
			{
				Debug.Assert(data[0] is string);
				str = data[0] as string;

			}
			else
			{
				str = MiniJSON.Json.Construct(data);
			}

			_ServerSendedData.Enqueue(str);
			return _webSocketSendId;
		}

		/// <summary>
		/// Queues the string as is and still advances the send id, without returning it.
		/// </summary>
		public void RawServerSend(string data)
		{
			_webSocketSendId++;
			_ServerSendedData.Enqueue(data);
		}

		private bool _allowCheats = false;
		public bool allowCheats
		{
			get
			{
				return _allowCheats;
			}

			set
			{
				_allowCheats = value;
			}
		}

		WebSocket _serverSocket;
		public const int webSocketInvalidId = -1;
		public const string CHEAT_PROMO_CODE = "number1";

		public const string WS_DEFAULT_SERVER = "wss://game-server.example";

        /// <summary>
        /// Computed on each read from the build settings; _dataServerAddress copies it once, when
        /// the Game is constructed.
        /// </summary>
        public static string DATA_DEFAULT_SERVER => $"https://storage.googleapis.com/shopheroes-data/{Bootstrap.instance.buildSettings.GetGoogleVersion()}/bundles";

        string _wsServerAddress = WS_DEFAULT_SERVER;
		public string serverAddress
		{
			get
			{
				return _wsServerAddress;
			}

			set
			{
				_wsServerAddress = value;
			}
		}

		string _dataServerAddress = DATA_DEFAULT_SERVER;
		public string dataServerAddress
		{
			get
			{
				return _dataServerAddress;
			}

			set
			{
				_dataServerAddress = value;
			}
		}

		private bool _clearBundlesCache = false;
		public bool clearBundlesCache
		{
			get
			{
				return _clearBundlesCache;
			}

			set
			{
				_clearBundlesCache = value;
			}
		}

		/// <summary>
		/// Requires Disconnected. Resets the counters and busy flag, takes serverAddress as it is
		/// now and subscribes the handlers before connecting. A throwing Connect goes straight to
		/// ServertDisconnected(0), which queues a disconnect with previousState Connecting.
		/// </summary>
		public void ServerConnect()
		{
            Debug.Assert(_serverState == ServerSocketState.Disconnected);
            _voluntaryDisconnect = false;

            _webSocketSendId = webSocketInvalidId;
			_webSocketAckdId = webSocketInvalidId;
			_serverBusy = false;
			_serverSocketAddress = serverAddress;

            _serverSocket = new WebSocket(_serverSocketAddress, "Game");

			// cookie is stupid, we will not support it for now

			_serverSocket.onOpen += this.ServerSocketOnOpen;
			_serverSocket.onClose += this.ServerSocketOnClose;
			_serverSocket.onMessage += this.ServerSocketOnMessage;
			_serverSocket.onError += this.ServerSocketOnError;

			ServerProcessMessage = true;

			try
			{
				_serverState = ServerSocketState.Connecting;
				_serverSocket.Connect();
			}
			catch (Exception e)
			{
				ServertDisconnected(0);
				Logger.Log(LogCategory.Net, "Shopstory.ServerConnect: Connect error: {0}", e.Message);
			}
		}

		/// <summary>
		/// Relog and GotoLoginScreen both close voluntarily, so InternalOnDisconnected returns to
		/// login without the error popup; relogging records which of the two was asked for.
		/// </summary>
		public void Relog()
		{
			relogging = true;
			ServerDisconnect(isVoluntary: true);
		}

		public void GotoLoginScreen()
		{
			relogging = false;
			ServerDisconnect(isVoluntary: true);
		}

		public bool relogging = false;
        public bool trySoftReconnect = false;

		bool _voluntaryDisconnect = false;

		/// <summary>
		/// Returns false when there is no socket. The state turns Disconnecting before Close, so
		/// the disconnect later reported by the close handler carries previousState Disconnecting
		/// and never starts a soft reconnect. A code of 0 closes without a code.
		/// </summary>
		public bool ServerDisconnect(bool isVoluntary = false, ushort code = 0)
		{
			if (_serverSocket != null)
			{
				_voluntaryDisconnect = isVoluntary;

				Logger.Log(LogCategory.Net, "Shopstory.ServerDisconnect: Server State: {0}", _serverState);
				_serverState = ServerSocketState.Disconnecting;

				if (code == 0)
				{
					_serverSocket.Close();
				}
				else
				{
					_serverSocket.Close(code);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Only the state and a queued status change here; the user and OnConnected wait for
		/// ServerUpdate.
		/// </summary>
		void ServerSocketOnOpen(object sender, EventArgs e)
		{
			Logger.Log(LogCategory.Net, "Shopstory.ServerSocketOnOpen: ServerState: {0}", _serverState);
			Debug.Assert(_serverState == ServerSocketState.Connecting);

            ServerConnected();
        }

		void ServerSocketOnClose(object sender, CloseEventArgs e)
		{
			Logger.Log(LogCategory.Net, "Shopstory.ServerSocketOnClose: ServerState: {0}", _serverState);
			if (_serverState == ServerSocketState.Disconnecting)
				ServertDisconnected(e.Code);
			else
				ServertDisconnected(e.Code);
		}

		/// <summary>
		/// Messages are only queued here; parsing and execution happen in ServerUpdate.
		/// </summary>
		void ServerSocketOnMessage(object sender, WebSocketSharp.MessageEventArgs e)
        {
            Debug.Assert(_serverState == ServerSocketState.Connected);
            EnqueueServerReceivedData(e);
		}

		void ServerSocketOnError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            Logger.Log(LogCategory.Net, "Shopstory.ServerSocketOnError: ServerState: {0}", _serverState);
			switch (_serverState)
			{
				case ServerSocketState.Connecting:
				case ServerSocketState.Connected:
					break;
				case ServerSocketState.Disconnecting:
				case ServerSocketState.Disconnected:
					break;
			}
		}

        void ServerConnected()
        {
			_serverState = ServerSocketState.Connected;
			EnqueueWebSocketStatus(new Bellanor.Game.ServerConnectedEvent());
        }

		/// <summary>
		/// Unhooks every handler and drops the socket, then queues the disconnect. The event
		/// carries the state being left and the voluntary flag of the last ServerDisconnect, or
		/// false after ServerConnect reset it.
		/// </summary>
		void ServertDisconnected(ushort code)
		{
			_serverSocket.onOpen -= ServerSocketOnOpen;
			_serverSocket.onClose -= ServerSocketOnClose;
			_serverSocket.onMessage -= ServerSocketOnMessage;
			_serverSocket.onError -= ServerSocketOnError;
            _serverSocket = null;

            var status = new Bellanor.Game.ServerDisconnectedEvent(_serverState, code, _voluntaryDisconnect);
			_serverState = ServerSocketState.Disconnected;
			EnqueueWebSocketStatus(status);
		}

		// Game updatge event
		private void InternalOnConnected(Bellanor.Game.ServerConnectedEvent e)
        {
			Debug.Assert(_user == null);
			_user = new User();
			disconnectMode = ServerDisconnectMode.CONNECTED;
			Utils.Fire(OnConnected, this, e);
		}

		/// <summary>
		/// An involuntary drop of a live connection starts StateSoftReconnect, e.g. code 1006 while
		/// Connected, unless the account is duplicated or locked. Everything else shuts down and
		/// returns to login. The exception is a soft reconnect in progress: its failed attempts
		/// (previousState Connecting) are ignored here and StateSoftReconnect decides.
		/// </summary>
		private void InternalOnDisconnected(Bellanor.Game.ServerDisconnectedEvent e)
        {
            disconnectMode = ServerDisconnectMode.DISCONNECTED;

            if (e.previousState == Game.ServerSocketState.Connected && !e.volontary &&
                e.code != Game.ServerDisconnectedEvent.DISCONNECTED_DUPLICATE &&
                e.code != Game.ServerDisconnectedEvent.DISCONNECTED_ACCOUNT_LOCKED)
            {
                gameMachine.TransitionTo(new StateSoftReconnect(e));
                relogging = true;
                trySoftReconnect = true;
                return;
            }

            if(!trySoftReconnect)
                ShutDownGameAndUser(exiting, true, e);
		}

		/// <summary>
		/// Clears both network queues and the busy flag so nothing from the old session is sent or
		/// handled, destroys windows immediately and, unless exiting, unloads the layout. With
		/// goBackToLogin it enters StateLogin and shows the connection error popup for an
		/// involuntary event. The user, visited city and start-up progress are reset in every case.
		/// </summary>
		public void ShutDownGameAndUser(bool isExiting, bool goBackToLogin, Game.ServerDisconnectedEvent e = null)
		{
            _destroyImmediate = true;
			ClearServerReceivedData();
            _ServerSendedData.Clear();
            _serverBusy = false;
            WindowManager.instance.DestroyAll();

            if (!isExiting)
			{
				views.UnloadLayout();

                if (goBackToLogin)
                {
                    gameMachine.TransitionTo<StateLogin>();

                    if (e != null && !e.volontary)
                    {
                        Bootstrap.instance.ShowConnectionErrorPopup(e.previousState, e.code);
                    }
                }
			}

			if (_user != null)
			{
				_user.Shutdown();
				_user = null;
			}

			_visitingCity = null;
			_startUpManager.Reset();

			_destroyImmediate = false;
        }

		/// <summary>
		/// With a socket, closing it with the code lets the close handler report the disconnect.
		/// Without one, the disconnect is handled at once with previousState Disconnected, so it
		/// takes the login path with the popup unless a soft reconnect is running.
		/// </summary>
		private void LoadingManagerOnShutdown(ushort code)
        {
			if (!exiting && !ServerDisconnect(false, code))
				InternalOnDisconnected(new Bellanor.Game.ServerDisconnectedEvent(ServerSocketState.Disconnected, code, false));
        }

		/// <summary>
		/// Builds a separate User from the event's data, and currentShopUser returns it until
		/// StopVisitUser; the assert allows only one visit at a time.
		/// </summary>
		public void StartVisitUser(UpdateVisitingUser e)
		{
			Debug.Assert(_visitingUser == null);
			_visitingUser = new User();
			_visitingUser.UpdateFrom(e.data);
		}

		public void StopVisitUser()
		{
			Debug.Assert(_visitingUser != null);
			_visitingUser = null;
        }
	}
}
