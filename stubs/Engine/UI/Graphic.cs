// Stand-in for Unity's UnityEngine.UI.Graphic: the base of every drawn UI element (colour, material, the
// RectTransform and CanvasRenderer it draws into). Nothing is drawn here: the dirty calls only mark the
// element for a rebuild that this stand-in never performs.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(CanvasRenderer))]
	[ExecuteInEditMode]
	public abstract class Graphic : UIBehaviour
	{
		private static Material s_DefaultUI;

		[SerializeField]
		protected Material m_Material;
		[SerializeField]
		private Color m_Color = Color.white;
		[SerializeField]
		private bool m_RaycastTarget = true;

		[System.NonSerialized]
		private RectTransform m_RectTransform;
		[System.NonSerialized]
		private bool m_VertsDirty;
		[System.NonSerialized]
		private bool m_MaterialDirty;
		[System.NonSerialized]
		private bool m_LayoutDirty;

		/// <summary>The material a Graphic uses when none is set (Unity's "Default UI Material").</summary>
		public static Material defaultGraphicMaterial
		{
			get
			{
				if (s_DefaultUI == null)
				{
					s_DefaultUI = new Material(Shader.Find("UI/Default"));
					s_DefaultUI.name = "Default UI Material";
				}
				return s_DefaultUI;
			}
		}

		public virtual Material defaultMaterial
		{
			get { return defaultGraphicMaterial; }
		}

		/// <summary>The material set on this graphic, or the default material when none is (setting null restores it).</summary>
		public virtual Material material
		{
			get { return (m_Material != null) ? m_Material : defaultMaterial; }
			set
			{
				if (m_Material == value)
				{
					return;
				}
				m_Material = value;
				SetMaterialDirty();
			}
		}

		public virtual Color color
		{
			get { return m_Color; }
			set
			{
				if (m_Color == value)
				{
					return;
				}
				m_Color = value;
				SetVerticesDirty();
			}
		}

		/// <summary>Whether the graphic catches pointer input in Unity (the host's taps go by path and do not test it).</summary>
		public virtual bool raycastTarget
		{
			get { return m_RaycastTarget; }
			set { m_RaycastTarget = value; }
		}

		public RectTransform rectTransform
		{
			get
			{
				if (m_RectTransform == null)
				{
					m_RectTransform = GetComponent<RectTransform>();
				}
				return m_RectTransform;
			}
		}

		public virtual void SetAllDirty()
		{
			SetLayoutDirty();
			SetVerticesDirty();
			SetMaterialDirty();
		}

		public virtual void SetLayoutDirty()
		{
			if (!IsActive())
			{
				return;
			}
			m_LayoutDirty = true;
		}

		public virtual void SetVerticesDirty()
		{
			if (!IsActive())
			{
				return;
			}
			m_VertsDirty = true;
		}

		public virtual void SetMaterialDirty()
		{
			if (!IsActive())
			{
				return;
			}
			m_MaterialDirty = true;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetAllDirty();
		}

		protected override void OnRectTransformDimensionsChange()
		{
			if (gameObject.activeInHierarchy)
			{
				SetLayoutDirty();
				SetVerticesDirty();
			}
		}

		/// <summary>The text this graphic shows on the host's screen, or null when it shows none.</summary>
		internal virtual string shownText
		{
			get { return null; }
		}
	}
}
