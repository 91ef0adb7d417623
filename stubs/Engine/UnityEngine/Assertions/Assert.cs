// Stand-in for the UnityEngine.Assertions namespace (Unity engine assertions): the code imports it and
// calls none of its members, so only the Assert class is here, empty.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
