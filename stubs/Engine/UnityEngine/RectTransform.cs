// Stand-in for UnityEngine.RectTransform (Unity engine UI rectangle; every GameObject here has one as its transform).
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		private Vector2 m_SizeDelta = new Vector2(100f, 100f);
		private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		internal RectTransform()
		{
		}

		public Vector2 anchorMin { get { return m_AnchorMin; } set { SetDims(ref m_AnchorMin, value); } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { SetDims(ref m_AnchorMax, value); } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { SetDims(ref m_SizeDelta, value); } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

		private void SetDims(ref Vector2 field, Vector2 value)
		{
			if (field.x == value.x && field.y == value.y)
				return;
			field = value;
			DimensionsChanged();
		}

		/// <summary>OnRectTransformDimensionsChange to this object's running scripts, and to children that stretch with it.</summary>
		internal void DimensionsChanged()
		{
			if (m_GameObject == null || m_GameObject.m_Destroyed)
				return;
			foreach (Component c in m_GameObject.m_Components.ToArray())
			{
				if (c is MonoBehaviour mb && mb.m_EnableCalled && !mb.m_Destroyed)
					Messages.Send(mb, "OnRectTransformDimensionsChange");
			}
			foreach (Transform child in m_Children.ToArray())
			{
				if (child is RectTransform rt && (rt.m_AnchorMin.x != rt.m_AnchorMax.x || rt.m_AnchorMin.y != rt.m_AnchorMax.y))
					rt.DimensionsChanged();
			}
		}

		private RectTransform parentRect { get { return m_Parent as RectTransform; } }

		/// <summary>The parent's reference point for anchoredPosition (its rect point at the anchors, lerped by pivot).</summary>
		private Vector2 AnchorReference()
		{
			RectTransform p = parentRect;
			if (p == null)
				return Vector2.zero;
			Rect pr = p.rect;
			Vector2 a = new Vector2(Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
			return pr.position + Vector2.Scale(a, pr.size);
		}

		public Vector2 anchoredPosition
		{
			get
			{
				Vector3 lp = localPosition;
				return new Vector2(lp.x, lp.y) - AnchorReference();
			}
			set
			{
				Vector2 r = AnchorReference() + value;
				localPosition = new Vector3(r.x, r.y, localPosition.z);
			}
		}

		public Vector3 anchoredPosition3D
		{
			get
			{
				Vector2 a = anchoredPosition;
				return new Vector3(a.x, a.y, localPosition.z);
			}
			set
			{
				Vector2 r = AnchorReference() + new Vector2(value.x, value.y);
				localPosition = new Vector3(r.x, r.y, value.z);
			}
		}

		/// <summary>Local rectangle around the pivot: size is sizeDelta plus the anchored share of the parent's size
		/// (a root with a Canvas covers the screen).</summary>
		public Rect rect
		{
			get
			{
				Vector2 size = m_SizeDelta;
				RectTransform p = parentRect;
				if (p != null)
					size += Vector2.Scale(m_AnchorMax - m_AnchorMin, p.rect.size);
				else if (m_GameObject != null && m_GameObject.FindComponent(typeof(Canvas)) != null)
					size = new Vector2(Screen.width, Screen.height);
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
			set
			{
				Vector2 offset = value - (anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot));
				sizeDelta = m_SizeDelta - offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
			set
			{
				Vector2 offset = value - (anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot));
				sizeDelta = m_SizeDelta + offset;
				anchoredPosition += Vector2.Scale(offset, m_Pivot);
			}
		}

		/// <summary>The four corners of rect in world space: bottom-left, top-left, top-right, bottom-right.</summary>
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++)
				fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}

		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			if (fourCornersArray == null || fourCornersArray.Length < 4)
			{
				Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
				return;
			}
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
		}
	}
}
