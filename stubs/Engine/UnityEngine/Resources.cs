// Stand-in for UnityEngine.Resources (Unity engine built-in asset folder). The art is not here: Load gives a blank
// placeholder asset of the asked type (one per path and type, as Unity returns the same asset each time).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();

		internal static void ResetCache()
		{
			s_Cache.Clear();
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null)
				return null;
			Type t = systemTypeInstance == typeof(Object) ? typeof(GameObject) : systemTypeInstance;
			if (s_Cache.TryGetValue((path, t), out Object cached) && cached != null)
				return cached;
			string name = path;
			int slash = name.LastIndexOf('/');
			if (slash >= 0)
				name = name.Substring(slash + 1);
			Object asset = SerializedFields.Placeholder(t, name);
			if (asset is Component c)
				asset = t == typeof(GameObject) ? (Object)c.gameObject : c;
			if (asset != null)
			{
				asset.name = name;
				s_Cache[(path, t)] = asset;
			}
			return asset;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			return new T[0];
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			return new ResourceRequest(Load(path, type));
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return new ResourceRequest(Load(path, typeof(T)));
		}

		/// <summary>Nothing to free here; a finished operation.</summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			GC.Collect();
			return new AsyncOperation();
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		private readonly Object m_Asset;

		internal ResourceRequest(Object asset)
		{
			m_Asset = asset;
		}

		public Object asset { get { return m_Asset; } }
	}
}
