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

		public bool isPlaying
		{
			get
			{
				if (m_Playing && !m_Loop && Time.time - m_StartTime >= m_Duration)
					m_Playing = false;
				return m_Playing && !m_Paused;
			}
		}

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
