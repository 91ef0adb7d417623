// Stand-in for UnityEngine.GameObject (Unity engine scene object). Its transform is always a RectTransform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized]
		internal readonly List<Component> m_Components = new List<Component>();
		[NonSerialized]
		internal RectTransform m_Transform;
		[NonSerialized]
		internal bool m_ActiveSelf = true;
		/// <summary>True for assets (placeholder prefabs and their children): outside the scene, never updated.</summary>
		[NonSerialized]
		internal bool m_IsAsset;
		/// <summary>A placeholder prefab of unknown content (or its clone): GetComponent adds an engine or plug-in component
		/// asked for (its art).</summary>
		[NonSerialized]
		internal bool m_Placeholder;
		/// <summary>An object made for a serialized component field (content beyond that component unknown): Transform.Find
		/// adds a missing named child on demand, as the real object would have had it.</summary>
		[NonSerialized]
		internal bool m_UnknownChildren;
		[NonSerialized]
		private string m_Tag = "Untagged";
		[NonSerialized]
		private int m_Layer;

		public GameObject()
			: this("New Game Object")
		{
		}

		public GameObject(string name)
			: this(name, null, false)
		{
		}

		public GameObject(string name, params Type[] components)
			: this(name, null, false)
		{
			if (components != null)
			{
				foreach (Type t in components)
					AddComponent(t);
			}
		}

		internal GameObject(string name, Transform parent, bool asset)
		{
			SetName(name);
			m_IsAsset = parent != null ? parent.gameObject.m_IsAsset : asset;
			// Every object here gets a RectTransform as its transform. Unity gives a plain new
			// GameObject an ordinary Transform and uses a RectTransform only for UI objects.
			m_Transform = new RectTransform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (parent != null)
			{
				m_Transform.m_Parent = parent;
				parent.m_Children.Add(m_Transform);
			}
			else
			{
				EngineLoop.AddRoot(this);
			}
		}

		public GameObject gameObject { get { return this; } }

		public Transform transform { get { return m_Transform; } }

		public bool activeSelf { get { return m_ActiveSelf; } }

		/// <summary>Active itself and all its parents.</summary>
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
				{
					if (!t.m_GameObject.m_ActiveSelf)
						return false;
				}
				return !m_Destroyed;
			}
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public string tag
		{
			get { return m_Tag; }
			// Any string is kept here, and null becomes "Untagged". Unity throws a UnityException
			// when the tag is not defined in the project's tag list.
			set { m_Tag = value ?? "Untagged"; }
		}

		public int layer
		{
			get { return m_Layer; }
			// Any int is stored here. Unity accepts only layers 0 to 31 and logs an error for any
			// other value.
			set { m_Layer = value; }
		}

		public bool CompareTag(string tag)
		{
			return m_Tag == tag;
		}

		/// <summary>Activates/deactivates; OnEnable/OnDisable (and a first Awake) run down the hierarchy as Unity does.</summary>
		public void SetActive(bool value)
		{
			if (m_Destroyed || m_ActiveSelf == value)
				return;
			m_ActiveSelf = value;
			EngineLoop.Refresh(this);
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			return EngineLoop.AddComponent(this, componentType, 0, null);
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
			{
				if (c is T t && !c.m_Destroyed)
					return t;
			}
			// On a placeholder, a missing engine or plug-in component can be added and returned
			// here. Unity's GetComponent never adds a component and returns null when none is
			// found.
			if (m_Placeholder && PlaceholderComponent(typeof(T)) is T added)
				return added;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			Component c = FindComponent(type);
			// As in the generic overload, a placeholder may get the component created on demand.
			// In Unity this lookup only searches and never creates.
			if (c == null && m_Placeholder)
				c = PlaceholderComponent(type);
			return c;
		}

		/// <summary>GetComponent without the placeholder's add-on-demand.</summary>
		internal Component FindComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
					return c;
			}
			return null;
		}

		private Component PlaceholderComponent(Type type)
		{
			if (m_Destroyed || !typeof(Component).IsAssignableFrom(type))
				return null;
			Type concrete = SerializedFields.Concrete(type);
			if (concrete == null || !SerializedFields.GrowsOnDemand(concrete))
				return null;
			return EngineLoop.AddComponent(this, concrete, 0, null);
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type))
					return c;
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			GetComponents(list);
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in m_Components)
			{
				if (c is T t && !c.m_Destroyed)
					results.Add(t);
			}
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
					list.Add(c);
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		/// <summary>Depth first, this object first; inactive objects only if asked.</summary>
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			if (includeInactive || activeInHierarchy)
			{
				T own = GetComponent<T>();
				if (own != null)
					return own;
			}
			foreach (Transform child in m_Transform.m_Children)
			{
				T found = child.m_GameObject.GetComponentInChildren<T>(includeInactive);
				if (found != null)
					return found;
			}
			return default(T);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			if (includeInactive || activeInHierarchy)
			{
				Component own = GetComponent(type);
				if (own != null)
					return own;
			}
			foreach (Transform child in m_Transform.m_Children)
			{
				Component found = child.m_GameObject.GetComponentInChildren(type, includeInactive);
				if (found != null)
					return found;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			GetComponentsInChildren(includeInactive, list);
			return list.ToArray();
		}

		public void GetComponentsInChildren<T>(List<T> results)
		{
			GetComponentsInChildren(false, results);
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			CollectInChildren(includeInactive, results);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(includeInactive, list);
			return list.FindAll(c => type.IsInstanceOfType(c)).ToArray();
		}

		private void CollectInChildren<T>(bool includeInactive, List<T> results)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in m_Components)
			{
				if (c is T t && !c.m_Destroyed)
					results.Add(t);
			}
			foreach (Transform child in m_Transform.m_Children)
				child.m_GameObject.CollectInChildren(includeInactive, results);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!t.m_GameObject.activeInHierarchy)
					continue;
				T found = t.m_GameObject.GetComponent<T>();
				if (found != null)
					return found;
			}
			return default(T);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			List<T> list = new List<T>();
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!includeInactive && !t.m_GameObject.activeInHierarchy)
					continue;
				foreach (Component c in t.m_GameObject.m_Components)
				{
					if (c is T found && !c.m_Destroyed)
						list.Add(found);
				}
			}
			return list.ToArray();
		}

		// ---- Unity 4 shortcuts ----

		public Renderer renderer { get { return m_Transform.renderer; } }
		public Collider2D collider2D { get { return m_Transform.collider2D; } }
		public Animation animation { get { return m_Transform.animation; } }
		public ParticleSystem particleSystem { get { return m_Transform.particleSystem; } }

		// ---- messages ----

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in m_Components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.m_Destroyed)
					received |= Messages.Send(mb, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// ---- lookup ----

		/// <summary>An active scene object by name, or by path ("a/b", "/root/child").</summary>
		public static GameObject Find(string name)
		{
			return EngineLoop.FindGameObject(name);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in EngineLoop.AllSceneObjects())
			{
				if (go.m_Tag == tag && go.activeInHierarchy)
					list.Add(go);
			}
			return list.ToArray();
		}
	}
}
