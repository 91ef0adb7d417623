// Stand-in for Unity's UnityEngine.Events.UnityEventBase: the runtime listener list shared by every UnityEvent.
// As in Unity, runtime listeners are not serialized (a cloned object gets an event without them), an Invoke
// works on a snapshot (listeners added or removed while it runs take effect from the next Invoke), and a
// listener's exception stops the remaining calls of that Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized]
		private List<Delegate> _calls;
		[NonSerialized]
		private Delegate[] _snapshot;

		private List<Delegate> calls
		{
			get
			{
				if (_calls == null)
				{
					_calls = new List<Delegate>();
				}
				return _calls;
			}
		}

		protected void AddCall(Delegate call)
		{
			if (call == null)
			{
				throw new ArgumentNullException("call");
			}
			calls.Add(call);
			_snapshot = null;
		}

		protected void RemoveCall(Delegate call)
		{
			// Unity removes every registration of the same target and method.
			if (call == null || calls.RemoveAll(c => c.Equals(call)) == 0)
			{
				return;
			}
			_snapshot = null;
		}

		/// <summary>Removes all listeners added from code.</summary>
		public void RemoveAllListeners()
		{
			calls.Clear();
			_snapshot = null;
		}

		protected Delegate[] PrepareInvoke()
		{
			if (_snapshot == null)
			{
				_snapshot = calls.ToArray();
			}
			return _snapshot;
		}
	}
}
