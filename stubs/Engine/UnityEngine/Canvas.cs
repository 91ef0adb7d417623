// Stand-in for UnityEngine.Canvas, CanvasGroup and CanvasRenderer (Unity engine UI roots and drawing). Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera { get; set; }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		public bool overrideSorting { get; set; }
		public bool pixelPerfect { get; set; }
		public float planeDistance { get; set; } = 100f;
		public float scaleFactor { get; set; } = 1f;
		public float referencePixelsPerUnit { get; set; } = 100f;

		public bool isRootCanvas
		{
			get
			{
				for (Transform t = transform.parent; t != null; t = t.parent)
				{
					if (t.gameObject.FindComponent(typeof(Canvas)) != null)
						return false;
				}
				return true;
			}
		}

		public Canvas rootCanvas
		{
			get
			{
				Canvas root = this;
				for (Transform t = transform.parent; t != null; t = t.parent)
				{
					Canvas c = (Canvas)t.gameObject.FindComponent(typeof(Canvas));
					if (c != null)
						root = c;
				}
				return root;
			}
		}

		public static void ForceUpdateCanvases()
		{
		}
	}

	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	public sealed class CanvasRenderer : Component
	{
		private readonly List<UIVertex> m_Vertices = new List<UIVertex>();
		private Material m_Material;
		private Texture m_Texture;
		private Color m_Color = Color.white;

		public bool cull { get; set; }
		public int materialCount { get; set; }
		public bool hasMoved { get { return false; } }
		public int absoluteDepth { get { return transform.GetSiblingIndex(); } }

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

		public void SetVertices(UIVertex[] vertices, int size)
		{
			m_Vertices.Clear();
			for (int i = 0; i < size && i < vertices.Length; i++)
				m_Vertices.Add(vertices[i]);
		}

		public int vertexCount { get { return m_Vertices.Count; } }

		public void SetMaterial(Material material, Texture texture)
		{
			m_Material = material;
			m_Texture = texture;
		}

		public void SetMaterial(Material material, int index)
		{
			m_Material = material;
		}

		public Material GetMaterial()
		{
			return m_Material;
		}

		public void SetTexture(Texture texture)
		{
			m_Texture = texture;
		}

		public void SetColor(Color color)
		{
			m_Color = color;
		}

		public Color GetColor()
		{
			return m_Color;
		}

		public void SetAlpha(float alpha)
		{
			m_Color.a = alpha;
		}

		public float GetAlpha()
		{
			return m_Color.a;
		}
	}
}
