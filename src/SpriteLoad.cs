using System;
using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// One sprite request at a time over LoadingReference, shared by the sprite loaders: a newer
	/// request cancels the pending one; the name's sprite, or else the fallback's, is handed to
	/// the callback, and the previously shown sprite's reference is released then.
	/// </summary>
	public class SpriteLoad {
		LoadingReference _pending;
		LoadingReference _loaded;
		string _name;
		string _fallback;
		Sprite _sprite;

		public string targetName {
			get { return _name; }
		}

		public Sprite sprite {
			get { return _sprite; }
		}

		public bool isLoading {
			get { return _pending != null; }
		}

		public void Load(string name, string fallback, Action<Sprite> onLoaded) {
			if (name == _name && fallback == _fallback && (_pending != null || _sprite != null)) {
				return;
			}

			Cancel();

			_name = name;
			_fallback = fallback;

			if (string.IsNullOrEmpty(name)) {
				if (!string.IsNullOrEmpty(fallback)) {
					Start(fallback, null, onLoaded);
				}
				return;
			}

			Start(name, fallback, onLoaded);
		}

		void Start(string name, string fallback, Action<Sprite> onLoaded) {
			LoadingReference reference = new LoadingReference();
			_pending = reference;

			Action<LoadResult> handler = null;
			handler = (LoadResult result) => {
				reference.OnAsyncResult -= handler;

				// A newer request or an unload made this one stale.
				if (_pending != reference) {
					reference.Unload();
					return;
				}

				_pending = null;

				Sprite loaded = result == LoadResult.Success ? reference.GetAsset<Sprite>() : null;
				if (loaded == null) {
					reference.Unload();

					if (!string.IsNullOrEmpty(fallback)) {
						Start(fallback, null, onLoaded);
					}
					return;
				}

				if (_loaded != null) {
					_loaded.Unload();
				}

				_loaded = reference;
				_sprite = loaded;

				if (onLoaded != null) {
					onLoaded(loaded);
				}
			};

			reference.OnAsyncResult += handler;
			reference.LoadAsync(name, typeof(Sprite));
		}

		/// <summary>
		/// The sprite asked for, even while it is still loading (then read at once).
		/// </summary>
		public Sprite GetTargetSprite() {
			if (_pending == null && _sprite != null) {
				return _sprite;
			}

			if (string.IsNullOrEmpty(_name) || Game.instance == null || Game.instance.assets == null) {
				return _sprite;
			}

			return Game.instance.assets.GetTexture(_name, string.IsNullOrEmpty(_fallback) ? AssetManager.TextureInvalid : _fallback);
		}

		public void Cancel() {
			// The pending reference releases itself when its result comes.
			_pending = null;
		}

		public void Unload() {
			Cancel();

			if (_loaded != null) {
				_loaded.Unload();
				_loaded = null;
			}

			_sprite = null;
			_name = null;
			_fallback = null;
		}
	}
}
