// Stand-in for Unity's UnityEngine.UI.SpriteState: the sprites a sprite-swap Selectable shows when highlighted,
// pressed or disabled.
using System;

namespace UnityEngine.UI
{
	/// <summary>
	/// Holds three state sprites; Equals is true only when all three pairs compare equal.
	/// </summary>
	[Serializable]
	public struct SpriteState : IEquatable<SpriteState>
	{
		[SerializeField]
		private Sprite m_HighlightedSprite;
		[SerializeField]
		private Sprite m_PressedSprite;
		[SerializeField]
		private Sprite m_DisabledSprite;

		public Sprite highlightedSprite
		{
			get { return m_HighlightedSprite; }
			set { m_HighlightedSprite = value; }
		}

		public Sprite pressedSprite
		{
			get { return m_PressedSprite; }
			set { m_PressedSprite = value; }
		}

		public Sprite disabledSprite
		{
			get { return m_DisabledSprite; }
			set { m_DisabledSprite = value; }
		}

		public bool Equals(SpriteState other)
		{
			return highlightedSprite == other.highlightedSprite && pressedSprite == other.pressedSprite && disabledSprite == other.disabledSprite;
		}
	}
}
