// Stand-in for Unity's UnityEngine.UI.Scrollbar: a position from 0 to 1 (snapped to numberOfSteps when set),
// with onValueChanged fired on every real change.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	/// <summary>
	/// Unlike Unity's Scrollbar, there is no size, direction or handle, and pointer clicks or drags
	/// never change the value.
	/// </summary>
	public class Scrollbar : Selectable
	{
		[Serializable]
		public class ScrollEvent : UnityEvent<float>
		{
		}

		[SerializeField]
		private float m_Value;
		[SerializeField]
		private int m_NumberOfSteps = 0;
		[SerializeField]
		private ScrollEvent m_OnValueChanged = new ScrollEvent();

		public float value
		{
			get
			{
				float val = m_Value;
				if (m_NumberOfSteps > 1)
				{
					val = Mathf.Round(val * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
				}
				return val;
			}
			set { Set(value, true); }
		}

		public ScrollEvent onValueChanged
		{
			get
			{
				if (m_OnValueChanged == null)
				{
					m_OnValueChanged = new ScrollEvent();
				}
				return m_OnValueChanged;
			}
			set { m_OnValueChanged = value; }
		}

		private void Set(float input, bool sendCallback)
		{
			float currentValue = m_Value;
			m_Value = Mathf.Clamp01(input);
			if (currentValue == value)
			{
				return;
			}
			if (sendCallback)
			{
				onValueChanged.Invoke(value);
			}
		}
	}
}
