using System;
using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// Base of the loaders that show a sprite loaded by name on some renderer; Apply puts the
	/// sprite on it. A name that does not load falls back to fallbackName.
	/// </summary>
	public abstract class SpriteLoader : MonoBehaviour {
		/// <summary>
		/// The sprite name LoadAsync() loads.
		/// </summary>
		public string spriteName;

		[NonSerialized]
		SpriteLoad _load;

		public event Action<Sprite> onSetSprite;

		SpriteLoad load {
			get {
				if (_load == null) {
					_load = new SpriteLoad();
				}
				return _load;
			}
		}

		protected abstract void Apply(Sprite sprite);

		public void LoadAsync() {
			LoadAsync(spriteName, null);
		}

		public void LoadAsync(string name) {
			LoadAsync(name, null);
		}

		public void LoadAsync(string name, string fallbackName) {
			load.Load(name, fallbackName, OnLoaded);
		}

		void OnLoaded(Sprite sprite) {
			if (this == null) {
				return;
			}

			Apply(sprite);

			if (onSetSprite != null) {
				onSetSprite(sprite);
			}
		}

		public void Unload() {
			if (_load != null) {
				_load.Unload();
			}

			Apply(null);
		}

		public Sprite GetTargetSprite() {
			return load.GetTargetSprite();
		}

		protected virtual void OnDestroy() {
			if (_load != null) {
				_load.Unload();
			}
		}
	}
}
