// Stand-in for UnityEngine.Animation, AnimationState and AnimationClip (Unity engine legacy animation). Nothing is
// animated: a state's time runs with the game clock, so a clip plays for its length (a missing/blank clip has length 0
// and finishes at once) and code waiting on isPlaying goes on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		private float m_Length;

		public AnimationClip()
		{
		}

		public float length { get { return m_Length; } }
		public WrapMode wrapMode { get; set; }
	}

	public sealed class AnimationState
	{
		internal Animation m_Owner;
		private AnimationClip m_Clip;
		private string m_Name;
		private bool m_Enabled;
		private float m_Time;
		private float m_AnchorTime;
		private float m_Speed = 1f;

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			m_Owner = owner;
			m_Clip = clip;
			m_Name = name;
			weight = 1f;
		}

		public AnimationClip clip { get { return m_Clip; } internal set { m_Clip = value; } }
		public string name { get { return m_Name; } set { m_Name = value; } }
		public float length { get { return m_Clip != null ? m_Clip.length : 0f; } }
		public float weight { get; set; }
		public WrapMode wrapMode { get; set; }
		public int layer { get; set; }

		public bool enabled
		{
			get
			{
				Update();
				return m_Enabled;
			}
			set
			{
				m_Time = time;
				m_AnchorTime = Time.time;
				m_Enabled = value;
			}
		}

		/// <summary>Seconds into the clip; runs with the game clock while the state is enabled.</summary>
		public float time
		{
			get
			{
				if (!m_Enabled)
					return m_Time;
				return m_Time + (Time.time - m_AnchorTime) * m_Speed;
			}
			set
			{
				m_Time = value;
				m_AnchorTime = Time.time;
			}
		}

		public float speed
		{
			get { return m_Speed; }
			set
			{
				m_Time = time;
				m_AnchorTime = Time.time;
				m_Speed = value;
			}
		}

		/// <summary>time / length; 1 for a clip of no length that has run.</summary>
		public float normalizedTime
		{
			get
			{
				float l = length;
				if (l <= 0f)
					return m_Enabled || m_Time > 0f ? 1f : 0f;
				return time / l;
			}
			set { time = value * length; }
		}

		internal bool Loops
		{
			get
			{
				WrapMode w = wrapMode != WrapMode.Default ? wrapMode : m_Clip != null && m_Clip.wrapMode != WrapMode.Default ? m_Clip.wrapMode : m_Owner.wrapMode;
				return w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever;
			}
		}

		/// <summary>A state that reached its end stops (unless it loops), as Unity's do.</summary>
		internal void Update()
		{
			if (!m_Enabled || Loops)
				return;
			float t = m_Time + (Time.time - m_AnchorTime) * m_Speed;
			float l = length;
			if ((m_Speed >= 0f && t >= l) || (m_Speed < 0f && t <= 0f))
			{
				m_Enabled = false;
				m_Time = m_Speed >= 0f ? l : 0f;
				m_AnchorTime = Time.time;
			}
		}

		internal void Start()
		{
			m_Enabled = true;
			m_AnchorTime = Time.time;
			if (m_Speed >= 0f && m_Time >= length)
				m_Time = 0f;
			Update();
		}

		internal void Stop()
		{
			m_Enabled = false;
			m_Time = 0f;
			m_AnchorTime = Time.time;
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		[NonSerialized]
		private List<AnimationState> m_States = new List<AnimationState>();
		private AnimationClip m_Clip;
		private List<AnimationClip> m_Clips = new List<AnimationClip>();
		private List<string> m_ClipNames = new List<string>();
		public WrapMode wrapMode { get; set; }

		private List<AnimationState> States()
		{
			// States are rebuilt from the clip list on a clone (the list itself is not copied).
			if (m_States.Count == 0 && m_ClipNames.Count > 0)
			{
				for (int i = 0; i < m_Clips.Count; i++)
					m_States.Add(new AnimationState(this, m_Clips[i], m_ClipNames[i]));
			}
			return m_States;
		}

		private AnimationState Find(string name)
		{
			foreach (AnimationState s in States())
			{
				if (s.name == name)
					return s;
			}
			return null;
		}

		/// <summary>The state of that name; a name without clip gets a state with no clip (length 0), so code
		/// setting its speed or time goes on.</summary>
		public AnimationState this[string name]
		{
			get
			{
				AnimationState s = Find(name);
				if (s == null && name != null)
				{
					s = new AnimationState(this, null, name);
					States().Add(s);
				}
				return s;
			}
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in States())
				{
					if (s.enabled)
						return true;
				}
				return false;
			}
		}

		public bool Play()
		{
			return Play(PlayMode.StopSameLayer);
		}

		public bool Play(PlayMode mode)
		{
			if (m_Clip == null)
				return false;
			return Play(m_Clip.name, mode);
		}

		public bool Play(string animation)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		/// <summary>Plays the named clip; false (and nothing plays) when there is no clip of that name, as Unity.</summary>
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState s = Find(animation);
			if (s == null || (s.clip == null && (m_Clip == null || m_Clip.name != animation)))
			{
				if (s == null && m_Clip != null && m_Clip.name == animation)
					s = AddState(m_Clip, animation);
				if (s == null || s.clip == null)
					return false;
			}
			foreach (AnimationState other in States())
			{
				if (other != s && (mode == PlayMode.StopAll || other.layer == s.layer))
					other.Stop();
			}
			s.Start();
			return true;
		}

		public AnimationState PlayQueued(string animation)
		{
			return PlayQueued(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer);
		}

		/// <summary>Plays at once (PlayNow) or after the playing clips (CompleteOthers: their remaining time is skipped
		/// into the new state's start, so the total time is the same).</summary>
		public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode)
		{
			AnimationState s = Find(animation);
			if (s == null || s.clip == null)
				return null;
			float wait = 0f;
			if (queue == QueueMode.CompleteOthers)
			{
				foreach (AnimationState other in States())
				{
					if (other != s && other.enabled && other.speed > 0f)
						wait = Math.Max(wait, (other.length - other.time) / other.speed);
				}
			}
			Play(animation, mode);
			s.time = -wait * s.speed;
			return s;
		}

		public void Blend(string animation)
		{
			Blend(animation, 1f, 0.3f);
		}

		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState s = Find(animation);
			if (s == null || s.clip == null)
				return;
			s.weight = targetWeight;
			if (!s.enabled)
				s.Start();
		}

		public void Stop()
		{
			foreach (AnimationState s in States())
				s.Stop();
		}

		public void Stop(string name)
		{
			AnimationState s = Find(name);
			if (s != null)
				s.Stop();
		}

		private AnimationState AddState(AnimationClip clip, string name)
		{
			AnimationState s = new AnimationState(this, clip, name);
			States().Add(s);
			m_Clips.Add(clip);
			m_ClipNames.Add(name);
			return s;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null)
			{
				Debug.LogError("AddClip: clip is null");
				return;
			}
			RemoveClip(newName);
			AddState(clip, newName);
		}

		public void RemoveClip(string clipName)
		{
			States().RemoveAll(s => s.name == clipName);
			for (int i = m_ClipNames.Count - 1; i >= 0; i--)
			{
				if (m_ClipNames[i] == clipName)
				{
					m_ClipNames.RemoveAt(i);
					m_Clips.RemoveAt(i);
				}
			}
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState s = Find(name);
			return s != null ? s.clip : null;
		}

		public IEnumerator GetEnumerator()
		{
			return States().ToArray().GetEnumerator();
		}
	}
}
