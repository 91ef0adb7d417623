// Stand-in for TextMesh Pro's TMPro.TMP_Text: the base of TextMeshProUGUI and TextMeshPro (the string, its font
// size, auto-sizing, alignment and the font material). `fontSharedMaterial` is the material shared with other
// texts; reading `fontMaterial` makes this text's own copy of it, as TMP does. Nothing is drawn: ForceMeshUpdate
// only settles pending changes. Its text is a line of the host's screen.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		private static Material s_DefaultFontMaterial;

		[SerializeField]
		protected string m_text = string.Empty;
		[SerializeField]
		protected Material m_sharedMaterial;
		[SerializeField]
		protected float m_fontSize = 36;
		[SerializeField]
		protected bool m_enableAutoSizing;
		[SerializeField]
		protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

		[System.NonSerialized]
		protected Material m_fontMaterial;
		[System.NonSerialized]
		protected bool m_havePropertiesChanged;

		private static Material defaultFontMaterial
		{
			get
			{
				if (s_DefaultFontMaterial == null)
				{
					s_DefaultFontMaterial = new Material(Shader.Find("TextMeshPro/Distance Field"));
					s_DefaultFontMaterial.name = "LiberationSans SDF Material";
				}
				return s_DefaultFontMaterial;
			}
		}

		public virtual string text
		{
			get { return m_text; }
			set
			{
				if (m_text == value)
				{
					return;
				}
				m_text = value;
				m_havePropertiesChanged = true;
				SetVerticesDirty();
				SetLayoutDirty();
			}
		}

		/// <summary>The font material shared by every text that uses it.</summary>
		public virtual Material fontSharedMaterial
		{
			get
			{
				if (m_sharedMaterial == null)
				{
					m_sharedMaterial = defaultFontMaterial;
				}
				return m_sharedMaterial;
			}
			set
			{
				if (m_sharedMaterial == value)
				{
					return;
				}
				m_sharedMaterial = value;
				m_havePropertiesChanged = true;
				SetMaterialDirty();
			}
		}

		/// <summary>This text's own instance of the font material (made from the shared one on first read).</summary>
		public virtual Material fontMaterial
		{
			get
			{
				if (m_fontMaterial == null || m_fontMaterial != m_sharedMaterial)
				{
					m_fontMaterial = new Material(fontSharedMaterial);
					m_fontMaterial.name = fontSharedMaterial.name + " (Instance)";
					m_sharedMaterial = m_fontMaterial;
					m_havePropertiesChanged = true;
					SetMaterialDirty();
				}
				return m_fontMaterial;
			}
			set
			{
				if (m_sharedMaterial != null && m_sharedMaterial == value)
				{
					return;
				}
				m_sharedMaterial = value;
				m_havePropertiesChanged = true;
				SetMaterialDirty();
			}
		}

		public override Material material
		{
			get { return fontSharedMaterial; }
			set { fontSharedMaterial = value; }
		}

		public float fontSize
		{
			get { return m_fontSize; }
			set
			{
				if (m_fontSize == value)
				{
					return;
				}
				m_fontSize = value;
				m_havePropertiesChanged = true;
				SetVerticesDirty();
				SetLayoutDirty();
			}
		}

		public bool enableAutoSizing
		{
			get { return m_enableAutoSizing; }
			set
			{
				if (m_enableAutoSizing == value)
				{
					return;
				}
				m_enableAutoSizing = value;
				m_havePropertiesChanged = true;
				SetVerticesDirty();
				SetLayoutDirty();
			}
		}

		public TextAlignmentOptions alignment
		{
			get { return m_textAlignment; }
			set
			{
				if (m_textAlignment == value)
				{
					return;
				}
				m_textAlignment = value;
				m_havePropertiesChanged = true;
				SetVerticesDirty();
			}
		}

		/// <summary>Regenerates the text mesh now; here that settles the pending property changes.</summary>
		public virtual void ForceMeshUpdate()
		{
			m_havePropertiesChanged = false;
		}

		internal override string shownText
		{
			get { return text; }
		}
	}
}
