// Stand-in for UnityEngine.Component (Unity engine base of everything attached to a GameObject).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized]
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }

		public Transform transform { get { return m_GameObject != null ? m_GameObject.m_Transform : null; } }

		internal override string GetName()
		{
			return m_GameObject != null ? m_GameObject.name : base.GetName();
		}

		internal override void SetName(string value)
		{
			if (m_GameObject != null)
				m_GameObject.name = value;
			else
				base.SetName(value);
		}

		public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return m_GameObject.GetComponentsInChildren(type, includeInactive); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }

		// ---- Unity 4 shortcuts. The art and prefabs are missing here, so a missing one is added blank. ----

		public Renderer renderer
		{
			get
			{
				// Unity 4's shortcut properties give null when nothing of that kind is attached,
				// but here a blank component is added instead: a ParticleSystemRenderer beside a
				// ParticleSystem, otherwise a SpriteRenderer when there is no MeshFilter,
				// otherwise a MeshRenderer. On a destroyed object nothing is added and null comes
				// back.
				Renderer r = m_GameObject.GetComponent<Renderer>();
				if (r == null && !m_GameObject.m_Destroyed)
				{
					if (m_GameObject.GetComponent<ParticleSystem>() != null)
						r = m_GameObject.AddComponent<ParticleSystemRenderer>();
					else if (m_GameObject.GetComponent<MeshFilter>() == null)
						r = m_GameObject.AddComponent<SpriteRenderer>();
					else
						r = m_GameObject.AddComponent<MeshRenderer>();
				}
				return r;
			}
		}

		public Animation animation
		{
			get
			{
				Animation a = m_GameObject.GetComponent<Animation>();
				if (a == null && !m_GameObject.m_Destroyed)
					a = m_GameObject.AddComponent<Animation>();
				return a;
			}
		}

		public ParticleSystem particleSystem
		{
			get
			{
				ParticleSystem p = m_GameObject.GetComponent<ParticleSystem>();
				if (p == null && !m_GameObject.m_Destroyed)
					p = m_GameObject.AddComponent<ParticleSystem>();
				return p;
			}
		}

		public Collider2D collider2D
		{
			get
			{
				Collider2D c = m_GameObject.GetComponent<Collider2D>();
				if (c == null && !m_GameObject.m_Destroyed)
					c = m_GameObject.AddComponent<BoxCollider2D>();
				return c;
			}
		}
	}
}
