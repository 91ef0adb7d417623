// Stand-in for Unity's UnityEngine.EventSystems.AbstractEventData, BaseEventData and PointerEventData: the data
// handed to event handlers. The host's taps fill a PointerEventData the way Unity's input module does.
using System.Text;

namespace UnityEngine.EventSystems
{
	public abstract class AbstractEventData
	{
		/// <summary>
		/// Nothing in this stub ever sets m_Used. Unity's AbstractEventData also has Use() and a
		/// used property for marking an event as handled.
		/// </summary>
		protected bool m_Used;

		public virtual void Reset()
		{
			m_Used = false;
		}
	}

	public class BaseEventData : AbstractEventData
	{
		/// <summary>
		/// Stored but never read in this stub, while Unity's BaseEventData reads it for
		/// currentInputModule and selectedObject.
		/// </summary>
		private readonly EventSystem m_EventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			m_EventSystem = eventSystem;
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
			eligibleForClick = false;
			pointerId = -1;
			position = Vector2.zero;
			delta = Vector2.zero;
			pressPosition = Vector2.zero;
			clickTime = 0f;
			clickCount = 0;
			scrollDelta = Vector2.zero;
			useDragThreshold = true;
			dragging = false;
			button = InputButton.Left;
		}

		public GameObject pointerEnter { get; set; }
		public GameObject lastPress { get; private set; }
		public GameObject rawPointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
		public bool eligibleForClick { get; set; }
		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public float clickTime { get; set; }
		public int clickCount { get; set; }
		public Vector2 scrollDelta { get; set; }
		public bool useDragThreshold { get; set; }
		public bool dragging { get; set; }
		public InputButton button { get; set; }

		private GameObject m_PointerPress;

		public GameObject pointerPress
		{
			get { return m_PointerPress; }
			set
			{
				if (m_PointerPress == value)
				{
					return;
				}
				lastPress = m_PointerPress;
				m_PointerPress = value;
			}
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.AppendLine("<b>Position</b>: " + position);
			sb.AppendLine("<b>delta</b>: " + delta);
			sb.AppendLine("<b>eligibleForClick</b>: " + eligibleForClick);
			sb.AppendLine("<b>pointerEnter</b>: " + pointerEnter);
			sb.AppendLine("<b>pointerPress</b>: " + pointerPress);
			sb.AppendLine("<b>lastPointerPress</b>: " + lastPress);
			sb.AppendLine("<b>pointerDrag</b>: " + pointerDrag);
			return sb.ToString();
		}
	}
}
