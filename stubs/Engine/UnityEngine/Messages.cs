// Stand-in for the Unity engine's message dispatch: script methods (Awake, Start, Update...) found by name,
// private or public, anywhere in the class chain; the most-derived declaration wins; lookups cached per type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

		/// <summary>The method to call for a message with argCount arguments (0 or 1); a 1-argument message
		/// may be received by a method without parameters, as in Unity.</summary>
		internal static MethodInfo Find(Type type, string name, int argCount)
		{
			var key = (type, name, argCount);
			if (s_Cache.TryGetValue(key, out MethodInfo found))
				return found;
			found = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
						continue;
					int n = m.GetParameters().Length;
					if (n == argCount)
					{
						found = m;
						break;
					}
					if (n == 0 && found == null)
						found = m;
				}
				if (found != null && found.GetParameters().Length == argCount)
					break;
				if (found != null)
					break;
			}
			s_Cache[key] = found;
			return found;
		}

		/// <summary>Calls the message; an IEnumerator result is started as a coroutine (as Unity does for Start).
		/// An exception is logged and swallowed, as Unity does. Returns whether a receiver existed.</summary>
		internal static bool Send(MonoBehaviour target, string name, object arg = null, bool hasArg = false)
		{
			MethodInfo m = Find(target.GetType(), name, hasArg || arg != null ? 1 : 0);
			if (m == null)
				return false;
			object result = Invoke(target, m, arg);
			if (result is IEnumerator routine && !target.m_Destroyed && target.gameObject != null && target.gameObject.activeInHierarchy)
				EngineLoop.StartCoroutine(target, routine, name);
			return true;
		}

		/// <summary>Awake/OnEnable of a ScriptableObject made by CreateInstance.</summary>
		internal static void SendScriptable(ScriptableObject target, string name)
		{
			MethodInfo m = Find(target.GetType(), name, 0);
			if (m != null)
				Invoke(target, m, null);
		}

		private static object Invoke(object target, MethodInfo m, object arg)
		{
			object[] args = m.GetParameters().Length == 1 ? new object[] { arg } : null;
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				EngineLoop.ReportException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				EngineLoop.ReportException(e);
			}
			return null;
		}
	}
}
