using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// The talk with a shop visitor (VisitorDialogControl) as a popup. Set visitor before ViewShow.
	/// Closing the view ends the talk: the queued dialogs are sent as the control goes.
	/// </summary>
	public class ViewDialog : View {
		public VisitorDialogControl dialogPrefab;

		public Visitor visitor { get; set; }

		public VisitorDialogControl dialogControl { get; private set; }

		/// <summary>
		/// Set by the dialog control when it is being destroyed: its window is gone already.
		/// </summary>
		public bool hasBeenDestroyed { get; set; }

		protected override void OnViewShow() {
			dialogControl = Control.Clone<VisitorDialogControl>(dialogPrefab, false);
			dialogControl.view = this;
			dialogControl.visitor = visitor;
			WindowManager.instance.SetPopupWindow(dialogControl);
		}

		protected override void OnViewShutdown() {
			if (dialogControl != null) {
				VisitorDialogControl control = dialogControl;
				control.FlushCommandStack();
				if (!hasBeenDestroyed) {
					hasBeenDestroyed = true;
					WindowManager.instance.RemovePopupWindow(control);
				}
			}
		}
	}
}
