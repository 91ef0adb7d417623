using System;

namespace Bellanor
{
	/// <summary>
	/// One state of a Machine. The machine calls TransitionIn when the state is entered, Update
	/// once a frame while it is current, and TransitionOut when it is left (next is null when the
	/// machine stops). Update answers what happens next through a Result.
	/// </summary>
	public class State
	{
		/// <summary>
		/// What a state's Update asks of its machine: stay (Continue), end the machine (Stop) or
		/// move to another state (TransitionTo).
		/// </summary>
		public class Result
		{
			readonly State _next;
			readonly bool _stop;

			Result(State next, bool stop)
			{
				_next = next;
				_stop = stop;
			}

			public static readonly Result Continue = new Result(null, false);
			public static readonly Result Stop = new Result(null, true);

			public static Result TransitionTo(State next)
			{
				if (next == null)
					throw new ArgumentNullException("next");
				return new Result(next, false);
			}

			public static Result TransitionTo<T>() where T : State, new()
			{
				return new Result(new T(), false);
			}

			internal State next { get { return _next; } }
			internal bool stop { get { return _stop; } }
		}

		protected Machine _Machine;

		/// <summary>
		/// The machine running this state; set before TransitionIn. Subclasses hide it with a
		/// typed property (new QuesterResultMachine Machine).
		/// </summary>
		public Machine Machine { get { return _Machine; } }

		protected virtual void TransitionIn(State previous)
		{
		}

		protected virtual void TransitionOut(State next)
		{
		}

		protected virtual Result Update()
		{
			return Result.Continue;
		}

		protected Result TransitionTo<T>() where T : State, new()
		{
			return Result.TransitionTo<T>();
		}

		protected Result TransitionTo(State next)
		{
			return Result.TransitionTo(next);
		}

		internal void Attach(Machine machine)
		{
			_Machine = machine;
		}

		internal void DoTransitionIn(State previous)
		{
			TransitionIn(previous);
		}

		internal void DoTransitionOut(State next)
		{
			TransitionOut(next);
		}

		internal Result DoUpdate()
		{
			return Update() ?? Result.Continue;
		}

		public override string ToString()
		{
			Type type = GetType();
			return type.DeclaringType != null ? type.DeclaringType.Name + "." + type.Name : type.Name;
		}
	}
}
