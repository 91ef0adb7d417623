/*
 * Keeps a list of elements and re-raises their changes as list events. Add, insert, remove, set
 * and clear each subscribe or unsubscribe an element's callback context and fire onChange once.
 * UpdateFrom rebuilds the list from server data inside a BeginUpdate/EndUpdate batch on the list's
 * own context. It matches NetworkObject elements to dictionaries or converts plain values, and
 * fires onChange only when the result differs or an element changed. Element changes pass through
 * _context, surface once as onChildChange, and are forwarded to ownerContext.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Bellanor
{
	/// <summary>
	/// An observable list. onChange fires when the list itself changes (elements added, removed,
	/// reordered) or when server data changes an element in place; onChildChange fires when an
	/// element's own fields change, once per batch of the list's context. UpdateFrom merges server
	/// data in place: elements comparable with the server dictionaries (IComparable against the
	/// raw dict) are matched by CompareTo, the others by position, so views holding an element
	/// keep a live object.
	/// </summary>
	public class FieldList<T> : Field, IList<T>
	{
		List<T> _list = new List<T>();
		CallbackContext _context;
		/// <summary>
		/// Set by any watched element's change, and reset at the start of each UpdateFrom. It lets
		/// a merge that kept the same elements still fire onChange when one of them was updated.
		/// </summary>
		bool _elementChanged;

		public event EventHandler<CallbackArg> onChildChange;

		public FieldList()
		{
			// The list subscribes to its own context, so every flushed batch of element changes
			// reaches OnContextChanges.
			_context = new CallbackContext(this);
			_context.onChanges += OnContextChanges;
		}

		/// <summary>
		/// Batches the element changes: between BeginUpdate and EndUpdate onChildChange fires once.
		/// </summary>
		public CallbackContext context { get { return _context; } }

		#region IList
		public T this[int index]
		{
			get { return _list[index]; }
			set
			{
				T old = _list[index];
				// Assigning an equal value fires nothing and keeps the current subscription.
				if (EqualityComparer<T>.Default.Equals(old, value))
					return;

				Unwatch(old);
				_list[index] = value;
				Watch(value);
				FireStructureChange();
			}
		}

		public int Count { get { return _list.Count; } }

		public bool IsReadOnly { get { return false; } }

		public void Add(T item)
		{
			_list.Add(item);
			Watch(item);
			FireStructureChange();
		}

		public void AddRange(IEnumerable<T> items)
		{
			// Fires one change for the whole range, and none when items is empty.
			bool changed = false;
			foreach (T item in items)
			{
				_list.Add(item);
				Watch(item);
				changed = true;
			}
			if (changed)
				FireStructureChange();
		}

		public void Insert(int index, T item)
		{
			_list.Insert(index, item);
			Watch(item);
			FireStructureChange();
		}

		public bool Remove(T item)
		{
			if (!_list.Remove(item))
				return false;

			Unwatch(item);
			FireStructureChange();
			return true;
		}

		public void RemoveAt(int index)
		{
			T item = _list[index];
			_list.RemoveAt(index);
			Unwatch(item);
			FireStructureChange();
		}

		public void Clear()
		{
			// Clearing an empty list fires nothing.
			if (_list.Count == 0)
				return;

			foreach (T item in _list)
				Unwatch(item);
			_list.Clear();
			FireStructureChange();
		}

		public bool Contains(T item)
		{
			return _list.Contains(item);
		}

		public int IndexOf(T item)
		{
			return _list.IndexOf(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			_list.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Returns the List's struct enumerator, so a foreach over a FieldList&lt;T&gt; variable
		/// does not allocate.
		/// </summary>
		public List<T>.Enumerator GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _list.GetEnumerator();
		}
		#endregion

		#region Server data
		public override bool TrySetValue(object value)
		{
			// Null clears the list. A value that is not an IList is rejected with false and leaves
			// the list untouched.
			if (value == null)
			{
				Clear();
				return true;
			}

			var list = value as IList;
			if (list == null)
				return false;

			UpdateFrom(list);
			return true;
		}

		public override object GetValue()
		{
			return this;
		}

		public void UpdateFrom(List<object> data)
		{
			UpdateFrom((IList)data);
		}

		void UpdateFrom(IList data)
		{
			if (data == null)
			{
				Clear();
				return;
			}

			// Element UpdateFrom calls raise changes during the merge; the batch gathers them
			// until EndUpdate in finally. EndUpdate runs even if merging throws.
			_context.BeginUpdate();
			_elementChanged = false;
			try
			{
				var merged = new List<T>(data.Count);
				if (typeof(NetworkObject).IsAssignableFrom(typeof(T)))
					MergeObjects(data, merged);
				else
					MergeValues(data, merged);

				bool structureChanged = merged.Count != _list.Count;
				for (int i = 0; !structureChanged && i < merged.Count; ++i)
				{
					// Both reference and Equals identity count as the same, so value lists that
					// convert to equal values do not count as changed.
					if (!ReferenceEquals(merged[i], _list[i]) && !EqualityComparer<T>.Default.Equals(merged[i], _list[i]))
						structureChanged = true;
				}

				if (structureChanged)
				{
					// Elements dropped by the merge stop being watched, and new ones start being
					// watched. Those kept in both lists keep their single subscription.
					foreach (T item in _list)
					{
						if (!merged.Contains(item))
							Unwatch(item);
					}
					foreach (T item in merged)
					{
						if (!_list.Contains(item))
							Watch(item);
					}
					_list = merged;
				}
				if (structureChanged || _elementChanged)
					FireStructureChange();
			}
			finally
			{
				_context.EndUpdate();
			}
		}

		void MergeObjects(IList data, List<T> merged)
		{
			// A copy of the current elements, so each old element can match at most one
			// dictionary.
			var unmatched = new List<T>(_list);
			bool comparable = typeof(IComparable).IsAssignableFrom(typeof(T));

			for (int i = 0; i < data.Count; ++i)
			{
				var dict = data[i] as Dictionary<string, object>;
				// Entries that are not dictionaries are skipped, so merged can end up shorter than
				// data.
				if (dict == null)
					continue;

				T element = default(T);
				bool found = false;
				if (comparable)
				{
					for (int j = 0; j < unmatched.Count; ++j)
					{
						if (SameElement(unmatched[j], dict))
						{
							element = unmatched[j];
							unmatched.RemoveAt(j);
							found = true;
							break;
						}
					}
				}
				else if (i < _list.Count)
				{
					element = _list[i];
					found = true;
				}

				if (!found)
					element = (T)Activator.CreateInstance(typeof(T));

				(element as NetworkObject).UpdateFrom(dict);
				merged.Add(element);
			}
		}

		static bool SameElement(T element, Dictionary<string, object> dict)
		{
			return ((IComparable)element).CompareTo(dict) == 0;
		}

		void MergeValues(IList data, List<T> merged)
		{
			for (int i = 0; i < data.Count; ++i)
			{
				object converted;
				// Entries that cannot be converted to T are dropped.
				if (NetworkObject.TryConvert(data[i], typeof(T), out converted))
					merged.Add((T)converted);
			}
		}
		#endregion

		#region Notifications
		void Watch(T item)
		{
			var obj = item as NetworkObject;
			if (obj != null)
				obj.callbackContext.onChanges += OnElementChanges;
		}

		void Unwatch(T item)
		{
			var obj = item as NetworkObject;
			if (obj != null)
				obj.callbackContext.onChanges -= OnElementChanges;
		}

		void OnElementChanges(object sender, CallbackArgs e)
		{
			_elementChanged = true;
			// The change goes into the list's own context rather than straight to listeners, which
			// is what lets a batch fold many element changes into one onChildChange.
			_context.Add(new CallbackArg(CallbackArg.Trigger.OnChildChange));
		}

		void OnContextChanges(object sender, CallbackArgs e)
		{
			// Listeners see this list as the changed field. The same args are then forwarded to
			// the owning context when there is one.
			e.field = this;
			Utils.Fire(onChildChange, this, (CallbackArg)e);

			if (ownerContext != null)
				ownerContext.Add(e);
		}

		void FireStructureChange()
		{
			Fire(new CallbackArg(TriggerOnChange));
		}
		#endregion
	}
}
