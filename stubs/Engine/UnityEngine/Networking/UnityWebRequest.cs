// Stand-in for the UnityEngine.Networking namespace (Unity engine web requests): the code imports it and
// calls none of its members (the game loads with WWW), so only the UnityWebRequest class is here, empty.
namespace UnityEngine.Networking
{
	public class UnityWebRequest
	{
	}
}
