using System;

namespace Bellanor
{
	/// <summary>
	/// A state machine. TransitionTo may be called at any time: before the first Update, from a
	/// state's TransitionIn, TransitionOut or Update, from event handlers. It queues the one
	/// pending transition (the last request wins) and starts the machine. Update applies what is
	/// pending (the old state's TransitionOut, then the new state's TransitionIn, and again while
	/// TransitionIn asks for more), runs the current state's Update and applies its Result the
	/// same way. A request made inside Update waits for that Update to return. Stop (or
	/// Result.Stop) leaves the current state and fires onStop; from outside an Update it is done
	/// at once.
	/// </summary>
	public class Machine : Disposable
	{
		public class EventArgs : System.EventArgs
		{
			public EventArgs(Machine machine)
			{
				this.machine = machine;
			}

			public Machine machine { get; private set; }
		}

		/// <summary>
		/// Bounds a chain of transitions requested from TransitionIn, which would otherwise loop
		/// for ever.
		/// </summary>
		const int MAX_CHAINED_TRANSITIONS = 64;

		string _name;
		public string name { get { return _name; } }

		public bool logEnable = false;

		bool _started = false;
		public bool started { get { return _started; } }

		State _state = null;
		public State state { get { return _state; } }

		State _pending = null;
		bool _stopRequested = false;
		int _busy = 0;

		public event EventHandler<EventArgs> onStop;

		/// <summary>
		/// Speed factor for the animations the states play; subclasses scale it.
		/// </summary>
		public virtual float animationSpeed { get { return 1f; } }

		public Machine(string name)
		{
			_name = name;
		}

		public void TransitionTo(State next)
		{
			if (next == null)
				throw new ArgumentNullException("next");
			if (disposed)
				return;

			_pending = next;
			_stopRequested = false;
			_started = true;
		}

		public void TransitionTo<T>() where T : State, new()
		{
			TransitionTo(new T());
		}

		public void Update()
		{
			if (!_started || _busy > 0)
				return;

			_busy++;
			try
			{
				ApplyPending();
				if (_state != null && _started)
				{
					State.Result result = _state.DoUpdate();
					if (result.stop)
					{
						_pending = null;
						_stopRequested = true;
					}
					else if (result.next != null)
					{
						_pending = result.next;
						_stopRequested = false;
					}
					ApplyPending();
				}
			}
			finally
			{
				_busy--;
			}
		}

		public void Stop()
		{
			_pending = null;
			if (!_started)
				return;

			if (_busy > 0)
			{
				_stopRequested = true;
				return;
			}

			_busy++;
			try
			{
				DoStop();
				// TransitionOut or an onStop handler may have queued a new start; it waits for
				// the next Update.
			}
			finally
			{
				_busy--;
			}
		}

		public bool InIn<T>() where T : State
		{
			return _state is T;
		}

		public T GetState<T>() where T : State
		{
			return _state as T;
		}

		void ApplyPending()
		{
			int chained = 0;
			while (_pending != null || _stopRequested)
			{
				if (++chained > MAX_CHAINED_TRANSITIONS)
				{
					Debug.LogError(string.Format("Machine {0}: more than {1} chained transitions, last to {2}", _name, MAX_CHAINED_TRANSITIONS, _pending));
					_pending = null;
					_stopRequested = false;
					return;
				}

				if (_stopRequested)
				{
					// TransitionOut or an onStop handler may start the machine again.
					DoStop();
					continue;
				}

				State next = _pending;
				_pending = null;
				State previous = _state;
				if (logEnable)
					Logger.Log(LogCategory.Game, "Machine {0}: {1} -> {2}", _name, previous, next);

				if (previous != null)
					previous.DoTransitionOut(next);
				next.Attach(this);
				_state = next;
				next.DoTransitionIn(previous);
			}
		}

		void DoStop()
		{
			_stopRequested = false;
			_pending = null;
			State previous = _state;
			if (logEnable)
				Logger.Log(LogCategory.Game, "Machine {0}: {1} -> stop", _name, previous);

			_state = null;
			_started = false;
			if (previous != null)
				previous.DoTransitionOut(null);
			Utils.Fire(onStop, this, new EventArgs(this));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Stop();
				onStop = null;
			}
			base.Dispose(disposing);
		}
	}
}
