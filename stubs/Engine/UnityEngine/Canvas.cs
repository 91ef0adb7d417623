// Stand-in for UnityEngine.Canvas and CanvasRenderer (Unity engine UI roots and drawing). Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public int sortingOrder { get; set; }
	}

	public sealed class CanvasRenderer : Component
	{
		private readonly List<UIVertex> m_Vertices = new List<UIVertex>();
		private Material m_Material;
		private Texture m_Texture;

		public void Clear()
		{
			m_Vertices.Clear();
		}

		public void SetVertices(List<UIVertex> vertices)
		{
			m_Vertices.Clear();
			if (vertices != null)
				m_Vertices.AddRange(vertices);
		}

		/// <summary>
		/// Material and texture are only stored in fields, and nothing reads them to draw, unlike
		/// Unity's renderer.
		/// </summary>
		public void SetMaterial(Material material, Texture texture)
		{
			m_Material = material;
			m_Texture = texture;
		}
	}
}
