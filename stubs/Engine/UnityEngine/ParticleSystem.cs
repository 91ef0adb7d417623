// Stand-in for UnityEngine.ParticleSystem (Unity engine particle effect). No particles are simulated: a played system
// is alive for its duration (0 for the blank placeholder: it ends at once) unless it loops.
using System;

namespace UnityEngine
{
	[RequireComponent(typeof(ParticleSystemRenderer))]
	public sealed class ParticleSystem : Component
	{
		private bool m_Playing;
		private bool m_Paused;
		private float m_StartTime;
		private float m_Duration;
		private bool m_Loop;

		public float duration { get { return m_Duration; } set { m_Duration = value; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool playOnAwake { get; set; } = true;
		public float playbackSpeed { get; set; } = 1f;
		public float startDelay { get; set; }
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public int maxParticles { get; set; } = 1000;
		public bool enableEmission { get; set; } = true;
		public float emissionRate { get; set; } = 10f;
		public int particleCount { get { return 0; } }

		public float time
		{
			get { return m_Playing ? Math.Min(Time.time - m_StartTime, m_Loop ? float.MaxValue : m_Duration) : 0f; }
			set { m_StartTime = Time.time - value; }
		}

		public bool isPlaying
		{
			get
			{
				if (m_Playing && !m_Loop && Time.time - m_StartTime >= m_Duration)
					m_Playing = false;
				return m_Playing && !m_Paused;
			}
		}

		public bool isPaused { get { return m_Paused; } }
		public bool isStopped { get { return !isPlaying && !m_Paused; } }

		private ParticleSystem[] Children(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem p in Children(withChildren))
			{
				if (!p.m_Paused)
					p.m_StartTime = Time.time;
				p.m_Playing = true;
				p.m_Paused = false;
			}
		}

		public void Stop()
		{
			Stop(true);
		}

		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem p in Children(withChildren))
			{
				p.m_Playing = false;
				p.m_Paused = false;
			}
		}

		public void Pause()
		{
			Pause(true);
		}

		public void Pause(bool withChildren)
		{
			foreach (ParticleSystem p in Children(withChildren))
				p.m_Paused = p.m_Playing;
		}

		public void Clear()
		{
		}

		public void Clear(bool withChildren)
		{
		}

		public void Simulate(float t)
		{
			m_Playing = true;
			m_StartTime = Time.time - t;
		}

		public void Emit(int count)
		{
		}

		public bool IsAlive()
		{
			return IsAlive(true);
		}

		public bool IsAlive(bool withChildren)
		{
			foreach (ParticleSystem p in Children(withChildren))
			{
				if (p.isPlaying || p.m_Paused)
					return true;
			}
			return false;
		}
	}
}
