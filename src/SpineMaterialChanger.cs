using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// Draws a Spine skeleton's MeshRenderer with a material of another shader (materialToSet),
	/// keeping the skeleton's texture. Spine rebuilds the renderer's materials, so the material is
	/// put back every LateUpdate; the original one returns when the component is removed.
	/// </summary>
	public abstract class SpineMaterialChanger : MonoBehaviour
	{
		public Color color = Color.white;

		protected Material _mat;
		protected Renderer _renderer;
		Material _original;

		protected abstract string materialToSet { get; }

		/// <summary>
		/// Writes this changer's settings into _mat; runs when the material is made.
		/// </summary>
		protected virtual void UpdateMaterial()
		{
			_mat.color = color;
		}

		protected virtual void Start()
		{
			_renderer = GetComponent<Renderer>();
			if (_renderer == null)
			{
				return;
			}

			_original = _renderer.sharedMaterial;
			Shader shader = Shader.Find(materialToSet);
			_mat = shader != null ? new Material(shader) : (_original != null ? new Material(_original) : null);
			if (_mat == null)
			{
				return;
			}
			if (_original != null)
			{
				_mat.mainTexture = _original.mainTexture;
			}
			UpdateMaterial();
			_renderer.sharedMaterial = _mat;
		}

		protected virtual void LateUpdate()
		{
			if (_renderer != null && _mat != null && _renderer.sharedMaterial != _mat)
			{
				// Spine set its own material again; keep its texture and draw with ours.
				Material current = _renderer.sharedMaterial;
				if (current != null)
				{
					_original = current;
					_mat.mainTexture = current.mainTexture;
				}
				_renderer.sharedMaterial = _mat;
			}
		}

		protected virtual void OnDestroy()
		{
			if (_renderer != null && _renderer.sharedMaterial == _mat)
			{
				_renderer.sharedMaterial = _original;
			}
			if (_mat != null)
			{
				Destroy(_mat);
				_mat = null;
			}
		}
	}
}
