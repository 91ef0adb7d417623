/*
 * Snaps a horizontal ScrollRect to whole pages. A drag start cancels any glide in progress. A drag
 * end picks the page nearest the current normalized position. Update then eases the content toward
 * that page each frame until it is close enough to land exactly.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bellanor {
	/// <summary>
	/// Page-snapping carousel over a horizontal ScrollRect: when a drag ends, the content glides
	/// to the nearest page (one page per child of the content). OnEndDrag(null) just snaps.
	/// </summary>
	public class ListViewScroller : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
		public ScrollRect scrollRect;
		public float snapSpeed = 10f;

		bool _dragging;
		bool _snapping;
		float _target;

		public int currentPage { get; private set; }

		/// <summary>
		/// Only children with activeSelf true count as pages, so hidden children are skipped. The
		/// count is 0 when there is no ScrollRect or content.
		/// </summary>
		int pageCount {
			get {
				if (scrollRect == null || scrollRect.content == null) {
					return 0;
				}

				int count = 0;
				foreach (Transform child in scrollRect.content) {
					if (child.gameObject.activeSelf) {
						count++;
					}
				}

				return count;
			}
		}

		public void OnBeginDrag(PointerEventData eventData) {
			_dragging = true;
			_snapping = false;
		}

		public void OnDrag(PointerEventData eventData) {
		}

		public void OnEndDrag(PointerEventData eventData) {
			_dragging = false;

			int pages = pageCount;
			// With fewer than two pages there is no position to choose between, so the page resets
			// to 0 and any glide stops.
			if (scrollRect == null || pages < 2) {
				currentPage = 0;
				_snapping = false;
				return;
			}

			float position = Mathf.Clamp01(scrollRect.horizontalNormalizedPosition);
			// Example with 4 pages at position 0.4: 0.4 × 3 = 1.2, which rounds to page 1, so the
			// target is 1/3.
			currentPage = Mathf.Clamp(Mathf.RoundToInt(position * (pages - 1)), 0, pages - 1);
			_target = (float)currentPage / (pages - 1);
			_snapping = true;
		}

		void Update() {
			if (!_snapping || _dragging || scrollRect == null) {
				return;
			}

			float position = scrollRect.horizontalNormalizedPosition;
			// Each frame covers a fraction of the remaining gap. At snapSpeed 10 and 60 frames per
			// second that fraction is about 0.17, and it caps at 1 on long frames so the glide
			// never overshoots.
			position = Mathf.Lerp(position, _target, Mathf.Clamp01(Time.deltaTime * snapSpeed));
			if (Mathf.Abs(position - _target) < 0.001f) {
				position = _target;
				_snapping = false;
			}

			scrollRect.horizontalNormalizedPosition = position;
		}
	}
}
