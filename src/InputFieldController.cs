using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bellanor {
	/// <summary>
	/// An InputField that reports when it gains and loses the focus.
	/// </summary>
	public class InputFieldController : InputField {
		public event Action onSelect;
		public event Action onDeselect;

		/// <summary>
		/// Hides the native keyboard's own edit box on mobile.
		/// </summary>
		public bool hideInput {
			get { return shouldHideMobileInput; }
			set { shouldHideMobileInput = value; }
		}

		public override void OnSelect(BaseEventData eventData) {
			base.OnSelect(eventData);

			if (onSelect != null) {
				onSelect();
			}
		}

		public override void OnDeselect(BaseEventData eventData) {
			base.OnDeselect(eventData);

			if (onDeselect != null) {
				onDeselect();
			}
		}
	}
}
