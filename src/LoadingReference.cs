using System;
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// A handle on one asset loaded through the LoadingManager. LoadAsync answers on a later frame
	/// through OnAsyncResult; LoadImmediate answers at once. A new load replaces (and cancels) the
	/// previous one of the same reference.
	/// </summary>
	public class LoadingReference : IDisposable
	{
		public event Action<LoadResult> OnAsyncResult;

		string _name;
		Type _type;
		UnityEngine.Object _asset;
		LoadResult _result = LoadResult.NotFound;
		int _ticket;
		bool _pending;

		public string name { get { return _name; } }
		public Type type { get { return _type; } }
		public LoadResult result { get { return _result; } }

		public UnityEngine.Object asset { get { return _asset; } }

		public bool isLoaded { get { return !_pending && _asset != null; } }

		public bool isValid { get { return isLoaded && _result == LoadResult.Success; } }

		public LoadingReference() { }

		/// <summary>
		/// A reference made from an asset already in hand (the static data file).
		/// </summary>
		public LoadingReference(string name, UnityEngine.Object asset)
		{
			_name = name;
			_type = asset != null ? asset.GetType() : null;
			_asset = asset;
			_result = asset != null ? LoadResult.Success : LoadResult.NotFound;
		}

		public void LoadAsync(string name, Type type)
		{
			Unload();
			_name = name;
			_type = type;
			_pending = true;
			LoadingManager.instance.QueueLoad(this, ++_ticket);
		}

		public void LoadImmediate(string name, Type type)
		{
			Unload();
			_name = name;
			_type = type;
			_result = LoadingManager.instance.LoadAsset(name, type, out _asset);
		}

		/// <summary>
		/// Called by the manager when a queued load ends; a load replaced since is ignored.
		/// </summary>
		internal void Complete(int ticket, UnityEngine.Object loaded, LoadResult result)
		{
			if (!_pending || ticket != _ticket)
				return;

			_pending = false;
			_asset = loaded;
			_result = result;
			Utils.Fire(OnAsyncResult, result);
		}

		public T GetAsset<T>() where T : UnityEngine.Object
		{
			return _asset as T;
		}

		/// <summary>
		/// A clone of the loaded asset (a prefab's instance), or null when nothing is loaded.
		/// </summary>
		public T Instanciate<T>() where T : UnityEngine.Object
		{
			if (!isLoaded)
				return null;
			return UnityEngine.Object.Instantiate(_asset) as T;
		}

		public void Unload()
		{
			if (_pending)
				_ticket++;
			_pending = false;
			_asset = null;
			_result = LoadResult.NotFound;
		}

		public void Dispose()
		{
			Unload();
			OnAsyncResult = null;
		}
	}
}
