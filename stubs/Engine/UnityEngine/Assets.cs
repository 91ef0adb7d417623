// Stand-in for small UnityEngine asset types: TextAsset, Font, Mesh, RuntimeAnimatorController.
using System;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private byte[] m_Bytes;

		public TextAsset()
			: this(new byte[0])
		{
		}

		/// <summary>A text asset holding these bytes (how the stand-in's loaders make one from a data file).</summary>
		public TextAsset(byte[] bytes)
		{
			m_Bytes = bytes ?? new byte[0];
		}

		public byte[] bytes { get { return m_Bytes; } }
		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }

		public override string ToString()
		{
			return text;
		}
	}

	public sealed class Font : Object
	{
		public Font()
		{
		}
	}

	public sealed class Mesh : Object
	{
		private Vector3[] m_Vertices = new Vector3[0];
		private Vector2[] m_Uv = new Vector2[0];
		private int[] m_Triangles = new int[0];
		private Vector3[] m_Normals = new Vector3[0];
		private Bounds m_Bounds;

		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
		public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
		public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = (int[])(value ?? new int[0]).Clone(); } }
		public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); } }

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				m_Bounds = new Bounds();
				return;
			}
			Vector3 min = m_Vertices[0], max = m_Vertices[0];
			foreach (Vector3 v in m_Vertices)
			{
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
			m_Bounds = new Bounds((min + max) * 0.5f, max - min);
		}
	}

	/// <summary>An animator controller (art, here as far as a view gives it): the state entered first, and states that
	/// lead on to the next after their length, are entered by a trigger from any state, and may switch the object's
	/// active state (an animated IsActive).</summary>
	public class RuntimeAnimatorController : Object
	{
		[Serializable]
		public class State
		{
			public string name;
			public float length;
			public string next;
			public string trigger;
			public bool hasActive;
			public bool active;
			public string[] events;
		}

		public string entry;
		public State[] states = new State[0];

		internal State Find(string name)
		{
			return Array.Find(states, s => s.name == name);
		}
	}
}
