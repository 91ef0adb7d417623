// Stand-in for Unity's UnityEngine.UI.ScrollRect: scrolls its content RectTransform inside the viewport (its own
// rect when no viewport is set). normalizedPosition is (0,0) at the bottom-left end and (1,1) at the top-right
// end, computed from the two rects' world-space extents (unrotated, unscaled UI); a drag moves the content by the
// pointer's delta along the enabled axes; onValueChanged fires when the position changes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[ExecuteInEditMode]
	[DisallowMultipleComponent]
	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		[SerializeField]
		private RectTransform m_Content;
		[SerializeField]
		private bool m_Horizontal = true;
		[SerializeField]
		private bool m_Vertical = true;
		[SerializeField]
		private RectTransform m_Viewport;
		[SerializeField]
		private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		[NonSerialized]
		private bool m_Dragging;
		[NonSerialized]
		private Vector2 m_Velocity;

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		public bool horizontal
		{
			get { return m_Horizontal; }
			set { m_Horizontal = value; }
		}

		public bool vertical
		{
			get { return m_Vertical; }
			set { m_Vertical = value; }
		}

		public ScrollRectEvent onValueChanged
		{
			get
			{
				if (m_OnValueChanged == null)
				{
					m_OnValueChanged = new ScrollRectEvent();
				}
				return m_OnValueChanged;
			}
			set { m_OnValueChanged = value; }
		}

		private RectTransform viewRect
		{
			get { return m_Viewport != null ? m_Viewport : transform as RectTransform; }
		}

		private static float Min(RectTransform rt, int axis)
		{
			Vector3 p = rt.position;
			Rect r = rt.rect;
			return axis == 0 ? p.x + r.x : p.y + r.y;
		}

		private static float Size(RectTransform rt, int axis)
		{
			Rect r = rt.rect;
			return axis == 0 ? r.width : r.height;
		}

		private float GetNormalizedPosition(int axis)
		{
			RectTransform view = viewRect;
			if (m_Content == null || view == null)
			{
				return 0;
			}
			float contentMin = Min(m_Content, axis);
			float viewMin = Min(view, axis);
			float hidden = Size(m_Content, axis) - Size(view, axis);
			if (hidden <= 0)
			{
				return (viewMin > contentMin) ? 1 : 0;
			}
			return (viewMin - contentMin) / hidden;
		}

		private void SetNormalizedPosition(float value, int axis)
		{
			RectTransform view = viewRect;
			if (m_Content == null || view == null)
			{
				return;
			}
			float hidden = Size(m_Content, axis) - Size(view, axis);
			float newContentMin = Min(view, axis) - value * hidden;
			float shift = newContentMin - Min(m_Content, axis);
			if (Mathf.Abs(shift) > 0.01f)
			{
				MoveContent(axis == 0 ? new Vector2(shift, 0) : new Vector2(0, shift));
				m_Velocity = axis == 0 ? new Vector2(0, m_Velocity.y) : new Vector2(m_Velocity.x, 0);
			}
		}

		private void MoveContent(Vector2 shift)
		{
			Vector3 p = m_Content.position;
			m_Content.position = new Vector3(p.x + shift.x, p.y + shift.y, p.z);
			// onValueChanged fires right away on every move here, so a single drag step can raise
			// it; Unity raises it from LateUpdate, at most once per frame.
			onValueChanged.Invoke(normalizedPosition);
		}

		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set
			{
				SetNormalizedPosition(value.x, 0);
				SetNormalizedPosition(value.y, 1);
			}
		}

		public float horizontalNormalizedPosition
		{
			get { return GetNormalizedPosition(0); }
			set { SetNormalizedPosition(value, 0); }
		}

		public float verticalNormalizedPosition
		{
			get { return GetNormalizedPosition(1); }
			set { SetNormalizedPosition(value, 1); }
		}

		public override bool IsActive()
		{
			return base.IsActive() && m_Content != null;
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData)
		{
			if (eventData == null || eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			m_Velocity = Vector2.zero;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData == null || eventData.button != PointerEventData.InputButton.Left || !IsActive())
			{
				return;
			}
			m_Dragging = true;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (eventData == null || eventData.button != PointerEventData.InputButton.Left || !IsActive())
			{
				return;
			}
			// The content moves by the raw pointer delta, with no clamp to the viewport, no
			// elastic pull-back and no inertia afterwards (m_Velocity is reset but never moves
			// anything), unlike Unity's default Elastic movement, which springs overshooting
			// content back.
			Vector2 d = eventData.delta;
			Vector2 shift = new Vector2(m_Horizontal ? d.x : 0, m_Vertical ? d.y : 0);
			if (shift.x != 0 || shift.y != 0)
			{
				MoveContent(shift);
			}
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			m_Dragging = false;
		}
	}
}
