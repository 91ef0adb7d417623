// Stand-in for the Unity engine's serialization rules: which fields are serialized, the defaults a loaded
// scene/prefab gives them (never null; blank placeholder assets for missing art), and the copy Instantiate makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class SerializedFields
	{
		/// <summary>Nesting depth after which object-reference fields stay null (guards recursive prefabs/classes).</summary>
		public static int MaxDepth = 6;

		/// <summary>Concrete type to create for an abstract field type (e.g. Graphic -> Image); engine UI may register more.</summary>
		public static readonly Dictionary<Type, Type> Substitutes = new Dictionary<Type, Type>
		{
			{ typeof(Renderer), typeof(SpriteRenderer) },
			{ typeof(Collider2D), typeof(BoxCollider2D) },
			{ typeof(Texture), typeof(Texture2D) },
		};

		static SerializedFields()
		{
			// The UI stand-in's abstract bases, found by name so this file does not depend on them.
			AddSubstitute("UnityEngine.UI.Graphic", "UnityEngine.UI.Image");
			AddSubstitute("UnityEngine.UI.MaskableGraphic", "UnityEngine.UI.Image");
			AddSubstitute("UnityEngine.UI.Selectable", "UnityEngine.UI.Button");
			AddSubstitute("UnityEngine.UI.LayoutGroup", "UnityEngine.UI.VerticalLayoutGroup");
			AddSubstitute("UnityEngine.UI.HorizontalOrVerticalLayoutGroup", "UnityEngine.UI.VerticalLayoutGroup");
			AddSubstitute("UnityEngine.UI.BaseMeshEffect", "UnityEngine.UI.Shadow");
			AddSubstitute("TMPro.TMP_Text", "TMPro.TextMeshProUGUI");
		}

		private static void AddSubstitute(string abstractName, string concreteName)
		{
			Type a = typeof(Object).Assembly.GetType(abstractName);
			Type c = concreteName != null ? typeof(Object).Assembly.GetType(concreteName) : null;
			if (a != null && c != null && a.IsAssignableFrom(c))
				Substitutes[a] = c;
		}

		private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
		private static readonly Dictionary<Type, FieldInfo[]> s_Serialized = new Dictionary<Type, FieldInfo[]>();
		private static readonly Dictionary<Type, FieldInfo[]> s_Copied = new Dictionary<Type, FieldInfo[]>();
		private static readonly Dictionary<(Type, string), Component> s_Prefabs = new Dictionary<(Type, string), Component>();

		internal static void ResetCaches()
		{
			s_Prefabs.Clear();
		}

		// ---- rules ----

		/// <summary>Unity's rule: public (or [SerializeField]), not static/readonly/const/[NonSerialized], of a serializable type.</summary>
		public static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || IsNonSerialized(f))
				return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
				return false;
			return IsSerializableType(f.FieldType);
		}

		public static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string))
				return true;
			if (typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableElement(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer || t == typeof(object))
				return false;
			if (t.IsAbstract && !Substitutes.ContainsKey(t))
				return false;
			if (t.Assembly == s_EngineAssembly)
				return t.IsValueType || HasSerializable(t);
			if (t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)))
				return false;
			return HasSerializable(t);
		}

		// [NonSerialized] and [Serializable] are metadata flags; the "formatter" obsoletion does not concern reading them.
#pragma warning disable SYSLIB0050
		private static bool IsNonSerialized(FieldInfo f)
		{
			return (f.Attributes & FieldAttributes.NotSerialized) != 0;
		}

		private static bool HasSerializable(Type t)
		{
			return (t.Attributes & TypeAttributes.Serializable) != 0;
		}
