/*
 * Records which loading handles have been seen for sprites from static bundles, using the
 * dictionary as a set keyed by handle. Any other bundle type or asset type is neither stored nor
 * reported as seen, and ClearReferences forgets every handle.
 */
namespace Bellanor
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public static class LoadedHandleReferences
	{
		static Dictionary<LoadingHandle, int> _seenStaticSprites = new Dictionary<LoadingHandle, int>();


		public static void ClearReferences()
		{
			_seenStaticSprites.Clear();
		}

		public static void AddReference(LoadingHandle handle, LoadingBundle bundle, Type type)
		{
			if (bundle.type == LoadingBundle.BundleType.Static && type == typeof(Sprite))
			{
				// The stored value is only a marker, and assigning through the indexer makes
				// repeated adds of the same handle harmless.
				_seenStaticSprites[handle] = 1;
			}
		}

		public static bool SeenReference(LoadingHandle handle, LoadingBundle bundle, Type type)
		{
			if (bundle.type == LoadingBundle.BundleType.Static && type == typeof(Sprite))
			{
				return _seenStaticSprites.ContainsKey(handle);
			}
			return false;
		}
	}
}
