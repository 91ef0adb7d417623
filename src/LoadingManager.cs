using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// Loads the game's data from the data address (Game.dataServerAddress: a file:// folder or an
	/// http address). Initialize reads the file table FAT_FILE, one entry a line:
	///   static VERSION FILE CRC32   the static data file of a server version ("*" for any)
	///   bundle NAME LEVEL static|dynamic ASSET,ASSET...   a bundle and the assets it holds
	/// LoadStaticData downloads the static data file of the server version, checks its CRC and
	/// hands it to Game.LoadStaticData. Bundles are requested by load level or by asset; once the
	/// requested levels are in, the next levels follow in the background. A text asset is read
	/// from the data folder; art the repository lacks loads as the engine's blank placeholder.
	/// Errors shut the loader down with the Game.ServerDisconnectedEvent codes.
	/// </summary>
	public class LoadingManager : MonoBehaviour
	{
		public const string FAT_FILE = "fat.txt";
		public const string ANY_VERSION = "*";

		public const ushort SHUTDOWN_STATIC_DATA_ERROR = 4001;
		public const ushort SHUTDOWN_STATIC_DATA_CRC_ERROR = 4002;
		public const ushort SHUTDOWN_FAT_ERROR = 4004;

		// currentLoadLevel once every bundle of the table is in.
		public const int ALL_LEVELS = int.MaxValue;

		public enum ManagerState
		{
			Uninitialized,
			LoadingFat,
			Initialized,
			Shutdown
		}

		class StaticEntry
		{
			public string version;
			public string file;
			public uint crc;
		}

		class PendingLoad
		{
			public LoadingReference reference;
			public int ticket;
		}

		static LoadingManager _instance;

		/// <summary>
		/// The scene's loader, or a new one on its own object that survives scene loads.
		/// </summary>
		public static LoadingManager instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<LoadingManager>();
					if (_instance == null)
					{
						GameObject go = new GameObject("LoadingManager");
						DontDestroyOnLoad(go);
						_instance = go.AddComponent<LoadingManager>();
					}
				}
				return _instance;
			}
		}

		public event Action<ushort> OnShutdown;
		public event Action OnCurrentLoadedLevelChanged;

		ManagerState _state = ManagerState.Uninitialized;
		public ManagerState state { get { return _state; } }

		string _baseUrl;
		public string baseUrl { get { return _baseUrl; } }

		LoadingQuality _quality;
		public LoadingQuality quality { get { return _quality; } }

		List<StaticEntry> _staticEntries = new List<StaticEntry>();
		List<LoadingBundle> _bundles = new List<LoadingBundle>();
		Queue<LoadingBundle> _bundleQueue = new Queue<LoadingBundle>();
		List<PendingLoad> _pendingLoads = new List<PendingLoad>();
		Dictionary<LoadingHandle, UnityEngine.Object> _placeholders = new Dictionary<LoadingHandle, UnityEngine.Object>();

		bool _staticDataLoaded;
		int _requestedLoadLevel = -1;
		int _currentLoadLevel = -1;
		public int currentLoadLevel { get { return _currentLoadLevel; } }

		LoadingBundle _loadingBundle;
		public LoadingBundle loadingBundle { get { return _loadingBundle; } }
		public bool isDownloadingBundle { get { return _loadingBundle != null; } }

		float _loadingBundleProgress;
		public float loadingBundleProgress { get { return _loadingBundleProgress; } }

		void Awake()
		{
			if (_instance == null)
				_instance = this;
		}

		void OnDestroy()
		{
			if (_instance == this)
				_instance = null;
		}

		/// <summary>
		/// Starts over from the file table of baseUrl. Nothing is cached here, so clearCache has
		/// nothing to clear.
		/// </summary>
		public void Initialize(string baseUrl, LoadingQuality quality, bool clearCache)
		{
			StopAllCoroutines();
			_baseUrl = baseUrl;
			_quality = quality;
			_staticEntries.Clear();
			_bundles.Clear();
			_bundleQueue.Clear();
			_loadingBundle = null;
			_loadingBundleProgress = 0f;
			_staticDataLoaded = false;
			_requestedLoadLevel = -1;
			_currentLoadLevel = -1;
			LoadedHandleReferences.ClearReferences();

			_state = ManagerState.LoadingFat;
			StartCoroutine(LoadFat());
		}

		public bool isInitialized()
		{
			return _state == ManagerState.Initialized;
		}

		IEnumerator LoadFat()
		{
			WWW www = new WWW(LoadingUtils.Combine(_baseUrl, FAT_FILE));
			while (!www.isDone)
				yield return null;

			if (!string.IsNullOrEmpty(www.error))
			{
				Shutdown(SHUTDOWN_FAT_ERROR, string.Format("file table: {0}", www.error));
				yield break;
			}

			try
			{
				ParseFat(www.text);
			}
			catch (Exception e)
			{
				Shutdown(SHUTDOWN_FAT_ERROR, string.Format("file table: {0}", e.Message));
				yield break;
			}

			_state = ManagerState.Initialized;
			Logger.Log(LogCategory.Data, string.Format("LoadingManager: {0} static file(s), {1} bundle(s)", _staticEntries.Count, _bundles.Count));
		}

		void ParseFat(string text)
		{
			foreach (string rawLine in text.Split('\n'))
			{
				string line = rawLine.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;

				string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts[0] == "static" && parts.Length == 4)
				{
					_staticEntries.Add(new StaticEntry() { version = parts[1], file = parts[2], crc = Convert.ToUInt32(parts[3], 16) });
				}
				else if (parts[0] == "bundle" && (parts.Length == 4 || parts.Length == 5))
				{
					LoadingBundle.BundleType type = parts[3] == "static" ? LoadingBundle.BundleType.Static : LoadingBundle.BundleType.Dynamic;
					LoadingBundle bundle = new LoadingBundle(parts[1], type, Convert.ToInt32(parts[2]));
					if (parts.Length == 5)
					{
						foreach (string asset in parts[4].Split(','))
							bundle.assets.Add(asset);
					}
					_bundles.Add(bundle);
				}
				else
				{
					throw new FormatException(string.Format("bad line \"{0}\"", line));
				}
			}
		}

		void Shutdown(ushort code, string reason)
		{
			Logger.Log(LogCategory.Data, string.Format("LoadingManager shutdown {0}: {1}", code, reason));
			StopAllCoroutines();
			_state = ManagerState.Shutdown;
			_loadingBundle = null;
			if (OnShutdown != null)
				OnShutdown(code);
		}

		/// <summary>
		/// Downloads the static data of the server version (or the one for any version) and ends
		/// in Game.LoadStaticData.
		/// </summary>
		public void LoadStaticData(string version)
		{
			_staticDataLoaded = false;
			StaticEntry entry = _staticEntries.FirstOrDefault(x => x.version == version)
				?? _staticEntries.FirstOrDefault(x => x.version == ANY_VERSION);
			if (entry == null)
			{
				Shutdown(SHUTDOWN_STATIC_DATA_ERROR, string.Format("no static data for version {0}", version));
				return;
			}
			StartCoroutine(DownloadStaticData(entry));
		}

		IEnumerator DownloadStaticData(StaticEntry entry)
		{
			WWW www = new WWW(LoadingUtils.Combine(_baseUrl, entry.file));
			while (!www.isDone)
				yield return null;

			if (!string.IsNullOrEmpty(www.error))
			{
				Shutdown(SHUTDOWN_STATIC_DATA_ERROR, string.Format("{0}: {1}", entry.file, www.error));
				yield break;
			}

			byte[] bytes = www.bytes;
			if (LoadingUtils.Crc32(bytes) != entry.crc)
			{
				Shutdown(SHUTDOWN_STATIC_DATA_CRC_ERROR, string.Format("{0}: CRC {1:x8}, file table says {2:x8}", entry.file, LoadingUtils.Crc32(bytes), entry.crc));
				yield break;
			}

			try
			{
				TextAsset textAsset = new TextAsset(bytes);
				textAsset.name = Path.GetFileNameWithoutExtension(entry.file);
				Game.instance.LoadStaticData(new LoadingReference(textAsset.name, textAsset));
			}
			catch (Exception e)
			{
				Shutdown(SHUTDOWN_STATIC_DATA_ERROR, string.Format("{0}: {1}", entry.file, e.Message));
				yield break;
			}

			_staticDataLoaded = true;
		}

		public bool IsStaticDataLoaded()
		{
			return _staticDataLoaded;
		}

		/// <summary>
		/// Queues every bundle up to the level; currentLoadLevel reaches it once they are in.
		/// </summary>
		public void RequestBundleLevel(int level)
		{
			if (level <= _requestedLoadLevel)
				return;

			_requestedLoadLevel = level;
			foreach (LoadingBundle bundle in _bundles.Where(x => x.loadLevel <= level).OrderBy(x => x.loadLevel))
				QueueBundle(bundle);
		}

		public bool AllRequestedBundleLoaded()
		{
			return _bundleQueue.Count == 0 && _loadingBundle == null && _currentLoadLevel >= _requestedLoadLevel;
		}

		/// <summary>
		/// Loads the bundle holding the asset ahead of its level; an asset no bundle holds needs
		/// nothing.
		/// </summary>
		public void ForceLoadAssetBundle(string name, Type type)
		{
			LoadingBundle bundle = FindBundle(name);
			if (bundle != null)
				QueueBundle(bundle);
		}

		public bool AssetExist(string name, Type type)
		{
			return FindBundle(name) != null || FindDataFile(name, type) != null;
		}

		LoadingBundle FindBundle(string asset)
		{
			return _bundles.FirstOrDefault(x => x.Contains(asset));
		}

		void QueueBundle(LoadingBundle bundle)
		{
			if (!bundle.isLoaded && bundle != _loadingBundle && !_bundleQueue.Contains(bundle))
				_bundleQueue.Enqueue(bundle);
		}

		/// <summary>
		/// One bundle a frame: the repository holds no art, so a bundle is in once its turn comes.
		/// </summary>
		void Update()
		{
			// Asset loads do not wait for the file table: art is a placeholder anyway.
			CompletePendingLoads();

			if (_state != ManagerState.Initialized)
				return;

			if (_loadingBundle != null)
			{
				_loadingBundle.isLoaded = true;
				_loadingBundle = null;
				_loadingBundleProgress = 1f;
			}
			else if (_bundleQueue.Count > 0)
			{
				_loadingBundle = _bundleQueue.Dequeue();
				_loadingBundleProgress = 0f;
			}

			if (_loadingBundle == null && _bundleQueue.Count == 0 && _currentLoadLevel < _requestedLoadLevel)
			{
				_currentLoadLevel = _requestedLoadLevel;
				Utils.Fire(OnCurrentLoadedLevelChanged);
			}
			else if (_loadingBundle == null && _bundleQueue.Count == 0 && _requestedLoadLevel >= 0 && _currentLoadLevel < ALL_LEVELS)
			{
				// Once the requested levels are in, the next ones load in the background, a level
				// at a time; past the table's last bundle every level is in.
				LoadingBundle next = _bundles.Where(x => !x.isLoaded && x.loadLevel > _currentLoadLevel).OrderBy(x => x.loadLevel).FirstOrDefault();
				if (next != null)
				{
					RequestBundleLevel(next.loadLevel);
				}
				else
				{
					_currentLoadLevel = ALL_LEVELS;
					Utils.Fire(OnCurrentLoadedLevelChanged);
				}
			}
		}

		/// <summary>
		/// Loads queued during this frame's callbacks wait for the next frame.
		/// </summary>
		void CompletePendingLoads()
		{
			if (_pendingLoads.Count == 0)
				return;

			List<PendingLoad> loads = new List<PendingLoad>(_pendingLoads);
			_pendingLoads.Clear();
			foreach (PendingLoad load in loads)
			{
				UnityEngine.Object asset;
				LoadResult result = LoadAsset(load.reference.name, load.reference.type, out asset);
				load.reference.Complete(load.ticket, asset, result);
			}
		}

		internal void QueueLoad(LoadingReference reference, int ticket)
		{
			_pendingLoads.Add(new PendingLoad() { reference = reference, ticket = ticket });
		}

		/// <summary>
		/// A text asset is the data folder's file of that name (as is, .bytes or .txt); anything
		/// else is art, which loads as the engine's blank placeholder of its type.
		/// </summary>
		internal LoadResult LoadAsset(string name, Type type, out UnityEngine.Object asset)
		{
			asset = null;
			if (string.IsNullOrEmpty(name) || type == null)
				return LoadResult.NotFound;

			if (type == typeof(TextAsset))
			{
				string path = FindDataFile(name, type);
				if (path == null)
					return LoadResult.NotFound;
				try
				{
					TextAsset textAsset = new TextAsset(File.ReadAllBytes(path));
					textAsset.name = name;
					asset = textAsset;
				}
				catch (IOException)
				{
					return LoadResult.Failed;
				}
			}
			else
			{
				// One asset per name and type, as a bundle gives the same asset to every load.
				LoadingHandle handle = new LoadingHandle(name, type);
				if (!_placeholders.TryGetValue(handle, out asset) || asset == null)
				{
					asset = Resources.Load(name, type);
					if (asset == null)
						return LoadResult.NotFound;
					_placeholders[handle] = asset;
				}
			}

			LoadingBundle bundle = FindBundle(name);
			if (bundle != null)
				LoadedHandleReferences.AddReference(new LoadingHandle(name, type), bundle, type);
			return LoadResult.Success;
		}

		string FindDataFile(string name, Type type)
		{
			if (type != typeof(TextAsset) || string.IsNullOrEmpty(name))
				return null;
			string folder = LoadingUtils.LocalPath(_baseUrl);
			if (folder == null)
				return null;
			foreach (string file in new[] { name, name + ".bytes", name + ".txt" })
			{
				string path = Path.Combine(folder, file);
				if (File.Exists(path))
					return path;
			}
			return null;
		}
	}
}
