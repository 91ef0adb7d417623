// Stand-in for Unity's UnityEngine.UI.Text: the legacy UI text label (its string and font). Its text is a line of
// the host's screen.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		[SerializeField]
		private Font m_Font;
		[SerializeField]
		protected string m_Text = string.Empty;

		public Font font
		{
			get { return m_Font; }
			set
			{
				if (m_Font == value)
				{
					return;
				}
				m_Font = value;
				SetAllDirty();
			}
		}

		/// <summary>The string shown; setting null or "" clears it (the getter never returns null).</summary>
		public virtual string text
		{
			get { return m_Text ?? string.Empty; }
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					if (string.IsNullOrEmpty(m_Text))
					{
						return;
					}
					m_Text = "";
					SetVerticesDirty();
				}
				else if (m_Text != value)
				{
					m_Text = value;
					SetVerticesDirty();
					SetLayoutDirty();
				}
			}
		}

		internal override string shownText
		{
			get { return text; }
		}
	}
}
