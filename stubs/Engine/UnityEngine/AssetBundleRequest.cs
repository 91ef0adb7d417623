// Stand-in for UnityEngine.AssetBundleRequest (Unity engine asset bundle loading). No bundle files exist here:
// a request carries no asset.
using System;

namespace UnityEngine
{
	public class AssetBundleRequest : AsyncOperation
	{
		private Object m_Asset;

		public AssetBundleRequest()
		{
		}

		public Object asset { get { return m_Asset; } }
	}
}
