// Stand-in for Unity's UnityEngine.UI.Image: a Graphic that shows a Sprite. overrideSprite is the sprite a
// Selectable's sprite-swap transition shows in place of `sprite` (pressed, disabled ...); fillAmount is the shown
// share of a filled image.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		[SerializeField]
		private Sprite m_Sprite;

		[SerializeField]
		private float m_FillAmount = 1.0f;

		[System.NonSerialized]
		private Sprite m_OverrideSprite;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set
			{
				if (m_Sprite == value)
				{
					return;
				}
				m_Sprite = value;
				SetAllDirty();
			}
		}

		public Sprite overrideSprite
		{
			get { return activeSprite; }
			set
			{
				if (m_OverrideSprite == value)
				{
					return;
				}
				m_OverrideSprite = value;
				SetAllDirty();
			}
		}

		/// <summary>How much of a filled image shows, from 0 to 1 (clamped).</summary>
		public float fillAmount
		{
			get { return m_FillAmount; }
			set
			{
				float v = Mathf.Clamp01(value);
				if (m_FillAmount == v)
				{
					return;
				}
				m_FillAmount = v;
				SetVerticesDirty();
			}
		}

		private Sprite activeSprite
		{
			get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
		}
	}
}
