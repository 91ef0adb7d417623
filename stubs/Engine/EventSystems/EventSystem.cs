// Stand-in for Unity's UnityEngine.EventSystems.EventSystem: the scene's UI input switch and the keeper of the
// selected object. `current` is the first enabled EventSystem, as in Unity; disabling it stops UI input
// (the host's taps and typing are refused while every EventSystem in the scene is disabled).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();
		private static readonly List<EventSystem> s_AllEventSystems = new List<EventSystem>();

		[System.NonSerialized]
		private GameObject m_CurrentSelected;
		[System.NonSerialized]
		private bool m_SelectionGuard;
		[System.NonSerialized]
		private BaseEventData m_DummyData;

		public int pixelDragThreshold { get; set; } = 5;

		public static EventSystem current
		{
			get
			{
				s_EventSystems.RemoveAll(e => e == null);
				return s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
			}
			set
			{
				int index = s_EventSystems.IndexOf(value);
				if (index >= 0)
				{
					s_EventSystems.RemoveAt(index);
					s_EventSystems.Insert(0, value);
				}
			}
		}

		/// <summary>True when the scene holds an EventSystem but none is enabled: UI input is off.</summary>
		internal static bool inputBlocked
		{
			get
			{
				s_AllEventSystems.RemoveAll(e => e == null);
				return s_AllEventSystems.Count > 0 && current == null;
			}
		}

		public GameObject currentSelectedGameObject
		{
			get { return m_CurrentSelected; }
		}

		private BaseEventData baseEventDataCache
		{
			get
			{
				if (m_DummyData == null)
				{
					m_DummyData = new BaseEventData(this);
				}
				return m_DummyData;
			}
		}

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (m_SelectionGuard)
			{
				Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
				return;
			}

			m_SelectionGuard = true;
			if (selected == m_CurrentSelected)
			{
				m_SelectionGuard = false;
				return;
			}

			ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
			m_CurrentSelected = selected;
			ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
			m_SelectionGuard = false;
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, baseEventDataCache);
		}

		protected override void Awake()
		{
			base.Awake();
			s_AllEventSystems.Add(this);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			s_EventSystems.Add(this);
		}

		protected override void OnDisable()
		{
			s_EventSystems.Remove(this);
			base.OnDisable();
		}

		protected override void OnDestroy()
		{
			s_AllEventSystems.Remove(this);
			base.OnDestroy();
		}

		public override string ToString()
		{
			return "Selected: " + currentSelectedGameObject;
		}
	}
}
