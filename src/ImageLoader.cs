using System;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor {
	/// <summary>
	/// An Image whose sprite is loaded by name. While loading it shows the invisible sprite; a
	/// newer request cancels a stale one; on success the sprite is set and onSetTargetSprite
	/// fires.
	/// </summary>
	public class ImageLoader : Image {
		/// <summary>
		/// The sprite name LoadAsync() loads (ImageLoaderAutomatic).
		/// </summary>
		public string spriteName;

		[NonSerialized]
		SpriteLoad _load;
		[NonSerialized]
		Material _defaultMaterial;
		[NonSerialized]
		bool _defaultMaterialSaved;

		public event Action<Sprite> onSetTargetSprite;

		SpriteLoad load {
			get {
				if (_load == null) {
					_load = new SpriteLoad();
				}
				return _load;
			}
		}

		public void LoadAsync() {
			LoadAsync(spriteName);
		}

		public void LoadAsync(string name) {
			if (name == load.targetName && (load.isLoading || load.sprite != null)) {
				return;
			}

			load.Load(name, null, OnLoaded);

			if (load.isLoading) {
				ShowInvisible();
			}
		}

		void OnLoaded(Sprite loaded) {
			if (this == null) {
				return;
			}

			sprite = loaded;

			if (onSetTargetSprite != null) {
				onSetTargetSprite(loaded);
			}
		}

		void ShowInvisible() {
			if (Game.instance != null && Game.instance.assets != null) {
				sprite = Game.instance.assets.GetInvisibleTexture();
			} else {
				sprite = null;
			}
		}

		public void Unload() {
			if (_load != null) {
				_load.Unload();
			}

			sprite = null;
		}

		/// <summary>
		/// The sprite asked for last, even while it is still loading.
		/// </summary>
		public Sprite GetTargetSprite() {
			Sprite target = load.GetTargetSprite();
			return target != null ? target : sprite;
		}

		/// <summary>
		/// Null restores the material the image had at first.
		/// </summary>
		public void SetMaterial(Material m) {
			if (!_defaultMaterialSaved) {
				_defaultMaterial = material;
				_defaultMaterialSaved = true;
			}

			material = m != null ? m : _defaultMaterial;
		}

		public void SetColor(Color c) {
			color = c;
		}

		protected override void OnDestroy() {
			if (_load != null) {
				_load.Unload();
			}

			base.OnDestroy();
		}
	}
}
