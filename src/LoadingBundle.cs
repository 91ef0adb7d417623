using System.Collections.Generic;

namespace Bellanor
{
	/// <summary>
	/// A bundle of the file table: the assets it holds and the load level that needs it. Static
	/// bundles stay loaded; dynamic ones may be released.
	/// </summary>
	public class LoadingBundle
	{
		public enum BundleType
		{
			Static,
			Dynamic
		}

		public string name;
		public BundleType type;
		public int loadLevel;
		public HashSet<string> assets = new HashSet<string>();
		public bool isLoaded;

		public LoadingBundle(string name, BundleType type, int loadLevel)
		{
			this.name = name;
			this.type = type;
			this.loadLevel = loadLevel;
		}

		public bool Contains(string asset)
		{
			return assets.Contains(asset);
		}
	}
}
