// Stand-in for UnityEngine.Collider2D and its kinds (Unity engine 2D physics shapes). No physics runs; bounds and
// point tests are computed from the shape and the transform.
using System;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
		public PhysicsMaterial2D sharedMaterial { get; set; }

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

		public virtual bool OverlapPoint(Vector2 point)
		{
			Vector3 local = transform.InverseTransformPoint(new Vector3(point.x, point.y, 0f));
			Rect r = LocalRect;
			return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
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

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;

		internal override Rect LocalRect
		{
			get { return new Rect(offset.x - radius, offset.y - radius, radius * 2f, radius * 2f); }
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

		public int pathCount { get { return 1; } }

		public Vector2[] GetPath(int index)
		{
			return points;
		}

		public void SetPath(int index, Vector2[] points)
		{
			this.points = points;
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

		public override bool OverlapPoint(Vector2 point)
		{
			if (m_Points.Length < 3)
				return false;
			Vector3 l = transform.InverseTransformPoint(new Vector3(point.x, point.y, 0f));
			Vector2 p = new Vector2(l.x, l.y) - offset;
			bool inside = false;
			for (int i = 0, j = m_Points.Length - 1; i < m_Points.Length; j = i++)
			{
				Vector2 a = m_Points[i], b = m_Points[j];
				if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
					inside = !inside;
			}
			return inside;
		}
	}

	public sealed class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
		public bool isKinematic { get; set; }
		public float gravityScale { get; set; } = 1f;
	}
}
