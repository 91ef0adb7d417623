// Stand-in for UnityEngine.Networking (Unity engine web requests): only the URL escaping helpers; the game loads with WWW.
using System;

namespace UnityEngine.Networking
{
	public partial class UnityWebRequest
	{
		public static string EscapeURL(string s)
		{
			return s == null ? null : Uri.EscapeDataString(s);
		}

		public static string UnEscapeURL(string s)
		{
			return s == null ? null : Uri.UnescapeDataString(s);
		}
	}
}
