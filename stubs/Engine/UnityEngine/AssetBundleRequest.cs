// Stand-in for UnityEngine.AssetBundleRequest and AssetBundle (Unity engine asset bundles). No bundle files exist here:
// a request is made done with the asset it was given (the game's own loading code builds it).
using System;

namespace UnityEngine
{
	public class AssetBundleRequest : AsyncOperation
	{
		private Object m_Asset;

		public AssetBundleRequest()
		{
		}

		/// <summary>A finished request for the asset (null: a failed load).</summary>
		public AssetBundleRequest(Object asset)
		{
			m_Asset = asset;
		}

		public Object asset { get { return m_Asset; } }
		public Object[] allAssets { get { return m_Asset != null ? new[] { m_Asset } : new Object[0]; } }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	/// <summary>A bundle read from a file: it holds no assets here; loading an asset gives a placeholder of the type.</summary>
	public class AssetBundle : Object
	{
		public static AssetBundle LoadFromFile(string path)
		{
			if (!System.IO.File.Exists(path))
				return null;
			return new AssetBundle { name = System.IO.Path.GetFileName(path) };
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
		}

		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			return binary == null ? null : new AssetBundle();
		}

		public Object LoadAsset(string name, Type type)
		{
			return Resources.Load(this.name + "/" + name, type);
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return (T)LoadAsset(name, typeof(T));
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			return new AssetBundleRequest(LoadAsset(name, type));
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
		{
			return new AssetBundleRequest(LoadAsset(name, typeof(T)));
		}

		public bool Contains(string name)
		{
			return false;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			m_Destroyed = true;
		}
	}
}
