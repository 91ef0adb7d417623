// Stand-in for UnityEngine.Shader (Unity engine shader). Shader.Find gives the (blank) shader of that name.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		private Shader()
		{
		}

		internal static void ResetCache()
		{
			s_Shaders.Clear();
		}

		/// <summary>The shader of that name (the same object each time); shaders are not compiled here, so any name exists.</summary>
		public static Shader Find(string name)
		{
			if (name == null)
				return null;
			if (!s_Shaders.TryGetValue(name, out Shader s) || s == null)
			{
				s = new Shader();
				s.name = name;
				s_Shaders[name] = s;
			}
			return s;
		}
	}
}
