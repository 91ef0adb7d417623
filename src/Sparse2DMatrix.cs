/*
 * Stores cells as a dictionary of rows, each row a dictionary of columns. A row is created on its
 * first write and dropped when its last cell is removed. _count tracks set cells across all rows,
 * so Count needs no walk.
 */
using System.Collections.Generic;

namespace Bellanor.SparseCollections
{
	/// <summary>
	/// A sparse 2D table: only the cells that were set exist. Reading a missing cell gives the
	/// default value (null for references).
	/// </summary>
	public class Sparse2DMatrix<TKey1, TKey2, TValue>
	{
		readonly Dictionary<TKey1, Dictionary<TKey2, TValue>> _rows = new Dictionary<TKey1, Dictionary<TKey2, TValue>>();
		int _count;

		public TValue this[TKey1 key1, TKey2 key2]
		{
			get
			{
				Dictionary<TKey2, TValue> row;
				TValue value;
				if (_rows.TryGetValue(key1, out row) && row.TryGetValue(key2, out value))
				{
					return value;
				}
				return default(TValue);
			}
			set
			{
				Dictionary<TKey2, TValue> row;
				if (!_rows.TryGetValue(key1, out row))
				{
					row = new Dictionary<TKey2, TValue>();
					_rows[key1] = row;
				}
				// A cell is counted only when it is new, so overwriting it keeps Count unchanged.
				// Writing the default value still counts as a set cell.
				if (!row.ContainsKey(key2))
				{
					_count++;
				}
				row[key2] = value;
			}
		}

		public int Count
		{
			get { return _count; }
		}

		public bool ContainsKey(TKey1 key1, TKey2 key2)
		{
			Dictionary<TKey2, TValue> row;
			return _rows.TryGetValue(key1, out row) && row.ContainsKey(key2);
		}

		public bool TryGetValue(TKey1 key1, TKey2 key2, out TValue value)
		{
			Dictionary<TKey2, TValue> row;
			if (_rows.TryGetValue(key1, out row))
			{
				return row.TryGetValue(key2, out value);
			}
			value = default(TValue);
			return false;
		}

		public bool Remove(TKey1 key1, TKey2 key2)
		{
			Dictionary<TKey2, TValue> row;
			if (_rows.TryGetValue(key1, out row) && row.Remove(key2))
			{
				_count--;
				// Dropping the emptied row keeps rows from piling up with no cells after many
				// removals.
				if (row.Count == 0)
				{
					_rows.Remove(key1);
				}
				return true;
			}
			return false;
		}

		public void Clear()
		{
			// Reset together so Count cannot drift from the cells actually held.
			_rows.Clear();
			_count = 0;
		}

		/// <summary>
		/// Every set cell's value.
		/// </summary>
		public IEnumerable<TValue> Values
		{
			get
			{
				foreach (Dictionary<TKey2, TValue> row in _rows.Values)
				{
					// Yields row by row in dictionary order, which is not defined, so callers must
					// not rely on any ordering.
					foreach (TValue value in row.Values)
					{
						yield return value;
					}
				}
			}
		}
	}
}