#pragma warning restore SYSLIB0050

		private static bool IsSerializableElement(Type e)
		{
			if (e.IsArray || (e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)))
				return false;
			return IsSerializableType(e);
		}

		/// <summary>The serialized fields of a type that get defaults, base classes included (those declared in the engine's own types excluded).</summary>
		public static FieldInfo[] SerializedFieldsOf(Type type)
		{
			if (s_Serialized.TryGetValue(type, out FieldInfo[] fields))
				return fields;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				// Fields of the engine's own types (UI widgets too) keep what their constructors give: Unity's
				// built-in null material/sprite/target are legitimate.
				if (t.Assembly == s_EngineAssembly)
					continue;
				foreach (FieldInfo f in t.GetFields(InstanceFields))
				{
					if (IsSerialized(f))
						list.Add(f);
				}
			}
			fields = list.ToArray();
			s_Serialized[type] = fields;
			return fields;
		}

		/// <summary>The fields Instantiate copies: serialized ones for game types; for the engine's own types every
		/// instance field but [NonSerialized] and delegate ones (Unity copies built-in state natively).</summary>
		public static FieldInfo[] CopiedFieldsOf(Type type)
		{
			if (s_Copied.TryGetValue(type, out FieldInfo[] fields))
				return fields;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(InstanceFields))
				{
					if (t.Assembly == s_EngineAssembly)
					{
						if (!f.IsStatic && !f.IsLiteral && !IsNonSerialized(f) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
							list.Add(f);
					}
					else if (IsSerialized(f))
					{
						list.Add(f);
					}
				}
			}
			fields = list.ToArray();
			s_Copied[type] = fields;
			return fields;
		}

		internal static Type Concrete(Type t)
		{
			if (Substitutes.TryGetValue(t, out Type sub))
				t = sub;
			if (t.IsAbstract || t.IsInterface || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Object))
				return null;
			return t;
		}

		// ---- defaults ----

		/// <summary>Gives every serialized field of target its Unity default (see the file header); object references
		/// get placeholders: children named after the field, placeholder prefabs for *prefab* fields, blank assets.</summary>
		public static void FillDefaults(Object target)
		{
			Fill(target, 0);
		}

		/// <summary>Most placeholder objects one top-level fill may create (a guard against huge reference webs);
		/// past it, reference fields stay null and a warning is logged once.</summary>
		public static int MaxPlaceholdersPerFill = 20000;

		private static int s_FillNesting;
		private static int s_Created;
		private static bool s_BudgetWarned;

		internal static void Fill(Object target, int depth)
		{
			GameObject owner = target is Component c ? c.gameObject : null;
			if (s_FillNesting++ == 0)
			{
				s_Created = 0;
				s_BudgetWarned = false;
			}
			try
			{
				FillObject(target, owner, depth, true);
			}
			finally
			{
				s_FillNesting--;
			}
		}

		private static bool Budget()
		{
			if (s_Created++ < MaxPlaceholdersPerFill)
				return true;
			if (!s_BudgetWarned)
			{
				s_BudgetWarned = true;
				Debug.LogWarning("SerializedFields: more than " + MaxPlaceholdersPerFill + " placeholders for one object; further references stay null.");
			}
			return false;
		}

		/// <summary>Strings "", arrays/lists empty, [Serializable] classes new; no object references (ScriptableObject.CreateInstance).</summary>
		internal static void FillPlain(object target)
		{
			FillObject(target, null, 0, false);
		}

		private static void FillObject(object obj, GameObject owner, int depth, bool references)
		{
			foreach (FieldInfo f in SerializedFieldsOf(obj.GetType()))
			{
				object v = f.GetValue(obj);
				object nv;
				try
				{
					nv = DefaultFor(f.FieldType, v, f.Name, owner, depth, references);
				}
				catch (Exception e)
				{
					EngineLoop.ReportException(new InvalidOperationException("default for " + obj.GetType().Name + "." + f.Name + " failed", e));
					continue;
				}
				if (!ReferenceEquals(nv, v) || (f.FieldType.IsValueType && nv != null))
					f.SetValue(obj, nv);
			}
		}

		private static object DefaultFor(Type t, object current, string name, GameObject owner, int depth, bool references)
		{
			if (t == typeof(string))
				return current ?? "";
			if (t.IsPrimitive || t.IsEnum)
				return current;
			if (typeof(Object).IsAssignableFrom(t))
			{
				if (current != null || !references || depth >= MaxDepth || !Budget())
					return current;
				return ReferencePlaceholder(t, name, owner, depth);
			}
			if (t.IsArray)
			{
				Type e = t.GetElementType();
				Array a = current as Array ?? Array.CreateInstance(e, 0);
				for (int i = 0; i < a.Length; i++)
				{
					if (!typeof(Object).IsAssignableFrom(e))
						a.SetValue(DefaultFor(e, a.GetValue(i), name, owner, depth + 1, references), i);
				}
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = current as IList ?? (IList)Activator.CreateInstance(t);
				Type e = t.GetGenericArguments()[0];
				if (!typeof(Object).IsAssignableFrom(e))
				{
					for (int i = 0; i < list.Count; i++)
						list[i] = DefaultFor(e, list[i], name, owner, depth + 1, references);
				}
				return list;
			}
			if (t.IsValueType)
			{
				if (t.Assembly == s_EngineAssembly || current == null)
					return current;
				FillObject(current, owner, depth + 1, references);
				return current;
			}
			if (!IsSerializableType(t))
				return current;
			if (current == null)
			{
				if (depth >= MaxDepth)
					return null;
				Type ct = Substitutes.TryGetValue(t, out Type sub) ? sub : t;
				if (ct.IsAbstract)
					return null;
				current = New(ct);
			}
			FillObject(current, owner, depth + 1, references);
			return current;
		}

		internal static object New(Type t)
		{
			try
			{
				return Activator.CreateInstance(t, true);
			}
			catch (MissingMethodException)
			{
				object o = RuntimeHelpers.GetUninitializedObject(t);
				(o as Object)?.AssignInstanceID();
				return o;
			}
		}

		/// <summary>A field meant to hold a prefab: its name ends with "prefab"/"prefabs" (digits aside), e.g. cardPrefab,
		/// ItemPrefabs, prefab2; "heroPrefabHolder" or "moduleImagePrefabRoot" are scene containers, not prefabs.</summary>
		public static bool IsPrefabName(string name)
		{
			if (name == null)
				return false;
			string n = name.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '_').ToLowerInvariant();
			return n.EndsWith("prefab", StringComparison.Ordinal) || n.EndsWith("prefabs", StringComparison.Ordinal);
		}

		private static Object ReferencePlaceholder(Type t, string name, GameObject owner, int depth)
		{
			if (t == typeof(GameObject))
			{
				if (owner == null || IsPrefabName(name))
					return new GameObject(name, null, true) { m_Placeholder = true };
				// Inside a placeholder prefab (unknown content) a child is of unknown content too.
				return new GameObject(name, owner.m_Transform, false) { m_Placeholder = owner.m_Placeholder };
			}
			if (typeof(Component).IsAssignableFrom(t))
			{
				Type ct = Concrete(t);
				if (ct == null)
					return null;
				if (typeof(Transform).IsAssignableFrom(ct))
				{
					GameObject go = owner == null || IsPrefabName(name) ? new GameObject(name, null, true) : new GameObject(name, owner.m_Transform, false);
					return go.m_Transform;
				}
				if (owner == null || IsPrefabName(name))
					return PrefabFor(ct, ct.Name, depth);
				// Recursion guard: a script type already on this object or an ancestor is referenced, not created again.
				// Engine widgets (Button, Image, Text...) fill no fields, so they cannot recurse: always a child.
				for (Transform p = ct.Assembly == s_EngineAssembly ? null : owner.m_Transform; p != null; p = p.m_Parent)
				{
					Component found = p.m_GameObject.FindComponent(t);
					if (found != null)
						return found;
				}
				GameObject child = new GameObject(name, owner.m_Transform, false) { m_UnknownChildren = true };
				return EngineLoop.AddComponent(child, ct, depth + 1, null);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(t))
			{
				if (t.IsAbstract)
					return null;
				ScriptableObject so = (ScriptableObject)New(t);
				so.name = name;
				FillObject(so, null, depth + 1, true);
				return so;
			}
			return Placeholder(t, name);
		}

		/// <summary>A placeholder prefab (an asset GameObject outside the scene) holding the component; one per type and name
		/// (fields use the type's name, so every field of one type shares one prefab, as a real prefab is shared).</summary>
		private static Component PrefabFor(Type t, string name, int depth)
		{
			var key = (t, name);
			if (s_Prefabs.TryGetValue(key, out Component cached) && cached != null)
				return cached;
			GameObject go = new GameObject(name, null, true);
			return EngineLoop.AddComponent(go, t, depth + 1, c => s_Prefabs[key] = c);
		}

		/// <summary>A blank asset of the type (missing art): Sprite, Texture2D, Material, TextAsset, Font, AudioClip,
		/// Shader, AnimationClip, Mesh... or a placeholder prefab for GameObject/component types. A placeholder prefab
		/// GameObject (and its clones) stands for a prefab whose content is unknown: a component asked of it with
		/// GetComponent is added blank on demand, as the real prefab would have had it.</summary>
		public static Object Placeholder(Type t, string name)
		{
			if (t == typeof(GameObject))
				return new GameObject(name, null, true) { m_Placeholder = true };
			if (typeof(Component).IsAssignableFrom(t))
			{
				Type ct = Concrete(t);
				return ct == null ? null : PrefabFor(ct, name ?? ct.Name, 0);
			}
			if (Substitutes.TryGetValue(t, out Type sub))
				t = sub;
			if (t.IsAbstract)
				return null;
			Object o;
			if (t == typeof(Sprite))
				o = Sprite.Create(new Texture2D(2, 2) { name = name }, new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f));
			else if (t == typeof(Texture2D))
				o = new Texture2D(2, 2);
			else if (t == typeof(Material))
				o = new Material(Shader.Find("Sprites/Default"));
			else if (typeof(ScriptableObject).IsAssignableFrom(t))
			{
				ScriptableObject so = (ScriptableObject)New(t);
				FillObject(so, null, 1, true);
				o = so;
			}
			else
				o = (Object)New(t);
			o.name = name;
			return o;
		}

		// ---- copy (Instantiate) ----

		/// <summary>Copies the fields Instantiate copies from src to dst; references found in map are replaced by their clones.</summary>
		internal static void Copy(object src, object dst, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in CopiedFieldsOf(src.GetType()))
				f.SetValue(dst, CloneValue(f.GetValue(src), map, depth));
		}

		internal static object CloneValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null)
				return null;
			Type t = v.GetType();
			if (v is Object o)
				return map != null && map.TryGetValue(o, out object r) ? r : v;
			if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate)
				return v is Delegate ? null : v;
			if (depth > 20)
				return null;
			if (v is Array a)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
					copy.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)v;
				IList copy = (IList)Activator.CreateInstance(t);
				bool delegates = typeof(Delegate).IsAssignableFrom(t.GetGenericArguments()[0]);
				if (!delegates)
				{
					foreach (object item in src)
						copy.Add(CloneValue(item, map, depth + 1));
				}
				return copy;
			}
			if (t.IsValueType)
			{
				if (t.Assembly == s_EngineAssembly && !t.IsGenericType)
					return v;
				object boxed = RuntimeHelpers.GetUninitializedObject(t);
				Copy(v, boxed, map, depth + 1);
				return boxed;
			}
			if (t.Assembly == s_EngineAssembly ? HasSerializable(t) : IsSerializableType(t))
			{
				object copy = New(t);
				Copy(v, copy, map, depth + 1);
				return copy;
			}
			return v;
		}
	}
}
