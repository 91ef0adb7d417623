// Stand-in for UnityEngine.Object (Unity engine base object): destroyed objects compare equal to null,
// Destroy waits for the end of the frame, Instantiate clones whole hierarchies.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized]
		private int m_InstanceID;
		[NonSerialized]
		internal bool m_Destroyed;
		[NonSerialized]
		private string m_Name;

		private static int s_NextInstanceID;

		public Object()
		{
			m_InstanceID = --s_NextInstanceID;
		}

		/// <summary>For objects made without their constructor (SerializedFields.New).</summary>
		internal void AssignInstanceID()
		{
			if (m_InstanceID == 0)
				m_InstanceID = --s_NextInstanceID;
		}

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			return m_Name ?? "";
		}

		internal virtual void SetName(string value)
		{
			m_Name = value;
		}

		public override int GetHashCode()
		{
			return m_InstanceID;
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null && !(other is Object))
				return false;
			return CompareBaseObjects(this, o);
		}

		public override string ToString()
		{
			return GetName() + " (" + GetType().FullName + ")";
		}

		private static bool CompareBaseObjects(Object a, Object b)
		{
			bool aNull = (object)a == null || a.m_Destroyed;
			bool bNull = (object)b == null || b.m_Destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator ==(Object x, Object y)
		{
			return CompareBaseObjects(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !CompareBaseObjects(x, y);
		}

		public static implicit operator bool(Object exists)
		{
			return (object)exists != null && !exists.m_Destroyed;
		}

		// ---- Destroy ----

		/// <summary>Destroys the object at the end of the current frame (after t seconds if given).</summary>
		public static void Destroy(Object obj, float t)
		{
			if ((object)obj == null)
				return;
			EngineLoop.QueueDestroy(obj, t);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void DestroyImmediate(Object obj)
		{
			if ((object)obj == null)
				return;
			EngineLoop.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			// There is one scene and no scene loading: everything survives.
		}

		// ---- Instantiate ----

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Clone(original, null, false, position, rotation);
		}

		// ---- Find ----

		/// <summary>The first component of the type on an active GameObject of the scene (assets are not searched).</summary>
		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in EngineLoop.FindObjects(type))
				return o;
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in EngineLoop.FindObjects(typeof(T)))
				list.Add((T)o);
			return list.ToArray();
		}
	}
}
