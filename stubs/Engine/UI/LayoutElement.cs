// Stand-in for Unity's UnityEngine.UI.LayoutElement: the preferred size a layout group gives the object (-1 = not
// set). No layout is computed in this stand-in.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[ExecuteInEditMode]
	public class LayoutElement : UIBehaviour
	{
		[SerializeField]
		private float m_PreferredWidth = -1;
		[SerializeField]
		private float m_PreferredHeight = -1;

		public virtual float preferredWidth
		{
			get { return m_PreferredWidth; }
			set { m_PreferredWidth = value; }
		}

		public virtual float preferredHeight
		{
			get { return m_PreferredHeight; }
			set { m_PreferredHeight = value; }
		}
	}
}
