// Stands in for the Particle Playground plug-in (ParticlePlayground: PlaygroundC manager,
// PlaygroundParticlesC emitters, their manipulators and events). It draws nothing and emits no
// particle, so no particle event ever fires; it keeps the emitters' settings and, as the plug-in does,
// a manager object that groups the emitters under its transform.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ParticlePlayground
{
	/// <summary>The Playground manager; the first emitter enabled makes one when the scene has none.</summary>
	public class PlaygroundC : MonoBehaviour
	{
		public static PlaygroundC reference;
		public static Transform referenceTransform;

		/// <summary>Emitters without a parent are put under the manager.</summary>
		public bool autoGroup = true;

		void Awake()
		{
			if (reference == null)
			{
				reference = this;
				referenceTransform = transform;
			}
		}

		void OnDestroy()
		{
			if (reference == this)
			{
				reference = null;
				referenceTransform = null;
			}
		}

		internal static PlaygroundC Manager()
		{
			if (reference == null)
			{
				PlaygroundC found = FindObjectOfType<PlaygroundC>();
				if (found == null)
				{
					found = new GameObject("Playground Manager").AddComponent<PlaygroundC>();
				}
				reference = found;
				referenceTransform = found.transform;
			}
			return reference;
		}

		/// <summary>
		/// The emitter's event of that number. A blank emitter has every event asked for: missing ones
		/// are added empty.
		/// </summary>
		public static PlaygroundEventC GetEvent(int eventNumber, PlaygroundParticlesC playgroundParticles)
		{
			if (eventNumber < 0)
			{
				return null;
			}
			while (playgroundParticles.events.Count <= eventNumber)
			{
				playgroundParticles.events.Add(new PlaygroundEventC());
			}
			return playgroundParticles.events[eventNumber];
		}
	}

	/// <summary>A particle emitter; it emits nothing here.</summary>
	public class PlaygroundParticlesC : MonoBehaviour
	{
		public int particleCount;

		/// <summary>
		/// Objects that pull or push the particles; a blank emitter comes with one, as the game's
		/// effects all have (they set manipulator 0's target).
		/// </summary>
		public List<ManipulatorObjectC> manipulators = new List<ManipulatorObjectC> { new ManipulatorObjectC() };

		public List<PlaygroundEventC> events = new List<PlaygroundEventC>();

		void OnEnable()
		{
			PlaygroundC manager = PlaygroundC.Manager();
			if (manager.autoGroup && transform.parent == null)
			{
				transform.parent = PlaygroundC.referenceTransform;
			}
		}
	}

	[Serializable]
	public class ManipulatorObjectC
	{
		public PlaygroundTransformC transform = new PlaygroundTransformC();
	}

	[Serializable]
	public class PlaygroundTransformC
	{
		public Transform transform;
	}

	public delegate void OnPlaygroundParticle(PlaygroundEventParticle particle);

	[Serializable]
	public class PlaygroundEventC
	{
		[field: NonSerialized]
		public event OnPlaygroundParticle particleEvent;
	}

	/// <summary>The particle an event reports (none is ever emitted here).</summary>
	public class PlaygroundEventParticle
	{
	}
}
