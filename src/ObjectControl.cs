using UnityEngine;
using UnityEngine.UI;

namespace Bellanor {
	/// <summary>
	/// Widget control must have a _data and onUpdateUI assigned.
	/// The control is updated when _data is changed.
	/// </summary>
	public abstract class ObjectControl : Control {
		protected object _data;

		public System.Action onUpdateUI; // extra hook to update UI when UpdateUI is called

		protected abstract void OnUpdateUI(); // Fill in this method to update your widget based on _data.

		public bool isSilentUpdate { get; set; }

		public virtual object data {
			get { 
				return _data;
			}

			set {
				// Reference comparison: assigning the same object again does nothing, so mutating
				// the current data in place needs a manual UpdateUI call.
				if (_data != value) {
					var old = _data;
					_data = value;
					OnDataChanged(old, _data); // Giving widget a change to do stuff when data changed.
					// isSilentUpdate suppresses only one refresh; it is cleared after every actual
					// change, so set it again before each silent assignment.
					if (!isSilentUpdate) {
						UpdateUI();
					}

					isSilentUpdate = false;
				}
			}
		}

		protected virtual void OnDataChanged(object oldValue, object newValue) { }
		/// <summary>
		/// Manaully call to trigger an update. This can be called during the middle of object initialization process.
		/// </summary>
		public void UpdateUI() {
			OnUpdateUI();
			if (onUpdateUI != null) {
				onUpdateUI();
			}
		}
	}
}
