// Stand-in for Unity's UnityEngine.UI.Toggle: an on/off Selectable; a click flips isOn (when active and
// interactable) and onValueChanged fires on every real change.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField]
		private bool m_IsOn;
		[SerializeField]
		private ToggleEvent m_OnValueChanged = new ToggleEvent();

		public ToggleEvent onValueChanged
		{
			get
			{
				if (m_OnValueChanged == null)
				{
					m_OnValueChanged = new ToggleEvent();
				}
				return m_OnValueChanged;
			}
			set { m_OnValueChanged = value; }
		}

		public bool isOn
		{
			get { return m_IsOn; }
			set { Set(value, true); }
		}

		/// <summary>
		/// There is no ToggleGroup or checkmark graphic: unlike Unity, a change here never turns a
		/// sibling toggle off and shows or hides nothing.
		/// </summary>
		private void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value)
			{
				return;
			}
			m_IsOn = value;
			if (sendCallback)
			{
				onValueChanged.Invoke(m_IsOn);
			}
		}

		private void InternalToggle()
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			isOn = !isOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			InternalToggle();
		}
	}
}
