using System;
using System.Collections.Generic;

namespace Bellanor
{
	/// <summary>
	/// Routes executed server events to listeners by event class. Listeners of a class run in
	/// priority order (High first), then in the order they were added. Dispatch works on a
	/// snapshot, so a listener may add or remove listeners (itself included) while it runs.
	/// </summary>
	public class NetworkEventDispatcher
	{
		public class EventArgs : System.EventArgs
		{
			public INetworkEvent evt { get; private set; }

			public EventArgs(INetworkEvent evt)
			{
				this.evt = evt;
			}
		}

		public enum Priority
		{
			High,
			Normal,
			Low
		}

		class Listener
		{
			public EventHandler<EventArgs> handler;
			public Priority priority;
		}

		Dictionary<Type, List<Listener>> _listeners = new Dictionary<Type, List<Listener>>();

		public void AddListener<T>(EventHandler<EventArgs> handler, Priority priority = Priority.Normal) where T : INetworkEvent
		{
			if (handler == null)
				return;

			List<Listener> list;
			if (!_listeners.TryGetValue(typeof(T), out list))
			{
				list = new List<Listener>();
				_listeners.Add(typeof(T), list);
			}

			// Inserted after the last listener of the same or a higher priority.
			int index = list.Count;
			while (index > 0 && list[index - 1].priority > priority)
				--index;
			list.Insert(index, new Listener { handler = handler, priority = priority });
		}

		/// <summary>
		/// Removes one registration of the handler (the last one added).
		/// </summary>
		public void RemoveListener<T>(EventHandler<EventArgs> handler) where T : INetworkEvent
		{
			List<Listener> list;
			if (handler == null || !_listeners.TryGetValue(typeof(T), out list))
				return;

			for (int i = list.Count - 1; i >= 0; --i)
			{
				if (list[i].handler == handler)
				{
					list.RemoveAt(i);
					break;
				}
			}
		}

		public void RemoveAllListeners()
		{
			_listeners.Clear();
		}

		/// <summary>
		/// Listeners of the event's own class run first, then those of its base classes
		/// (a listener of NetworkEvent hears every event). A listener removed during the dispatch
		/// is not called after its removal.
		/// </summary>
		public void Dispatch(INetworkEvent evt)
		{
			if (evt == null)
				return;

			var snapshot = new List<Listener>();
			for (Type t = evt.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				List<Listener> list;
				if (_listeners.TryGetValue(t, out list))
					snapshot.AddRange(list);
			}

			if (snapshot.Count == 0)
				return;

			var args = new EventArgs(evt);
			foreach (Listener listener in snapshot)
			{
				if (!IsRegistered(listener))
					continue;

				listener.handler(this, args);
			}
		}

		bool IsRegistered(Listener listener)
		{
			foreach (var list in _listeners.Values)
			{
				if (list.Contains(listener))
					return true;
			}
			return false;
		}
	}
}
