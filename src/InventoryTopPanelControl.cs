/*
 * Exposes inventory filters, plus and trash buttons and an inventory label as public Control
 * references.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class InventoryTopPanelControl : Control
	{
		#region Fields

		public InventoryFiltersControl filters;
		public Button plusButton;
		public Button trashButton;
		public Text inventoryText;

		#endregion
	}
}
