using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// A controller with the option to display when it is being selected (e.g. a specific tower)
	/// It is ok if the widget doesn't implement the <see cref="OnSelectedChange"/> method
	/// </summary>
	public abstract class SelectableObjectControl : ObjectControl {
		[SerializeField] protected bool _selected;

		/// <summary>
		/// The extra hook here is just to make it simpler to add special logics from outside the widget.
		/// This enables adding new functionality at runtime without having to modify the widget class.
		/// </summary>
		public System.Action onSelectedChange; 

		public bool selected {
			get { 
				return _selected;
			}

			set { 
				// No equality check here: assigning the same value still fires the hook,
				// OnSelectedChange and a full UpdateUI.
				_selected = value;
				if (onSelectedChange != null) {
					onSelectedChange();
				}

				OnSelectedChange();
				UpdateUI();
			}
		}

		protected virtual void OnSelectedChange() { }
	}
}
