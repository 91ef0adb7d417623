// Stand-in for UnityEngine.Scripting.PreserveAttribute (Unity engine code-stripping hint; nothing is stripped here).
using System;

namespace UnityEngine.Scripting
{
	[AttributeUsage(AttributeTargets.All, Inherited = false)]
	public class PreserveAttribute : Attribute
	{
	}
}
