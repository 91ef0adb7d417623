// Stand-in for UnityEngine.MonoBehaviour (Unity engine script base): messages by name, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized]
		internal bool m_Awoken;
		[NonSerialized]
		internal bool m_EnableCalled;
		[NonSerialized]
		internal bool m_Started;
		[NonSerialized]
		internal int m_Order;
		[NonSerialized]
		internal bool m_HasCoroutines;

		// ---- coroutines ----

		/// <summary>Runs the routine up to its first yield now, then once a frame (after Update) as its yields say.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return EngineLoop.StartCoroutine(this, routine, null);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.m_Owner == this)
				routine.Stop();
		}

		public void StopAllCoroutines()
		{
			EngineLoop.StopCoroutines(this, c => true);
		}

		// ---- Invoke ----

		/// <summary>Calls the method by name after time seconds (game time).</summary>
		public void Invoke(string methodName, float time)
		{
			EngineLoop.AddInvoke(this, methodName, time, -1f);
		}
	}
}
