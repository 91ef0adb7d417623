// Stand-in for UnityEngine.ScriptableObject (Unity engine data asset). CreateInstance gives serialized fields their
// plain defaults ("" strings, empty lists, new [Serializable] classes; references stay null, as Unity).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public ScriptableObject()
		{
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
				return null;
			ScriptableObject so = (ScriptableObject)SerializedFields.New(type);
			SerializedFields.FillPlain(so);
			Messages.SendScriptable(so, "Awake");
			Messages.SendScriptable(so, "OnEnable");
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}
	}
}
