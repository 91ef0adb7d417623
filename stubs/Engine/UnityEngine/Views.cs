// Stand-in for the content of the game's prefabs and scene objects, which Unity loads from files that are not here
// (no Unity counterpart as an API). A view, data/views/TYPE.json, is the content of the prefab or scene object whose
// root component is TYPE, as far as the code reads it (DESIGN.md, "Views"); data/views/TYPE.NAME.json is the content
// of the asset NAME (one of several prefabs of one type, loaded by name), applied over TYPE.json. An asset whose root
// carries only a Transform (a table of named children) has its view in data/views/Transform.NAME.json. SerializedFields
// applies them when it makes an object of that type or loads that asset. A view is an object spec:
//   FIELD: VALUE      a member of the object's components (serialized field, or a public field/property of an
//                     engine component): a literal (number, string, bool, enum name); for an object reference an
//                     object spec (the object made for it) or "@a.b.0" (the object at that path of members and
//                     indexes from the view's root component), null to leave it unset; for an array or list a JSON
//                     array (one element each); for a UnityEvent a persistent call {"call": METHOD, "arg": ARG} (or a
//                     list of them) on the view's root component, or on "target": "@path".
//   "components"      the other components the object carries, by type name
//   "children"        {NAME: spec}: child objects the code finds by name or climbs through
//   "type"            the concrete component type made for a field of a base type (a list's item prefab)
//   "under"           for a field: the container child (path) the object stands under
//   "inPlace": true   for a *Prefab field: the object is a child of the owner, used in place, not an asset;
//                     false: an asset (a prefab the code clones) for a field or element of any name
//   "active"          the object's own active state
//   "name"            the object's name
//   "assets"          (a view's root only) names of loaded assets whose root carries this type ('*' matches any text, '?' a character)
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public static class Views
	{
		private static readonly string[] s_Reserved = { "components", "children", "type", "under", "inPlace", "active", "name", "assets" };
		private static string s_Folder;
		private static Dictionary<string, JsonObject> s_Views;
		private static List<KeyValuePair<Regex, string>> s_Assets;
		private static Dictionary<string, KeyValuePair<string, JsonObject>> s_AssetViews;
		private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		// The component a view file is being applied to, by the file's root node (refs and calls resolve from it).
		private static readonly Dictionary<JsonNode, Component> s_Roots = new Dictionary<JsonNode, Component>();
		private static readonly Dictionary<JsonNode, List<Action>> s_Deferred = new Dictionary<JsonNode, List<Action>>();

		/// <summary>The folder of the view files (data/views); the host and the tests set it before the scene is built.</summary>
		public static string Folder
		{
			get { return s_Folder; }
			set
			{
				s_Folder = value;
				s_Views = null;
			}
		}

		private static void Load()
		{
			if (s_Views != null)
				return;
			s_Views = new Dictionary<string, JsonObject>();
			s_Assets = new List<KeyValuePair<Regex, string>>();
			s_AssetViews = new Dictionary<string, KeyValuePair<string, JsonObject>>();
			if (s_Folder == null || !Directory.Exists(s_Folder))
				return;
			foreach (string file in Directory.GetFiles(s_Folder, "*.json"))
			{
				string type = Path.GetFileNameWithoutExtension(file);
				JsonObject view = JsonNode.Parse(File.ReadAllText(file)).AsObject();
				int dot = type.IndexOf('.');
				if (dot > 0)
				{
					s_AssetViews[type.Substring(dot + 1)] = new KeyValuePair<string, JsonObject>(type.Substring(0, dot), view);
					continue;
				}
				s_Views[type] = view;
				if (view["assets"] is JsonArray assets)
				{
					foreach (JsonNode a in assets)
						s_Assets.Add(new KeyValuePair<Regex, string>(new Regex("^" + Regex.Escape((string)a).Replace("\\*", ".*").Replace("\\?", ".") + "$"), type));
				}
			}
		}

		/// <summary>The view of a type (its file), or null.</summary>
		internal static JsonObject For(Type type)
		{
			Load();
			return s_Views.TryGetValue(type.Name, out JsonObject view) ? view : null;
		}

		/// <summary>The root component type of a loaded asset of that name, when a view names it, and the asset's own
		/// view (TYPE.NAME.json) if it has one.</summary>
		internal static Type ForAsset(string name, out JsonObject view)
		{
			Load();
			view = null;
			if (s_AssetViews.TryGetValue(name, out KeyValuePair<string, JsonObject> own))
			{
				view = own.Value;
				return TypeNamed(own.Key);
			}
			foreach (KeyValuePair<Regex, string> a in s_Assets)
			{
				if (a.Key.IsMatch(name))
					return TypeNamed(a.Value);
			}
			return null;
		}

		internal static bool IsReserved(string key)
		{
			return Array.IndexOf(s_Reserved, key) >= 0;
		}

		/// <summary>A component type by its name (the game's, the engine's or a plug-in's).</summary>
		internal static Type TypeNamed(string name)
		{
			if (s_Types.TryGetValue(name, out Type found))
				return found;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (Type t in a.GetTypes())
				{
					if ((t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t))
					{
						found = t;
						break;
					}
				}
				if (found != null)
					break;
			}
			if (found == null)
				throw new ArgumentException("view: no component type " + name);
			s_Types[name] = found;
			return found;
		}

		// ---- applying ----

		/// <summary>Starts applying the view file of a component: refs and calls in it resolve from the component. Returns
		/// what an enclosing application of the same file had, for End.</summary>
		internal static object Begin(JsonObject view, Component root)
		{
			s_Roots.TryGetValue(view, out Component previousRoot);
			s_Deferred.TryGetValue(view, out List<Action> previousDeferred);
			s_Roots[view] = root;
			s_Deferred[view] = new List<Action>();
			return new KeyValuePair<Component, List<Action>>(previousRoot, previousDeferred);
		}

		/// <summary>Ends applying a view file: its refs are set, now that the whole object is made.</summary>
		internal static void End(JsonObject view, object previous)
		{
			List<Action> deferred = s_Deferred[view];
			foreach (Action a in deferred)
				a();
			KeyValuePair<Component, List<Action>> p = (KeyValuePair<Component, List<Action>>)previous;
			if (p.Key != null)
			{
				s_Roots[view] = p.Key;
				s_Deferred[view] = p.Value;
			}
			else
			{
				s_Roots.Remove(view);
				s_Deferred.Remove(view);
			}
		}

		internal static bool IsRef(JsonNode node)
		{
			return node is JsonValue v && v.TryGetValue(out string s) && s.StartsWith("@", StringComparison.Ordinal);
		}

		/// <summary>Sets a reference once the view's object is made.</summary>
		internal static void Defer(JsonNode refNode, Type type, Action<object> set)
		{
			string path = ((string)refNode).Substring(1);
			JsonNode root = refNode.Root;
			Action a = () => set(Resolve(s_Roots[root], path, type));
			if (s_Deferred.TryGetValue(root, out List<Action> list))
				list.Add(a);
			else
				a();
		}

		private static object Resolve(Component root, string path, Type type)
		{
			object cur = root;
			foreach (string part in path.Split('.'))
			{
				if (cur is IList list && int.TryParse(part, out int i))
					cur = list[i];
				else
					cur = GetMember(cur, part);
				if (cur == null)
					throw new ArgumentException("view: @" + path + " is null at " + part);
			}
			if (!type.IsInstanceOfType(cur))
			{
				GameObject go = cur as GameObject ?? (cur as Component)?.gameObject;
				cur = type == typeof(GameObject) ? go : go?.FindComponent(type);
			}
			return cur;
		}

		private static object GetMember(object obj, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (Type t = obj.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, flags | BindingFlags.DeclaredOnly);
				if (f != null)
					return f.GetValue(obj);
				PropertyInfo p = t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
				if (p != null && p.GetIndexParameters().Length == 0)
					return p.GetValue(obj);
			}
			return null;
		}

		/// <summary>A persistent call of a UnityEvent: the method of the view's root component (or of "target").</summary>
		internal static void AddCalls(Events.UnityEventBase e, JsonNode node)
		{
			if (node is JsonArray calls)
			{
				foreach (JsonNode c in calls)
					AddCalls(e, c);
				return;
			}
			JsonObject call = node.AsObject();
			string method = (string)call["call"];
			object arg = call["arg"] is JsonValue v ? v.GetValue<object>() : null;
			if (arg is System.Text.Json.JsonElement el)
				arg = el.ValueKind == System.Text.Json.JsonValueKind.String ? (object)el.GetString() : el.ValueKind == System.Text.Json.JsonValueKind.Number ? (object)el.GetDouble() : el.ValueKind == System.Text.Json.JsonValueKind.True;
			if (call["target"] is JsonNode target)
				Defer(target, typeof(Object), o => e.AddPersistentCall((Object)o, method, arg));
			else
				e.AddPersistentCall(s_Roots[node.Root], method, arg);
		}
	}
}
