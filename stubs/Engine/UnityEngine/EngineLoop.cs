// Stand-in for the Unity engine's player loop, scene and life cycle. The host (and tests) drive it:
// EngineLoop.Frame()/Frames(n) run frames of a fixed step; Roots lists the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class EngineLoop
	{
		/// <summary>Game time one frame advances (Time.deltaTime).</summary>
		public const float Step = 1f / 30f;

		private static readonly List<GameObject> s_SceneRoots = new List<GameObject>();
		private static readonly List<GameObject> s_AssetRoots = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		private static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
		private static readonly List<Object> s_Pending = new List<Object>();
		private static int s_LoadDepth;
		private static int s_BehaviourOrder;
		private static bool s_InEndOfFrame;
		private static string s_PersistentDataPath;

		private sealed class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
			public float repeat;
		}

		// ---- host API ----

		/// <summary>Root GameObjects of the scene, in creation order (assets such as placeholder prefabs are not in it).</summary>
		public static IEnumerable<GameObject> Roots
		{
			get { return s_SceneRoots.ToArray(); }
		}

		/// <summary>Application.persistentDataPath (default: a folder under the temp folder).</summary>
		public static string PersistentDataPath
		{
			get
			{
				if (s_PersistentDataPath == null)
				{
					s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "engine-persistent");
					Directory.CreateDirectory(s_PersistentDataPath);
				}
				return s_PersistentDataPath;
			}
			// Unity's Application.persistentDataPath cannot be set. Here the host may point it at
			// another folder, which is created when it is set; after null is set, the next read
			// falls back to the temp folder again.
			set
			{
				s_PersistentDataPath = value;
				if (value != null)
					Directory.CreateDirectory(value);
			}
		}

		/// <summary>Application.platform (default a desktop player).</summary>
		public static RuntimePlatform Platform { get; set; } = RuntimePlatform.LinuxPlayer;

		/// <summary>Where Debug.Log and script exceptions are written (default standard error).</summary>
		public static TextWriter Log { get; set; } = Console.Error;

		/// <summary>Every exception a script message, coroutine or Invoke threw (Unity logs it and goes on; so do we).</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();

		/// <summary>URLs given to Application.OpenURL and scripts given to Application.ExternalEval (nothing is opened or run).</summary>
		public static readonly List<string> OpenedUrls = new List<string>();

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested { get; internal set; }

		public static void Frames(int n)
		{
			for (int i = 0; i < n; i++)
				Frame();
		}

		/// <summary>One frame: Start (first time), Update, Invokes, coroutines, LateUpdate, end-of-frame coroutines, destroys.</summary>
		public static void Frame()
		{
			Time.Advance(Step);
			Input.BeginFrame();
			MonoBehaviour[] behaviours = s_Behaviours.ToArray();
			foreach (MonoBehaviour b in behaviours)
			{
				if (!b.m_Started && IsRunning(b))
				{
					b.m_Started = true;
					Messages.Send(b, "Start");
				}
			}
			foreach (MonoBehaviour b in behaviours)
			{
				if (b.m_Started && IsRunning(b))
					Messages.Send(b, "Update");
			}
			RunInvokes();
			RunCoroutines(false);
			Animator.Tick();
			foreach (MonoBehaviour b in behaviours)
			{
				if (b.m_Started && IsRunning(b))
					Messages.Send(b, "LateUpdate");
			}
			s_InEndOfFrame = true;
			try
			{
				RunCoroutines(true);
			}
			finally
			{
				s_InEndOfFrame = false;
			}
			RunDestroyQueue();
			Input.EndFrame();
			CompactBehaviours();
		}

		/// <summary>Destroys everything (scene and assets) and resets time, random seed, input and logs; for tests.</summary>
		public static void Reset()
		{
			s_DestroyQueue.Clear();
			foreach (GameObject go in s_SceneRoots.ToArray())
				DestroyNow(go);
			foreach (GameObject go in s_AssetRoots.ToArray())
				DestroyNow(go);
			s_SceneRoots.Clear();
			s_AssetRoots.Clear();
			s_Behaviours.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_DestroyQueue.Clear();
			s_Pending.Clear();
			s_LoadDepth = 0;
			Exceptions.Clear();
			OpenedUrls.Clear();
			QuitRequested = false;
			Time.ResetTime();
			Random.Reseed(Random.DefaultSeed);
			Input.ResetInput();
			Animator.Reset();
			SerializedFields.ResetCaches();
			Resources.ResetCache();
			Shader.ResetCache();
		}

		/// <summary>Calls a Unity message by name on every script of the object (as GameObject.SendMessage, no receiver needed).</summary>
		public static void SendMessage(GameObject target, string method, object arg = null)
		{
			target.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>Sends a message (OnApplicationPause(true), OnApplicationQuit...) to every running script of the scene,
		/// as Unity does for application events.</summary>
		public static void SendToAll(string method, object arg = null)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
			{
				if (IsRunning(b))
					Messages.Send(b, method, arg, arg != null);
			}
		}

		/// <summary>Every scene GameObject, depth first in hierarchy order (inactive ones included).</summary>
		public static IEnumerable<GameObject> AllSceneObjects()
		{
			foreach (GameObject root in s_SceneRoots.ToArray())
			{
				foreach (GameObject go in Subtree(root))
					yield return go;
			}
		}

		/// <summary>Path of an object from its root, "Root/Child/Grandchild".</summary>
		public static string PathOf(GameObject go)
		{
			string path = go.name;
			for (Transform t = go.transform.parent; t != null; t = t.parent)
				path = t.name + "/" + path;
			return path;
		}

		// ---- scene ----

		internal static void AddRoot(GameObject go)
		{
			List<GameObject> list = go.m_IsAsset ? s_AssetRoots : s_SceneRoots;
			if (!list.Contains(go))
				list.Add(go);
		}

		internal static void RemoveRoot(GameObject go)
		{
			s_SceneRoots.Remove(go);
			s_AssetRoots.Remove(go);
		}

		internal static int RootIndex(GameObject go)
		{
			int i = s_SceneRoots.IndexOf(go);
			return i >= 0 ? i : s_AssetRoots.IndexOf(go);
		}

		/// <summary>OnTransformParentChanged to the running scripts of the moved subtree, as Unity does.</summary>
		internal static void OnParentChanged(Transform t)
		{
			if (s_LoadDepth > 0)
				return;
			foreach (GameObject g in Subtree(t.m_GameObject))
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					if (c is MonoBehaviour mb && mb.m_EnableCalled && !mb.m_Destroyed)
						Messages.Send(mb, "OnTransformParentChanged");
				}
			}
			if (t is RectTransform rt && t.m_Parent is RectTransform)
				rt.DimensionsChanged();
		}

		internal static List<GameObject> Subtree(GameObject root)
		{
			List<GameObject> list = new List<GameObject>();
			CollectSubtree(root.m_Transform, list);
			return list;
		}

		private static void CollectSubtree(Transform t, List<GameObject> list)
		{
			list.Add(t.m_GameObject);
			foreach (Transform c in t.m_Children)
				CollectSubtree(c, list);
		}

		internal static GameObject FindGameObject(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			bool absolute = name[0] == '/';
			string[] parts = name.Trim('/').Split('/');
			string last = parts[parts.Length - 1];
			foreach (GameObject go in AllSceneObjects())
			{
				if (go.name != last || !go.activeInHierarchy)
					continue;
				Transform t = go.m_Transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0; i--)
				{
					t = t.m_Parent;
					if (t == null || t.name != parts[i])
					{
						match = false;
						break;
					}
				}
				if (match && absolute && t.m_Parent != null)
					match = false;
				if (match)
					return go;
			}
			return null;
		}

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			if (type == typeof(GameObject))
			{
				foreach (GameObject go in AllSceneObjects())
				{
					if (go.activeInHierarchy)
						yield return go;
				}
				yield break;
			}
			foreach (GameObject go in AllSceneObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				foreach (Component c in go.m_Components.ToArray())
				{
					if (!c.m_Destroyed && type.IsInstanceOfType(c))
						yield return c;
				}
			}
		}

		// ---- components and life cycle ----

		/// <summary>Adds a component: required components first, serialization defaults (SerializedFields.Fill),
		/// then Awake/OnEnable if the object is active in the scene. beforeFill runs between creation and defaults; spec is
		/// the owner's view of the object (Views), applied with the type's own view.</summary>
		internal static Component AddComponent(GameObject go, Type type, int depth, Action<Component> beforeFill, System.Text.Json.Nodes.JsonObject spec = null)
		{
			if (go == null || go.m_Destroyed)
				throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
			if (type == null || !typeof(Component).IsAssignableFrom(type))
				throw new ArgumentException("AddComponent asking for invalid type");
			if (typeof(Transform).IsAssignableFrom(type))
				return go.m_Transform;
			if (type.IsAbstract || type.IsInterface)
			{
				Debug.LogError("Cannot add component of abstract type " + type.Name);
				return null;
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (r != null && go.FindComponent(r) == null)
					{
						Type concrete = SerializedFields.Concrete(r);
						if (concrete != null)
							AddComponent(go, concrete, depth, null);
					}
				}
			}
			if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.FindComponent(type) != null)
				return null;
			Component c = CreateComponent(type);
			c.m_GameObject = go;
			go.m_Components.Add(c);
			BeginLoad();
			try
			{
				s_Pending.Add(c);
				beforeFill?.Invoke(c);
				SerializedFields.Fill(c, depth, spec);
			}
			finally
			{
				EndLoad();
			}
			return c;
		}

		internal static Component CreateComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			if (c is MonoBehaviour mb)
			{
				mb.m_Order = ++s_BehaviourOrder;
				s_Behaviours.Add(mb);
			}
			return c;
		}

		/// <summary>Life-cycle messages are held back while a hierarchy is being built (defaults, clones) and run at its end.</summary>
		internal static void BeginLoad()
		{
			s_LoadDepth++;
		}

		internal static void EndLoad()
		{
			if (--s_LoadDepth > 0)
				return;
			while (s_Pending.Count > 0)
			{
				Object[] pending = s_Pending.ToArray();
				s_Pending.Clear();
				foreach (Object o in pending)
				{
					if (o is GameObject g)
						Refresh(g);
					else if (o is Component c)
						RefreshComponent(c);
				}
			}
		}

		/// <summary>Brings Awake/OnEnable/OnDisable of every script in the subtree in line with its activity.</summary>
		internal static void Refresh(GameObject go)
		{
			if (s_LoadDepth > 0)
			{
				s_Pending.Add(go);
				return;
			}
			foreach (GameObject g in Subtree(go))
			{
				foreach (Component c in g.m_Components.ToArray())
					RefreshComponent(c);
			}
		}

		internal static void RefreshComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.m_Destroyed)
				return;
			if (s_LoadDepth > 0)
			{
				s_Pending.Add(c);
				return;
			}
			GameObject go = mb.m_GameObject;
			if (go == null || go.m_Destroyed)
				return;
			bool live = !go.m_IsAsset && go.activeInHierarchy;
			if (live && !mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Messages.Send(mb, "Awake");
				if (mb.m_Destroyed || go.m_Destroyed)
					return;
				live = !go.m_IsAsset && go.activeInHierarchy;
			}
			bool want = live && mb.enabled && mb.m_Awoken;
			if (want && !mb.m_EnableCalled)
			{
				mb.m_EnableCalled = true;
				Messages.Send(mb, "OnEnable");
			}
			else if (!want && mb.m_EnableCalled)
			{
				mb.m_EnableCalled = false;
				Messages.Send(mb, "OnDisable");
			}
			if (!live && !mb.m_Destroyed && mb.m_HasCoroutines)
				StopCoroutines(mb, co => true);
		}

		private static bool IsRunning(MonoBehaviour b)
		{
			return !b.m_Destroyed && b.m_EnableCalled && b.enabled && b.m_GameObject != null && !b.m_GameObject.m_IsAsset && b.m_GameObject.activeInHierarchy;
		}

		private static void CompactBehaviours()
		{
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
		}

		// ---- destroy ----

		internal static void QueueDestroy(Object obj, float delay)
		{
			if (obj.m_Destroyed)
				return;
			s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(delay, 0f)));
		}

		private static void RunDestroyQueue()
		{
			for (int guard = 0; guard < 100; guard++)
			{
				List<KeyValuePair<Object, float>> due = s_DestroyQueue.FindAll(e => e.Value <= Time.time + 0.00001f);
				if (due.Count == 0)
					return;
				s_DestroyQueue.RemoveAll(e => e.Value <= Time.time + 0.00001f);
				foreach (var e in due)
					DestroyNow(e.Key);
			}
		}

		/// <summary>DestroyImmediate: OnDisable then OnDestroy down the hierarchy; the objects then compare equal to null.</summary>
		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
				return;
			if (obj is GameObject go)
			{
				List<GameObject> all = Subtree(go);
				foreach (GameObject g in all)
				{
					foreach (Component c in g.m_Components.ToArray())
					{
						if (c is MonoBehaviour mb && mb.m_EnableCalled && !mb.m_Destroyed)
						{
							mb.m_EnableCalled = false;
							Messages.Send(mb, "OnDisable");
						}
					}
				}
				foreach (GameObject g in all)
				{
					foreach (Component c in g.m_Components.ToArray())
					{
						if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed)
							Messages.Send(mb, "OnDestroy");
					}
				}
				if (go.m_Destroyed)
					return;
				Transform t = go.m_Transform;
				if (t.m_Parent != null)
					t.m_Parent.m_Children.Remove(t);
				else
					RemoveRoot(go);
				foreach (GameObject g in all)
				{
					foreach (Component c in g.m_Components)
						MarkDestroyed(c);
					g.m_Destroyed = true;
				}
				return;
			}
			if (obj is Component comp)
			{
				if (comp is Transform)
				{
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					return;
				}
				if (comp is MonoBehaviour mb)
				{
					if (mb.m_EnableCalled)
					{
						mb.m_EnableCalled = false;
						Messages.Send(mb, "OnDisable");
					}
					if (mb.m_Awoken && !mb.m_Destroyed)
						Messages.Send(mb, "OnDestroy");
				}
				if (comp.m_GameObject != null)
					comp.m_GameObject.m_Components.Remove(comp);
				MarkDestroyed(comp);
				return;
			}
			obj.m_Destroyed = true;
		}

		private static void MarkDestroyed(Component c)
		{
			c.m_Destroyed = true;
			if (c is MonoBehaviour mb)
			{
				if (mb.m_HasCoroutines)
					StopCoroutines(mb, co => true);
				CancelInvokes(mb, null);
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine co = new Coroutine();
			co.m_Owner = owner;
			co.m_Routine = routine;
			co.m_MethodName = methodName;
			co.m_Stack.Push(routine);
			s_Coroutines.Add(co);
			owner.m_HasCoroutines = true;
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Owner == (object)owner && !co.m_Done && match(co))
					co.Stop();
			}
			s_Coroutines.RemoveAll(co => co.m_Done);
		}

		/// <summary>Runs the routine until it yields something to wait for, or ends.</summary>
		private static void Advance(Coroutine co)
		{
			co.m_Wait = null;
			for (int guard = 0; guard < 100000; guard++)
			{
				if (co.m_Done || co.m_Stack.Count == 0)
				{
					co.m_Done = true;
					return;
				}
				if (co.m_Owner.m_Destroyed)
				{
					co.Stop();
					return;
				}
				IEnumerator top = co.m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					ReportException(e);
					co.Stop();
					return;
				}
				if (co.m_Done)
					return;
				if (!moved)
				{
					co.m_Stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					co.m_Stack.Push(nested);
					continue;
				}
				co.m_Wait = current;
				co.m_WaitFrame = Time.frameCount;
				co.m_WaitInEnd = s_InEndOfFrame;
				if (current is WaitForSeconds w)
					co.m_WaitUntil = Time.time + w.m_Seconds;
				return;
			}
		}

		private static bool Ready(Coroutine co, bool endOfFrame)
		{
			object w = co.m_Wait;
			if (w is WaitForEndOfFrame)
				return endOfFrame && (Time.frameCount > co.m_WaitFrame || !co.m_WaitInEnd);
			if (endOfFrame)
				return false;
			if (w is WaitForSeconds)
				return Time.time >= co.m_WaitUntil - 0.00001f;
			if (w is Coroutine other)
				return other.m_Done;
			if (w is AsyncOperation op)
				return op.isDone;
			if (w is WWW www)
				return www.isDone;
			return Time.frameCount > co.m_WaitFrame;
		}

		private static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Done)
					continue;
				if (co.m_Owner.m_Destroyed)
				{
					co.Stop();
					continue;
				}
				if (Ready(co, endOfFrame))
					Advance(co);
			}
			s_Coroutines.RemoveAll(co => co.m_Done);
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			s_Invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + Math.Max(time, 0f), repeat = repeat });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string method)
		{
			s_Invokes.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
		}

		private static void RunInvokes()
		{
			foreach (InvokeEntry e in s_Invokes.ToArray())
			{
				if (!s_Invokes.Contains(e) || e.time > Time.time + 0.00001f)
					continue;
				if (e.owner.m_Destroyed)
				{
					s_Invokes.Remove(e);
					continue;
				}
				if (e.repeat > 0f)
					e.time += e.repeat;
				else
					s_Invokes.Remove(e);
				if (!Messages.Send(e.owner, e.method))
					Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
			}
		}

		// ---- logging ----

		internal static void ReportException(Exception e)
		{
			Exceptions.Add(e);
			Log?.WriteLine("Exception: " + e);
		}
	}
}
