using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// A shop editor brush (walls or floor): it places a selection on the shop, previews a texture
	/// on it and applies it to the tiles under it.
	/// </summary>
	public abstract class BasePainter : InputBehaviour
	{
		LoadingReference _textureReference;

		/// <summary>
		/// Name of the texture asset last asked for ("shop" followed by the customization uid).
		/// </summary>
		public string textureName { get; protected set; }

		public abstract void StartPaint();
		public abstract void SetTexture(Texture texture);
		public abstract void Apply();
		public abstract void ResetPlacement();
		public abstract string GetTilesPlacement();
		public abstract void Flip(bool updateCamera);
		public abstract void OnControllerDown(PainterController.PainterControllerDirection direction);

		/// <summary>
		/// Loads the prefab holding the texture (a TextureReference) and previews it. A newer
		/// request replaces a pending one.
		/// </summary>
		public void LoadTextureAsync(string name)
		{
			if (_textureReference != null)
			{
				_textureReference.OnAsyncResult -= OnTextureLoaded;
				_textureReference.Unload();
			}
			textureName = name;
			_textureReference = new LoadingReference();
			_textureReference.OnAsyncResult += OnTextureLoaded;
			_textureReference.LoadAsync(name, typeof(GameObject));
		}

		private void OnTextureLoaded(LoadResult result)
		{
			LoadingReference reference = _textureReference;
			reference.OnAsyncResult -= OnTextureLoaded;
			if (result != LoadResult.Success)
			{
				return;
			}

			GameObject textureObject = reference.Instanciate<GameObject>();
			if (textureObject == null)
			{
				return;
			}
			TextureReference textureReference = textureObject.GetComponent<TextureReference>();
			if (textureReference != null)
			{
				Texture texture = textureReference.texture;
				if (texture != null)
				{
					texture.name = reference.name;
				}
				SetTexture(texture);
			}
			Game.Destroy(textureObject);
		}

		protected virtual void OnDestroy()
		{
			if (_textureReference != null)
			{
				_textureReference.OnAsyncResult -= OnTextureLoaded;
				_textureReference.Unload();
				_textureReference = null;
			}
		}
	}
}
