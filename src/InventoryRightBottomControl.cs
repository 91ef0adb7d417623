/*
 * Exposes a craft button and craft-time label for assignment in Unity.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class InventoryRightBottomControl : Control
	{
		#region Fields

		public Button craftButton;
		public Text craftTime;

		#endregion
	}
}
