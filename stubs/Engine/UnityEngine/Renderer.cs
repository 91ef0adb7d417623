// Stand-in for UnityEngine.Renderer and its kinds (MeshRenderer, SpriteRenderer, ParticleSystemRenderer) and MeshFilter.
// Nothing is drawn; a renderer without material gets a blank placeholder one (missing art).
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private bool m_Enabled = true;
		private Material[] m_SharedMaterials;
		private bool m_MaterialInstanced;
		private int m_SortingOrder;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

		private Material[] Shared()
		{
			if (m_SharedMaterials == null || m_SharedMaterials.Length == 0)
			{
				Material placeholder = (Material)SerializedFields.Placeholder(typeof(Material), DefaultMaterialName);
				m_SharedMaterials = new[] { placeholder };
			}
			return m_SharedMaterials;
		}

		internal virtual string DefaultMaterialName { get { return "Default-Material"; } }

		public Material sharedMaterial
		{
			get { return Shared()[0]; }
			set
			{
				m_SharedMaterials = new[] { value };
				m_MaterialInstanced = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])Shared().Clone(); }
			set
			{
				m_SharedMaterials = value != null ? (Material[])value.Clone() : null;
				m_MaterialInstanced = false;
			}
		}

		/// <summary>As Unity: the first read makes this renderer its own copy of the shared material.</summary>
		public Material material
		{
			get
			{
				Material[] m = Shared();
				if (!m_MaterialInstanced && m[0] != null)
				{
					Material copy = new Material(m[0]);
					copy.name = m[0].name + " (Instance)";
					m[0] = copy;
					m_MaterialInstanced = true;
				}
				return m[0];
			}
			set
			{
				m_SharedMaterials = new[] { value };
				m_MaterialInstanced = true;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class SpriteRenderer : Renderer
	{
		private Sprite m_Sprite;
		private Color m_Color = Color.white;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }

		internal override string DefaultMaterialName { get { return "Sprites-Default"; } }
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
	}

	public sealed class MeshFilter : Component
	{
		private Mesh m_SharedMesh;
		private bool m_Instanced;

		public Mesh sharedMesh
		{
			get { return m_SharedMesh; }
			set { m_SharedMesh = value; m_Instanced = false; }
		}

		/// <summary>As Unity: reading it gives this filter its own mesh (a new empty one if none).</summary>
		public Mesh mesh
		{
			get
			{
				if (m_SharedMesh == null)
				{
					m_SharedMesh = new Mesh();
					m_Instanced = true;
				}
				else if (!m_Instanced)
				{
					m_SharedMesh = (Mesh)Object.Instantiate(m_SharedMesh);
					m_Instanced = true;
				}
				return m_SharedMesh;
			}
			set
			{
				m_SharedMesh = value;
				m_Instanced = true;
			}
		}
	}
}
