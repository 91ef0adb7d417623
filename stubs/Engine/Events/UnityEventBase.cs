// Stand-in for Unity's UnityEngine.Events.UnityEventBase: the runtime listener list shared by every UnityEvent.
// As in Unity, runtime listeners are not serialized (a cloned object gets an event without them), an Invoke
// works on a snapshot (listeners added or removed while it runs take effect from the next Invoke), and a
// listener's exception stops the remaining calls of that Invoke. Persistent calls (the inspector's, given by a view)
// are serialized, so a clone keeps them, pointed at the clone; they run before the runtime listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized]
		private List<Delegate> _calls;
		[NonSerialized]
		private Delegate[] _snapshot;
		private List<PersistentCall> _persistentCalls;

		[Serializable]
		private sealed class PersistentCall
		{
			public Object target;
			public string method;
			public object arg;
		}

		internal void AddPersistentCall(Object target, string method, object arg)
		{
			if (_persistentCalls == null)
			{
				_persistentCalls = new List<PersistentCall>();
			}
			_persistentCalls.Add(new PersistentCall { target = target, method = method, arg = arg });
		}

		/// <summary>Calls the persistent calls: the target's method by name, with the call's argument if it takes one.</summary>
		protected void InvokePersistent()
		{
			if (_persistentCalls == null)
			{
				return;
			}
			foreach (PersistentCall call in _persistentCalls.ToArray())
			{
				if (call.target == null)
				{
					continue;
				}
				MethodInfo m = null;
				for (Type t = call.target.GetType(); t != null && m == null; t = t.BaseType)
				{
					foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (candidate.Name == call.method && candidate.GetParameters().Length == (call.arg != null ? 1 : 0))
						{
							m = candidate;
						}
					}
				}
				if (m == null)
				{
					throw new MissingMethodException(call.target.GetType().Name, call.method);
				}
				object[] args = null;
				if (call.arg != null)
				{
					Type p = m.GetParameters()[0].ParameterType;
					args = new[] { p.IsEnum ? Enum.Parse(p, call.arg.ToString()) : p.IsInstanceOfType(call.arg) ? call.arg : Convert.ChangeType(call.arg, p, System.Globalization.CultureInfo.InvariantCulture) };
				}
				try
				{
					m.Invoke(call.target, args);
				}
				catch (TargetInvocationException e)
				{
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
		}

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
