// The host does Unity's part: this is the game's one scene as Unity would load it. It creates the
// scene's objects (the "Bootstrap" object with its BuildSettings, a dev build, and its Languages,
// and the managers Game.Init and the views find), and nothing else: Bootstrap starts the game on
// the first frame, and the game's own code does the rest. With a release server the build is a
// release build, pointed at this machine by the host's setting (ReleaseAddresses).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Bellanor;
using Opencoding.Console;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host
{
	public static class HostScene
	{
		public const string DATA_FOLDER = "data";
		public const string VIEWS_FOLDER = "views";

		const string LANGUAGE_PREFIX = "language_";
		const string DEFAULT_LANGUAGE = "en";

		/// <summary>
		/// Creates the scene under persistentDataPath (Application.persistentDataPath) with the
		/// language texts of dataFolder (data/language_XX.bytes; English first, it is the
		/// fallback) and the prefabs' views (data/views). Returns the Bootstrap; it boots the game
		/// on the first frame. With releaseServer (ws://HOST:PORT) a release build: it has no dev
		/// options to type the addresses into, so the host gives the game that server and dataFolder.
		/// </summary>
		public static Bootstrap Build(string dataFolder, string persistentDataPath, string releaseServer = null)
		{
			if (!Directory.Exists(dataFolder))
				throw new DirectoryNotFoundException(string.Format("no data folder {0}", dataFolder));

			EngineLoop.PersistentDataPath = Path.GetFullPath(persistentDataPath);
			Views.Folder = Path.Combine(dataFolder, VIEWS_FOLDER);
			UnityEngine.Debug.isDebugBuild = true;

			// As Unity loads a scene: every object is made with its serialized values first, and
			// only then do they wake up (Awake, OnEnable), in the scene's order. Bootstrap comes
			// first, so its Start (which boots the game) runs before the Start of the managers
			// that read Game.instance.
			List<GameObject> roots = new List<GameObject>();
			Bootstrap bootstrap = Add<Bootstrap>("Bootstrap", roots);
			bootstrap.gameObject.AddComponent<PersistentDataManager>();

			BuildSettings buildSettings = ScriptableObject.CreateInstance<BuildSettings>();
			buildSettings.name = "BuildSettings";
			buildSettings.devVersion = releaseServer == null;
			bootstrap.buildSettings = buildSettings;
			if (releaseServer != null)
			{
				ReleaseAddresses addresses = bootstrap.gameObject.AddComponent<ReleaseAddresses>();
				addresses.server = releaseServer;
				addresses.data = FileUrl(dataFolder);
			}
			bootstrap.Languages = LoadLanguages(dataFolder);
			bootstrap.autoBoot = true;

			Add<EventSystem>("EventSystem", roots);
			Add<AuthenticationManager>("AuthenticationManager", roots);
			Add<LoadingManager>("LoadingManager", roots);
			Add<ViewManager>("ViewManager", roots);
			WindowManager windowManager = Add<WindowManager>("WindowManager", roots);
			ReferencePrefabs(windowManager.PopupsControls);
			Add<InputManager>("InputManager", roots);
			Add<Pool>("Pool", roots);
			Add<InfoPanel>("InfoPanel", roots);
			Add<AssetManager>("AssetManager", roots);
			Add<SoundManager>("SoundManager", roots);
			Add<SettingsManager>("SettingsManager", roots);
			Add<FxManager>("FxManager", roots);
			Add<Formulas>("Formulas", roots);
			Add<AdNetworks>("AdNetworks", roots);
			Add<DebugConsole>("DebugConsole", roots);

			foreach (GameObject root in roots)
				root.SetActive(true);

			return bootstrap;
		}

		/// <summary>
		/// The host's setting that points a release build at this machine. Its Start runs after
		/// Bootstrap's (which makes the game) and before the game's first frame, so the addresses
		/// are the game's before the login connects, as the dev options' fields set them.
		/// </summary>
		public class ReleaseAddresses : MonoBehaviour
		{
			public string server;
			public string data;

			void Start()
			{
				Bellanor.Game.instance.serverAddress = server;
				Bellanor.Game.instance.dataServerAddress = data;
			}
		}

		/// <summary>
		/// A root object with its component, asleep until the scene is complete.
		/// </summary>
		static T Add<T>(string name, List<GameObject> roots) where T : Component
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			roots.Add(go);
			return go.AddComponent<T>();
		}

		/// <summary>
		/// A holder of shared prefabs (PopupsControls: "references to shared popup prefabs for
		/// other code to clone") references assets, not scene objects, as the scene file says:
		/// each of its component fields gets a prefab (a blank one, the repository has none)
		/// in place of the scene child the serialization defaults gave it.
		/// </summary>
		static void ReferencePrefabs(MonoBehaviour holder)
		{
			if (holder == null)
				return;

			foreach (FieldInfo field in holder.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (!typeof(Component).IsAssignableFrom(field.FieldType))
					continue;

				Component child = field.GetValue(holder) as Component;
				field.SetValue(holder, SerializedFields.Placeholder(field.FieldType, field.Name));
				if (child != null && child.transform.parent == holder.transform)
					UnityEngine.Object.DestroyImmediate(child.gameObject);
			}
		}

		/// <summary>
		/// The text assets Bootstrap.Languages holds, named as their files (language_en...).
		/// </summary>
		static List<TextAsset> LoadLanguages(string dataFolder)
		{
			List<string> files = new List<string>(Directory.GetFiles(dataFolder, LANGUAGE_PREFIX + "*.bytes"));
			files.Sort(StringComparer.Ordinal);
			int english = files.FindIndex(f => Path.GetFileNameWithoutExtension(f) == LANGUAGE_PREFIX + DEFAULT_LANGUAGE);
			if (english > 0)
			{
				string file = files[english];
				files.RemoveAt(english);
				files.Insert(0, file);
			}

			List<TextAsset> languages = new List<TextAsset>();
			foreach (string file in files)
			{
				TextAsset asset = new TextAsset(File.ReadAllBytes(file));
				asset.name = Path.GetFileNameWithoutExtension(file);
				languages.Add(asset);
			}
			return languages;
		}

		/// <summary>
		/// The data/ folder: under the current folder, else under the nearest folder above start
		/// that holds one.
		/// </summary>
		public static string FindDataFolder(string start)
		{
			string here = Path.Combine(Directory.GetCurrentDirectory(), DATA_FOLDER);
			if (File.Exists(Path.Combine(here, LoadingManager.FAT_FILE)))
				return here;

			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				string candidate = Path.Combine(dir.FullName, DATA_FOLDER);
				if (File.Exists(Path.Combine(candidate, LoadingManager.FAT_FILE)))
					return candidate;
			}
			return null;
		}

		/// <summary>
		/// The URL the dev options' data field takes for a folder: file:///ABSOLUTE/PATH.
		/// </summary>
		public static string FileUrl(string folder)
		{
			return new Uri(Path.GetFullPath(folder)).AbsoluteUri.TrimEnd('/');
		}
	}
}
