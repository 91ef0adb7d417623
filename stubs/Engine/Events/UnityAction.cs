// Stand-in for Unity's UnityEngine.Events.UnityAction delegates (no argument or one).
namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
}
