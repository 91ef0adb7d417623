using System;
using System.Collections.Generic;

namespace Bellanor
{
	/// <summary>
	/// A bundle a data package is split into (editor side): its file name, the lowest load level of
	/// its assets and the package's bundle type.
	/// </summary>
	[Serializable]
	public class DataBundle
	{
		public DataPackage package;
		public string filename;
		public int loadLevel;
		public List<DataAsset> dataAssets = new List<DataAsset>();

		public LoadingBundle.BundleType bundleType
		{
			get { return package != null ? package.bundleType : LoadingBundle.BundleType.Dynamic; }
		}

		public DataBundle(DataPackage package, string filename)
		{
			this.package = package;
			this.filename = filename;
		}
	}
}
