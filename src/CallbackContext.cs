using System;
using System.Collections.Generic;

namespace Bellanor
{
	/// <summary>
	/// Collects the changes of one object. Outside an update every change is raised at once;
	/// between BeginUpdate and EndUpdate (nestable) they are kept and raised as one batch when the
	/// outermost EndUpdate runs, and only if anything changed.
	/// </summary>
	public class CallbackContext
	{
		public event EventHandler<CallbackArgs> onChanges;

		int _depth = 0;
		List<CallbackArg> _pending = new List<CallbackArg>();
		object _owner;

		public CallbackContext()
		{
		}

		public CallbackContext(object owner)
		{
			_owner = owner;
		}

		public void BeginUpdate()
		{
			++_depth;
		}

		public void EndUpdate()
		{
			Debug.Assert(_depth > 0, "CallbackContext.EndUpdate without BeginUpdate");
			if (_depth == 0)
				return;

			if (--_depth == 0)
				Flush();
		}

		public void Add(CallbackArg arg)
		{
			_pending.Add(arg);
			if (_depth == 0)
				Flush();
		}

		void Flush()
		{
			if (_pending.Count == 0)
				return;

			// The pending list is swapped out first, so a listener that changes the object again
			// starts a new batch instead of growing the one being raised.
			var batch = new CallbackArgs(_pending);
			_pending = new List<CallbackArg>();
			EventHandler<CallbackArgs> listeners = onChanges;
			if (listeners == null)
				return;
			// A listener that an earlier one removed during this batch (a list card released by a
			// refresh) is not called any more.
			foreach (EventHandler<CallbackArgs> listener in listeners.GetInvocationList())
			{
				EventHandler<CallbackArgs> current = onChanges;
				if (current != null && Array.IndexOf(current.GetInvocationList(), listener) >= 0)
					listener(_owner ?? this, batch);
			}
		}
	}
}
