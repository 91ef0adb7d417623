using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// Sits on an AI skeleton; BaseAI turns particlesFx on when the playing animation sends an
	/// event. It starts off.
	/// </summary>
	public class AiFx : MonoBehaviour
	{
		public GameObject particlesFx;

		private void Awake()
		{
			if (particlesFx != null)
			{
				particlesFx.SetActive(false);
			}
		}
	}
}
