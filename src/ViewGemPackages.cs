using System.Collections;
using System.Linq;
using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// The gems and packages shop full screen (GemPackagesControl). The control closes the view
	/// when it is destroyed or exited.
	/// </summary>
	public class ViewGemPackages : View {
		public GemPackagesControl gemPackagesPrefab;

		private GemPackagesControl _gemPackagesControl;
		private Coroutine _focus;

		protected override void OnViewShow() {
			_gemPackagesControl = Control.Clone<GemPackagesControl>(gemPackagesPrefab, false);
			WindowManager.instance.SetFullScreenWindow(_gemPackagesControl);
		}

		protected override void OnViewShutdown() {
			if (_gemPackagesControl != null) {
				GemPackagesControl control = _gemPackagesControl;
				_gemPackagesControl = null;
				if (WindowManager.instance.stacksManager.fullscreenStack.current == control) {
					WindowManager.instance.RemoveCurrentFullScreenWindow();
				}
			}
		}

		/// <summary>
		/// Scrolls the package list to the card at index. The cards are built by the control's
		/// Start, so the focus waits for them.
		/// </summary>
		public void FocusToGemIndex(int index) {
			if (_focus != null) {
				StopCoroutine(_focus);
			}
			_focus = StartCoroutine(FocusWhenReady(index));
		}

		private IEnumerator FocusWhenReady(int index) {
			// A few frames at most: the control starts, then its cards fill the list.
			for (int frame = 0; frame < 30; frame++) {
				GemPackageCardsControl cards = _gemPackagesControl != null ? _gemPackagesControl.GetComponentInChildren<GemPackageCardsControl>(true) : null;
				if (cards != null && cards.listView != null && cards.listView.ItemCount > index) {
					cards.listView.FocusOnItem(cards.listView.Items.ElementAt(index));
					break;
				}
				yield return null;
			}
			_focus = null;
		}
	}
}
