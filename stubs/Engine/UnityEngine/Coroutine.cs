// Stand-in for UnityEngine.Coroutine and the yield instructions (WaitForSeconds, WaitForEndOfFrame...).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		/// <summary>What the routine waits for: null (next frame), a WaitForSeconds, WaitForEndOfFrame, Coroutine...</summary>
		internal object m_Wait;
		internal int m_WaitFrame;
		internal bool m_WaitInEnd;
		internal float m_WaitUntil;

		internal Coroutine()
		{
		}

		internal void Stop()
		{
			m_Done = true;
			m_Stack.Clear();
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// This starts out finished, so a coroutine that yields one goes on at its next check;
		/// Unity's AsyncOperation reports isDone only once its work is over.
		/// </summary>
		internal bool m_IsDone = true;

		public bool isDone { get { return m_IsDone; } }
	}
}
