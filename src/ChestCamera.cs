using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// Marks the camera that films the chest scene; the chest screen hands it to its states.
	/// </summary>
	public class ChestCamera : MonoBehaviour
	{
	}
}
