using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// A resize handle at one end of a painter's selection; pressing it starts a resize from that
	/// end.
	/// </summary>
	public class PainterController : InputBehaviour
	{
		public enum PainterControllerDirection
		{
			eLeft,
			eRight
		}

		public PainterControllerDirection direction;
		public BasePainter painter;

		protected override void Start()
		{
			base.Start();
			if (painter == null)
			{
				painter = GetComponentInParent<BasePainter>();
			}
		}

		protected override void OnInputMouseDown()
		{
			if (painter == null)
			{
				painter = GetComponentInParent<BasePainter>();
			}
			if (painter != null)
			{
				painter.OnControllerDown(direction);
			}
		}
	}
}
