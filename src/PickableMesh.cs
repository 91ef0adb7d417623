using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// A generated mesh that can be picked: subclasses build _mesh in UpdateMesh and fit the 2D
	/// collider to it in UpdateCollider. SetTexture paints it and remembers the texture name.
	/// </summary>
	[ExecuteInEditMode]
	public abstract class PickableMesh : MonoBehaviour
	{
		protected Mesh _mesh;
		protected PolygonCollider2D _collider;
		string _textureName = string.Empty;

		/// <summary>
		/// Name of the texture shown ("shop" followed by the customization uid for shop tiles).
		/// </summary>
		public string textureName
		{
			get { return _textureName; }
			set { _textureName = value ?? string.Empty; }
		}

		protected virtual void OnEnable()
		{
			UpdateMeshAndCollider();
		}

		protected virtual void UpdateMesh()
		{
		}

		protected virtual void UpdateCollider()
		{
		}

		public void UpdateMeshAndCollider()
		{
			UpdateMesh();
			UpdateCollider();
		}

		public void SetTexture(Texture texture)
		{
			Renderer meshRenderer = GetComponent<Renderer>();
			if (meshRenderer != null)
			{
				meshRenderer.material.mainTexture = texture;
			}
			if (texture != null && !string.IsNullOrEmpty(texture.name))
			{
				textureName = texture.name;
			}
		}

		public void SetTexture(Texture texture, string name)
		{
			SetTexture(texture);
			textureName = name;
		}
	}
}
