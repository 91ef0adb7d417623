// Stand-in for the Unity engine's serialization rules: which fields are serialized, the defaults a loaded
// scene/prefab gives them (never null; blank placeholder assets for missing art), the content its view gives (Views),
// and the copy Instantiate makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;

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
		private static readonly Dictionary<JsonObject, Component> s_SpecPrefabs = new Dictionary<JsonObject, Component>(ReferenceEqualityComparer.Instance);

		internal static void ResetCaches()
		{
			s_Prefabs.Clear();
			s_SpecPrefabs.Clear();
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

		/// <summary>Most placeholder objects one top-level fill may create (a guard against huge reference webs);
		/// past it, reference fields stay null and a warning is logged once.</summary>
		public static int MaxPlaceholdersPerFill = 20000;

		private static int s_FillNesting;
		// The objects whose view is adding its components now (those components' fills apply only its field values).
		private static readonly List<(GameObject, JsonObject)> s_Applying = new List<(GameObject, JsonObject)>();
		private static int s_Created;
		private static bool s_BudgetWarned;

		/// <summary>Defaults, then the content of the object's view: spec (the owner's view of the object) first, then
		/// the view of the target's type.</summary>
		internal static void Fill(Object target, int depth, JsonObject spec)
		{
			Component component = target as Component;
			GameObject owner = component != null ? component.gameObject : null;
			if (s_FillNesting++ == 0)
			{
				s_Created = 0;
				s_BudgetWarned = false;
			}
			JsonObject view = component != null ? Views.For(target.GetType()) : null;
			List<JsonObject> specs = new List<JsonObject>();
			if (spec != null)
				specs.Add(spec);
			if (view != null)
				specs.Add(view);
			// An asset's own view (a file of its own, not a part of the owner's) resolves from the asset too.
			JsonObject assetView = spec != null && spec.Parent == null ? spec : null;
			object previous = view != null ? Views.Begin(view, component) : null;
			object previousAsset = assetView != null ? Views.Begin(assetView, component) : null;
			try
			{
				FillObject(target, owner, depth, true, specs);
				if (owner != null)
					specs.RemoveAll(x => s_Applying.Contains((owner, x)));
				if (owner != null && specs.Count > 0)
					ApplyObject(owner, component, specs, depth);
				if (assetView != null)
					Views.End(assetView, previousAsset);
				if (view != null)
					Views.End(view, previous);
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
			FillObject(target, null, 0, false, null);
		}

		private static bool TryGet(List<JsonObject> specs, string key, out JsonNode node)
		{
			if (specs != null)
			{
				foreach (JsonObject spec in specs)
				{
					if (spec.TryGetPropertyValue(key, out node))
						return true;
				}
			}
			node = null;
			return false;
		}

		private static void FillObject(object obj, GameObject owner, int depth, bool references, List<JsonObject> specs)
		{
			foreach (FieldInfo f in SerializedFieldsOf(obj.GetType()))
			{
				object v = f.GetValue(obj);
				object nv;
				bool viewed = TryGet(specs, f.Name, out JsonNode node);
				try
				{
					if (viewed && Views.IsRef(node))
					{
						Views.Defer(node, f.FieldType, o => f.SetValue(obj, o));
						continue;
					}
					nv = viewed ? ViewValue(f.FieldType, v, f.Name, owner, depth, node) : DefaultFor(f.FieldType, v, f.Name, owner, depth, references);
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
				return ReferencePlaceholder(t, name, owner, depth, null);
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
				FillObject(current, owner, depth + 1, references, null);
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
			FillObject(current, owner, depth + 1, references, null);
			return current;
		}

		/// <summary>The value a view gives a member (Views lists the forms).</summary>
		private static object ViewValue(Type t, object current, string name, GameObject owner, int depth, JsonNode node)
		{
			if (node == null)
				return t.IsValueType ? current : null;
			if (typeof(Events.UnityEventBase).IsAssignableFrom(t))
			{
				Events.UnityEventBase e = (Events.UnityEventBase)(current ?? New(t));
				Views.AddCalls(e, node);
				return e;
			}
			if (node is JsonValue value)
				return Literal(t, value);
			if (typeof(Object).IsAssignableFrom(t))
				return ReferencePlaceholder(t, name, owner, depth, node.AsObject());
			if (node is JsonArray items)
			{
				Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				IList list = t.IsArray ? Array.CreateInstance(e, items.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < items.Count; i++)
				{
					int index = i;
					string element = items[i] is JsonObject o && o["name"] != null ? (string)o["name"] : name + i;
					object v = null;
					if (Views.IsRef(items[i]))
						Views.Defer(items[i], e, r => list[index] = r);
					else
						v = ViewValue(e, null, element, owner, depth + 1, items[i]);
					if (t.IsArray)
						list[i] = v;
					else
						list.Add(v);
				}
				return list;
			}
			if (current == null)
				current = New(Substitutes.TryGetValue(t, out Type sub) ? sub : t);
			FillObject(current, owner, depth + 1, true, new List<JsonObject> { node.AsObject() });
			if (t.Assembly == s_EngineAssembly)
				SetMembers(current, node.AsObject(), owner, depth);
			return current;
		}

		private static object Literal(Type t, JsonValue value)
		{
			System.Text.Json.JsonElement el = value.GetValue<System.Text.Json.JsonElement>();
			if (t == typeof(string))
				return el.GetString();
			if (t.IsEnum)
				return el.ValueKind == System.Text.Json.JsonValueKind.String ? Enum.Parse(t, el.GetString()) : Enum.ToObject(t, el.GetInt64());
			if (t == typeof(bool))
				return el.GetBoolean();
			return Convert.ChangeType(el.GetDouble(), t, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>The view's members that are not serialized fields of the object (an engine component's properties,
		/// another component's fields): set on the first object that has a public member of that name.</summary>
		private static void SetMembers(object target, JsonObject spec, GameObject owner, int depth)
		{
			// Serialized fields took their view values when their component was filled.
			HashSet<string> serialized = new HashSet<string>();
			foreach (object filled in owner != null && target is Object ? (IEnumerable)owner.m_Components : new[] { target })
			{
				foreach (FieldInfo f in SerializedFieldsOf(filled.GetType()))
					serialized.Add(f.Name);
			}
			foreach (KeyValuePair<string, JsonNode> member in spec)
			{
				// The view's own keys ("name", "type"...) are members only of a plain object that has them (an animator state).
				if ((Views.IsReserved(member.Key) && (target is Object || PublicMember(target.GetType(), member.Key) == null)) || serialized.Contains(member.Key))
					continue;
				object holder = target;
				MemberInfo m = PublicMember(target.GetType(), member.Key);
				if (m == null && owner != null)
				{
					foreach (Component c in owner.m_Components)
					{
						holder = c;
						m = PublicMember(c.GetType(), member.Key);
						if (m != null)
							break;
					}
				}
				if (m == null)
					throw new ArgumentException("view: no member " + member.Key + " on " + (owner != null ? owner.name : target.GetType().Name));
				SetMember(holder, m, member.Value, owner, depth);
			}
		}

		private static MemberInfo PublicMember(Type t, string name)
		{
			FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public);
			if (f != null)
				return f;
			PropertyInfo p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
			return p != null && p.GetIndexParameters().Length == 0 ? p : null;
		}

		private static void SetMember(object holder, MemberInfo m, JsonNode node, GameObject owner, int depth)
		{
			FieldInfo f = m as FieldInfo;
			PropertyInfo p = m as PropertyInfo;
			Type t = f != null ? f.FieldType : p.PropertyType;
			Action<object> set = v => { if (f != null) f.SetValue(holder, v); else p.SetValue(holder, v); };
			if (Views.IsRef(node))
			{
				Views.Defer(node, t, set);
				return;
			}
			object current = f != null ? f.GetValue(holder) : p.GetValue(holder);
			object v = ViewValue(t, current, m.Name, owner, depth, node);
			if (!(typeof(Events.UnityEventBase).IsAssignableFrom(t) && ReferenceEquals(v, current)))
				set(v);
		}

		/// <summary>The rest of an object's view: its other components, its children, its state and the members that
		/// are not the primary component's serialized fields.</summary>
		private static void ApplyObject(GameObject go, Component primary, List<JsonObject> specs, int depth)
		{
			foreach (JsonObject spec in specs)
			{
				if (spec["components"] is JsonArray components)
				{
					// A component the view adds takes the view's values for its own fields.
					s_Applying.Add((go, spec));
					foreach (JsonNode name in components)
					{
						Type type = Views.TypeNamed((string)name);
						if (go.FindComponent(type) == null)
							EngineLoop.AddComponent(go, type, depth, null, spec);
					}
					s_Applying.Remove((go, spec));
				}
			}
			foreach (JsonObject spec in specs)
			{
				if (spec["children"] is JsonObject children)
				{
					foreach (KeyValuePair<string, JsonNode> child in children)
					{
						Transform t = Child(go.m_Transform, child.Key);
						ApplyObject(t.m_GameObject, null, new List<JsonObject> { child.Value.AsObject() }, depth + 1);
					}
				}
				if (spec["active"] is JsonNode active)
					go.m_ActiveSelf = (bool)active;
				if (spec["name"] is JsonNode name)
					go.name = (string)name;
				SetMembers((object)primary ?? go, spec, go, depth);
			}
		}

		/// <summary>The child of that name (made if missing: the view says it is there).</summary>
		private static Transform Child(Transform parent, string path)
		{
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in parent.m_Children)
				{
					if (c.name == part)
					{
						next = c;
						break;
					}
				}
				parent = next ?? new GameObject(part, parent, false).m_Transform;
			}
			return parent;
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

		/// <summary>A component grows on demand on an object of unknown content (missing art) only if it is art: an engine
		/// or plug-in component. The game's own scripts on a prefab are its content, which its view gives.</summary>
		internal static bool GrowsOnDemand(Type t)
		{
			return t.Assembly == s_EngineAssembly || t.Assembly.GetName().Name == "Plugins";
		}

		private static Object ReferencePlaceholder(Type t, string name, GameObject owner, int depth, JsonObject spec)
		{
			bool asset = owner == null || (spec != null && spec["inPlace"] is JsonNode inPlace ? !(bool)inPlace : IsPrefabName(name));
			Transform parent = owner == null ? null : spec != null && spec["under"] != null ? Child(owner.m_Transform, (string)spec["under"]) : owner.m_Transform;
			if (spec != null && spec["name"] != null)
				name = (string)spec["name"];
			if (t == typeof(GameObject))
			{
				GameObject go = asset ? new GameObject(name, null, true) { m_Placeholder = true } : new GameObject(name, parent, false) { m_Placeholder = owner.m_Placeholder };
				if (spec != null)
					ApplyObject(go, null, new List<JsonObject> { spec }, depth);
				return go;
			}
			if (typeof(Component).IsAssignableFrom(t))
			{
				Type ct = spec != null && spec["type"] != null ? Views.TypeNamed((string)spec["type"]) : Concrete(t);
				if (ct == null)
					return null;
				if (typeof(Transform).IsAssignableFrom(ct))
				{
					GameObject go = asset ? new GameObject(name, null, true) : new GameObject(name, parent, false);
					if (spec != null)
						ApplyObject(go, null, new List<JsonObject> { spec }, depth);
					return go.m_Transform;
				}
				if (asset)
				{
					Component prefab = PrefabFor(ct, ct.Name, spec);
					// A prefab does not hold itself: a field of its own prefab's type is unset, as in Unity.
					if (owner != null && prefab != null && Root(prefab.m_GameObject) == Root(owner))
						return null;
					return prefab;
				}
				// Recursion guard: a script type already on this object or an ancestor is referenced, not created again.
				// Engine widgets (Button, Image, Text...) fill no fields, so they cannot recurse: always a child.
				for (Transform p = ct.Assembly == s_EngineAssembly || spec != null ? null : owner.m_Transform; p != null; p = p.m_Parent)
				{
					Component found = p.m_GameObject.FindComponent(t);
					if (found != null)
						return found;
				}
				GameObject child = new GameObject(name, parent, false) { m_UnknownChildren = true };
				return EngineLoop.AddComponent(child, ct, depth + 1, null, spec);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(t))
			{
				if (t.IsAbstract)
					return null;
				ScriptableObject so = (ScriptableObject)New(t);
				so.name = name;
				FillObject(so, null, depth + 1, true, spec != null ? new List<JsonObject> { spec } : null);
				return so;
			}
			Object blank = Placeholder(t, name);
			if (spec != null)
				SetMembers(blank, spec, null, depth);
			return blank;
		}

		private static GameObject Root(GameObject go)
		{
			Transform t = go.m_Transform;
			while (t.m_Parent != null)
				t = t.m_Parent;
			return t.m_GameObject;
		}

		/// <summary>A placeholder prefab (an asset GameObject outside the scene) holding the component, made from its own
		/// root; one per type and name (fields use the type's name, so every field of one type shares one prefab, as a
		/// real prefab is shared), or one per view spec when the owner's view describes it.</summary>
		private static Component PrefabFor(Type t, string name, JsonObject spec)
		{
			if (spec != null)
			{
				if (s_SpecPrefabs.TryGetValue(spec, out Component made) && made != null)
					return made;
				return EngineLoop.AddComponent(new GameObject(name, null, true), t, 0, c => s_SpecPrefabs[spec] = c, spec);
			}
			var key = (t, name);
			if (s_Prefabs.TryGetValue(key, out Component cached) && cached != null)
				return cached;
			GameObject go = new GameObject(name, null, true);
			return EngineLoop.AddComponent(go, t, 0, c => s_Prefabs[key] = c);
		}

		/// <summary>A blank asset of the type (missing art): Sprite, Texture2D, Material, TextAsset, Font, AudioClip,
		/// Shader, AnimationClip, Mesh... or a placeholder prefab for GameObject/component types. A placeholder prefab
		/// GameObject (and its clones) stands for a prefab whose content is unknown: an engine or plug-in component asked
		/// of it with GetComponent is added blank on demand, as the real prefab would have had it (its art); a view
		/// naming the asset gives its root script.</summary>
		public static Object Placeholder(Type t, string name)
		{
			if (t == typeof(GameObject))
			{
				GameObject go = new GameObject(name, null, true) { m_Placeholder = true };
				JsonObject view = null;
				Type root = name != null ? Views.ForAsset(name, out view) : null;
				// An asset whose root carries only a Transform (a table of children) takes its own view's children.
				if (root == typeof(Transform) && view != null)
					ApplyObject(go, null, new List<JsonObject> { view }, 0);
				else if (root != null)
					EngineLoop.AddComponent(go, root, 0, null, view);
				return go;
			}
			if (typeof(Component).IsAssignableFrom(t))
			{
				Type ct = Concrete(t);
				return ct == null ? null : PrefabFor(ct, name ?? ct.Name, null);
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
				FillObject(so, null, 1, true, null);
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
