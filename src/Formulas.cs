using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// Scene object Game.Init finds and exposes as Game.formulas; the game's formulas themselves
	/// live with the data they read (Module, Quest, Worker...).
	/// </summary>
	public class Formulas : MonoBehaviour
	{
	}
}
