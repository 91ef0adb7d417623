// Stand-in for the UnityEngine.Scripting namespace (Unity engine code-stripping hint; nothing is stripped
// here): the code imports it and uses none of it, so only PreserveAttribute is here.
using System;

namespace UnityEngine.Scripting
{
	public class PreserveAttribute : Attribute
	{
	}
}
