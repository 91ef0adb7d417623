// Stand-in for UnityEngine.Animator (Unity engine Mecanim animator). The animator controllers (state machines) are
// art that is not here: parameters are kept, Play sets the current state; without a controller no transition runs.
// A controller a view gives runs from its entry state while the object is active: a state leads on to its next
// state after its length, a trigger enters the state it names, and a state may set the object's active state.
// A state's events are its clips' animation events: methods called by name on the animator's object when it is entered.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		[NonSerialized]
		private Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
		private string m_StateName;
		private float m_StateStart;
		private float m_StateOffset;

		private static readonly List<Animator> s_Running = new List<Animator>();
		private RuntimeAnimatorController m_Controller;

		public Animator()
		{
			s_Running.Add(this);
		}

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; }
		}
		public float speed { get; set; } = 1f;
		public bool isInitialized { get { return runtimeAnimatorController != null; } }

		/// <summary>Unity's name hash: the CRC-32 of the UTF-8 name.</summary>
		public static int StringToHash(string name)
		{
			uint c = 0xFFFFFFFF;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
			{
				c ^= b;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
			}
			return (int)(c ^ 0xFFFFFFFF);
		}

		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id)
		{
			m_Parameters[id] = true;
			RuntimeAnimatorController.State s = m_Controller != null ? Array.Find(m_Controller.states, x => x.trigger != null && StringToHash(x.trigger) == id) : null;
			if (s != null)
			{
				m_Parameters[id] = false;
				Enter(s.name);
			}
		}

		private void Enter(string state)
		{
			Play(state);
			RuntimeAnimatorController.State s = m_Controller.Find(state);
			if (s != null && s.hasActive)
				gameObject.SetActive(s.active);
			if (s != null && s.events != null)
			{
				foreach (string e in s.events)
					gameObject.SendMessage(e);
			}
		}

		internal static void Reset()
		{
			s_Running.Clear();
		}

		/// <summary>Each frame: the running controllers start at their entry, and states past their length lead on.</summary>
		internal static void Tick()
		{
			foreach (Animator a in s_Running.ToArray())
			{
				if (a.m_Destroyed)
				{
					s_Running.Remove(a);
					continue;
				}
				if (a.m_Controller == null || a.m_Controller.states.Length == 0)
					continue;
				if (!a.isActiveAndEnabled || a.m_GameObject.m_IsAsset)
				{
					a.m_StateName = null;
					continue;
				}
				if (a.m_StateName == null)
				{
					// As in Unity, the object's scripts start before its first animation frame.
					if (!a.m_GameObject.m_Components.TrueForAll(c => !(c is MonoBehaviour mb) || mb.m_Started))
						continue;
					a.Enter(a.m_Controller.entry);
					continue;
				}
				RuntimeAnimatorController.State s = a.m_Controller.Find(a.m_StateName);
				if (s != null && s.next != null && (Time.time - a.m_StateStart) * a.speed >= s.length)
					a.Enter(s.next);
			}
		}
		public void ResetTrigger(string name) { m_Parameters[StringToHash(name)] = false; }
		public void ResetTrigger(int id) { m_Parameters[id] = false; }
		public void SetBool(string name, bool value) { m_Parameters[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { m_Parameters[id] = value; }
		public void SetFloat(string name, float value) { m_Parameters[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { m_Parameters[id] = value; }

		public void Play(string stateName)
		{
			Play(stateName, -1, float.NegativeInfinity);
		}

		public void Play(string stateName, int layer)
		{
			Play(stateName, layer, float.NegativeInfinity);
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			m_StateName = stateName;
			m_StateStart = Time.time;
			m_StateOffset = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
		}

		/// <summary>By hash: the state name is not known, only its hash is kept (0 replays the current state).</summary>
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			if (stateNameHash != 0 || m_StateName == null)
				m_StateName = "#" + stateNameHash;
			m_StateStart = Time.time;
			m_StateOffset = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
		}

		public void Play(int stateNameHash)
		{
			Play(stateNameHash, -1, float.NegativeInfinity);
		}

		/// <summary>The current state: the one last played (none: an empty state info).</summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (m_StateName == null)
				return new AnimatorStateInfo();
			return new AnimatorStateInfo(m_StateName, m_StateOffset + (Time.time - m_StateStart) * speed);
		}

		public bool IsInTransition(int layerIndex)
		{
			return false;
		}
	}

	public struct AnimatorStateInfo
	{
		private readonly string m_Name;
		private readonly float m_Time;

		internal AnimatorStateInfo(string name, float time)
		{
			m_Name = name;
			m_Time = time;
		}

		private int NameHash(string prefix)
		{
			if (m_Name == null)
				return 0;
			if (m_Name.StartsWith("#", StringComparison.Ordinal) && int.TryParse(m_Name.Substring(1), out int h))
				return h;
			return Animator.StringToHash(prefix + m_Name);
		}

		public bool IsName(string name)
		{
			if (m_Name == null || name == null)
				return false;
			int h = Animator.StringToHash(name);
			return name == m_Name || name == "Base Layer." + m_Name || h == NameHash("") || h == NameHash("Base Layer.");
		}

		public int fullPathHash { get { return NameHash("Base Layer."); } }
		/// <summary>A state without a clip has no length: it has run to its end (1) once entered.</summary>
		public float normalizedTime { get { return m_Name == null ? 0f : Math.Max(1f, m_Time); } }
	}
}
