using System;
using System.Collections.Generic;

namespace Bellanor
{
	/// <summary>
	/// The game's per-frame update list, run by Game.Update: server events first, then the state
	/// machines, then the UI. Within a priority, updates run in the order they were registered.
	/// Registering or unregistering from inside an update is safe: an update removed during the
	/// pass does not run again, and one added during the pass runs from the next frame.
	/// </summary>
	public class Scheduler
	{
		public enum Priority
		{
			ServerEvent,
			Fsm,
			Ui
		}

		class Entry
		{
			public Action action;
			public Priority priority;
			public bool removed;
		}

		List<Entry> _entries = new List<Entry>();

		/// <summary>
		/// An action already registered is not added twice.
		/// </summary>
		public void RegisterUpdate(Action action, Priority priority)
		{
			if (action == null || Find(action) >= 0)
				return;

			Entry entry = new Entry { action = action, priority = priority };
			int index = _entries.Count;
			while (index > 0 && _entries[index - 1].priority > priority)
				index--;
			_entries.Insert(index, entry);
		}

		public void UnregisterUpdate(Action action)
		{
			int index = Find(action);
			if (index < 0)
				return;
			_entries[index].removed = true;
			_entries.RemoveAt(index);
		}

		public void UnregisterAll()
		{
			foreach (Entry entry in _entries)
				entry.removed = true;
			_entries.Clear();
		}

		public void Update()
		{
			// The pass walks a copy, so the list may change under it.
			Entry[] pass = _entries.ToArray();
			for (int i = 0; i < pass.Length; i++)
			{
				if (!pass[i].removed)
					pass[i].action();
			}
		}

		int Find(Action action)
		{
			if (action == null)
				return -1;
			for (int i = 0; i < _entries.Count; i++)
			{
				if (_entries[i].action == action)
					return i;
			}
			return -1;
		}
	}
}
