// Stand-in for Unity's UnityEngine.UI.MaskableGraphic: a Graphic that a Mask may clip (no clipping here).
namespace UnityEngine.UI
{
	public abstract class MaskableGraphic : Graphic
	{
		[SerializeField]
		private bool m_Maskable = true;

		public bool maskable
		{
			get { return m_Maskable; }
			set
			{
				if (value == m_Maskable)
				{
					return;
				}
				m_Maskable = value;
				SetMaterialDirty();
			}
		}
	}
}
