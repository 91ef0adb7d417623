using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// A SpriteLoader that shows the sprite on the SpriteRenderer of its object.
	/// </summary>
	public class SpriteRendererLoader : SpriteLoader {
		SpriteRenderer _spriteRenderer;

		SpriteRenderer target {
			get {
				if (_spriteRenderer == null) {
					_spriteRenderer = GetComponent<SpriteRenderer>();
				}
				if (_spriteRenderer == null) {
					_spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
				}
				return _spriteRenderer;
			}
		}

		protected override void Apply(Sprite sprite) {
			target.sprite = sprite;
		}
	}
}
