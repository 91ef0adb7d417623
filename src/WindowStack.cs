/*
 * Keeps a stack of controls where only the top one is active. Push hides the top and adds the new
 * control, and Pop destroys the top and reactivates the one beneath.
 */
using System.Collections;
using System.Collections.Generic;

namespace Bellanor {
	public class WindowStack : Control {
		Stack<Control> _stack = new Stack<Control>();
		public System.Action onPush;
		public System.Action onPop;

		public Control current {
			get {
				return _stack.Count > 0 ? _stack.Peek() : null;
			}
		}

		public void Push(Control control) {
			if (current != null) {
				current.gameObject.SetActive(false);
			}

			// A null control still hides the previous top, so no window stays visible.
			if (control != null) {
				AddChild(control);
				_stack.Push(control);

				Utils.Fire(onPush);
			}
		}

		public void Pop() {
			if (current != null) {
				
				Destroy(_stack.Pop());

				Utils.Fire(onPop);
			}

			if (current != null) {
				current.gameObject.SetActive(true);
			}
		}

		public void PopAll() {
			while (current != null) {
				Pop();
			}
		}
	}
}
