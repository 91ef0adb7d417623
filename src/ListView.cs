/*
 * Keeps the items and their controls in two parallel lists, always inserted, removed and reordered
 * together, with each control's sibling index matching its position. Controls are cloned from
 * itemPrefab into content, or into this control itself when content is null. Selection is held as
 * the selected data object. ApplySelection pushes it to every selectable control, and a selection
 * hook on each control reports taps back. The _updatingSelection guard keeps programmatic changes
 * from echoing back as user selections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor {
	/// <summary>
	/// A scrolled list of item controls, one per data object: each item is a pooled clone of
	/// itemPrefab with data set to the object. A selectable item that is selected deselects the
	/// others and becomes SelectedObject.
	/// </summary>
	public class ListView : Control {
		[SerializeField]
		ObjectControl _itemPrefab;

		public RectTransform content;
		public ScrollRect scrollRect;

		List<object> _items = new List<object>();
		List<ObjectControl> _controls = new List<ObjectControl>();
		/// <summary>
		/// The delegate stored per control, so Unhook can remove the very instance that Hook added.
		/// </summary>
		Dictionary<ObjectControl, Action> _selectionHooks = new Dictionary<ObjectControl, Action>();
		object _selectedObject;
		bool _updatingSelection;

		public event Action onObjectSelected;

		public ObjectControl itemPrefab {
			get { return _itemPrefab; }
			set { _itemPrefab = value; }
		}

		public IEnumerable<object> Items {
			// A copy, so callers can enumerate while the list is being changed.
			get { return new List<object>(_items); }
		}

		public int ItemCount {
			get { return _items.Count; }
		}

		public object SelectedObject {
			get { return _selectedObject; }
			set {
				// Only a different object updates the controls and fires onObjectSelected.
				if (_selectedObject == value) {
					return;
				}

				_selectedObject = value;
				ApplySelection();
				FireSelected();
			}
		}

		RectTransform itemRoot {
			get { return content != null ? content : rectTransform; }
		}

		protected override void Shutdown() {
			DeleteAll();

			base.Shutdown();
		}

		public void AddItem(object item) {
			InsertItem(item, _items.Count);
		}

		public void InsertItem(object item, int index) {
			// Out-of-range indexes are clamped: inserting at 10 into 3 items appends at 3.
			index = Mathf.Clamp(index, 0, _items.Count);

			ObjectControl control = CreateItemControl();

			_items.Insert(index, item);
			_controls.Insert(index, control);
			control.transform.SetSiblingIndex(index);

			control.data = item;
			// The control's selected state is set before its hook is attached, matching the
			// current selection.
			SetSelected(control, item != null && item == _selectedObject);
			Hook(control);
		}

		public void DeleteItem(object item) {
			int index = _items.IndexOf(item);
			if (index < 0) {
				return;
			}

			RemoveAt(index);

			// Removing the selected item clears the selection without firing onObjectSelected.
			if (_selectedObject == item) {
				_selectedObject = null;
			}
		}

		public void DeleteAll() {
			for (int i = _items.Count - 1; i >= 0; i--) {
				RemoveAt(i);
			}

			_selectedObject = null;
		}

		public bool HasItem(Func<object, bool> predicate) {
			foreach (object item in _items) {
				if (predicate(item)) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Shows data instead of the current items, re-using the item controls in place. The
		/// selection is kept when asked and its object is still in data.
		/// </summary>
		public void SwapData(List<object> data, bool keepSelection = true) {
			if (data == null) {
				data = new List<object>();
			}

			// Surplus items are removed from the end. The remaining controls then get the new data
			// in place, and any missing ones are appended.
			while (_items.Count > data.Count) {
				RemoveAt(_items.Count - 1);
			}

			for (int i = 0; i < data.Count; i++) {
				if (i < _items.Count) {
					_items[i] = data[i];
					_controls[i].data = data[i];
				} else {
					AddItem(data[i]);
				}
			}

			// The selection survives only when it is asked for and its object is still present.
			// ApplySelection then brings every control into line.
			if (!keepSelection || !_items.Contains(_selectedObject)) {
				_selectedObject = null;
			}

			ApplySelection();
		}

		public void SortItems(Comparison<object> comparison) {
			List<KeyValuePair<object, ObjectControl>> pairs = new List<KeyValuePair<object, ObjectControl>>();
			for (int i = 0; i < _items.Count; i++) {
				pairs.Add(new KeyValuePair<object, ObjectControl>(_items[i], _controls[i]));
			}

			// A stable sort, so equal items keep their order.
			List<KeyValuePair<object, ObjectControl>> sorted = new List<KeyValuePair<object, ObjectControl>>();
			foreach (KeyValuePair<object, ObjectControl> pair in pairs) {
				int at = sorted.Count;
				// An insertion sort: each pair moves back only past items strictly greater than
				// it. Sorting [b1, a, b2] gives [a, b1, b2]. The cost grows with the square of the
				// count.
				while (at > 0 && comparison(sorted[at - 1].Key, pair.Key) > 0) {
					at--;
				}
				sorted.Insert(at, pair);
			}

			_items.Clear();
			_controls.Clear();
			for (int i = 0; i < sorted.Count; i++) {
				_items.Add(sorted[i].Key);
				_controls.Add(sorted[i].Value);
				// Sibling indexes are reset so the on-screen order follows the sorted lists.
				sorted[i].Value.transform.SetSiblingIndex(i);
			}
		}

		/// <summary>
		/// Scrolls so that the item is in view.
		/// </summary>
		public void FocusOnItem(object item) {
			int index = _items.IndexOf(item);
			// Fewer than two items would divide by zero below, so nothing scrolls.
			if (index < 0 || scrollRect == null || _items.Count < 2) {
				return;
			}

			// With 5 items, index 1 maps to 0.25. Vertically this becomes 0.75, since a normalized
			// position of 1 is the top.
			float position = (float)index / (_items.Count - 1);
			if (scrollRect.horizontal) {
				scrollRect.horizontalNormalizedPosition = position;
			}

			if (scrollRect.vertical) {
				scrollRect.verticalNormalizedPosition = 1f - position;
			}
		}

		/// <summary>
		/// Refreshes every item control from its data.
		/// </summary>
		public void UpdateList() {
			foreach (ObjectControl control in _controls) {
				if (control != null) {
					control.UpdateUI();
				}
			}
		}

		public void DisableScroll() {
			if (scrollRect != null) {
				scrollRect.horizontal = false;
				scrollRect.vertical = false;
				scrollRect.enabled = false;
			}
		}

		ObjectControl CreateItemControl() {
			ObjectControl control = Control.Clone(_itemPrefab, true);
			control.SetParent(itemRoot);
			control.transform.localScale = Vector3.one;

			return control;
		}

		void RemoveAt(int index) {
			ObjectControl control = _controls[index];
			// Both lists shrink before the control is destroyed, so indexes stay paired even if
			// destroying it raises callbacks.
			_items.RemoveAt(index);
			_controls.RemoveAt(index);

			if (control != null) {
				Unhook(control);
				Control.Destroy(control);
			}
		}

		void Hook(ObjectControl control) {
			SelectableObjectControl selectable = control as SelectableObjectControl;
			if (selectable == null) {
				return;
			}

			Action hook = () => OnItemSelectedChange(selectable);
			_selectionHooks[control] = hook;
			selectable.onSelectedChange += hook;
		}

		void Unhook(ObjectControl control) {
			Action hook;
			if (_selectionHooks.TryGetValue(control, out hook)) {
				_selectionHooks.Remove(control);
				SelectableObjectControl selectable = control as SelectableObjectControl;
				if (selectable != null) {
					selectable.onSelectedChange -= hook;
				}
			}
		}

		void OnItemSelectedChange(SelectableObjectControl control) {
			// Ignores changes made through SetSelected, which sets this guard.
			if (_updatingSelection) {
				return;
			}

			int index = _controls.IndexOf(control);
			if (index < 0) {
				return;
			}

			object item = _items[index];

			if (control.selected) {
				// Selecting the selected item again (a second tap on its card) is a selection too.
				if (_selectedObject != item) {
					_selectedObject = item;
					ApplySelection();
				}
				// onObjectSelected fires on every user selection, including a repeat on the
				// selected item. A deselect fires only when it clears the current selection.
				FireSelected();
			} else if (_selectedObject == item) {
				_selectedObject = null;
				FireSelected();
			}
		}

		void ApplySelection() {
			for (int i = 0; i < _controls.Count; i++) {
				SetSelected(_controls[i], _items[i] != null && _items[i] == _selectedObject);
			}
		}

		void SetSelected(ObjectControl control, bool selected) {
			SelectableObjectControl selectable = control as SelectableObjectControl;
			if (selectable == null || selectable.selected == selected) {
				return;
			}

			// The finally block makes sure the guard is cleared even if the control's selected
			// setter throws.
			_updatingSelection = true;
			try {
				selectable.selected = selected;
			} finally {
				_updatingSelection = false;
			}
		}

		void FireSelected() {
			if (onObjectSelected != null) {
				onObjectSelected();
			}
		}
	}
}
