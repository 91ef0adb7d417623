// Stand-in for UnityEngine.Collider2D and its kinds (Unity engine 2D physics shapes). No physics runs; bounds and
// point tests are computed from the shape and the transform.
using System;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public Vector2 offset { get; set; }

		internal virtual Rect LocalRect { get { return new Rect(offset.x, offset.y, 0f, 0f); } }

		/// <summary>The shape's box in world space (scale and position of the transform; rotation ignored).</summary>
		public Bounds bounds
		{
			get
			{
				Rect r = LocalRect;
				Vector3 a = transform.TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
				Vector3 b = transform.TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
				Bounds bo = new Bounds(a, Vector3.zero);
				bo.Encapsulate(b);
				return bo;
			}
		}
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;

		internal override Rect LocalRect
		{
			get { return new Rect(offset.x - size.x / 2f, offset.y - size.y / 2f, size.x, size.y); }
		}
	}

	public sealed class PolygonCollider2D : Collider2D
	{
		private Vector2[] m_Points = new Vector2[0];

		public Vector2[] points
		{
			get { return (Vector2[])m_Points.Clone(); }
			set { m_Points = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
		}

		internal override Rect LocalRect
		{
			get
			{
				if (m_Points.Length == 0)
					return base.LocalRect;
				Vector2 min = m_Points[0], max = m_Points[0];
				foreach (Vector2 p in m_Points)
				{
					min = Vector2.Min(min, p);
					max = Vector2.Max(max, p);
				}
				return new Rect(min + offset, max - min);
			}
		}
	}
}
