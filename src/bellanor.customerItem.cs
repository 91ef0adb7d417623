/*
 * Pairs an inventory item proxy with the hero holding it and a PvP-slot flag, all fixed at
 * construction and exposed read-only.
 */
using UnityEngine;

namespace Bellanor
{
	public class CustomerItem
	{
		private InventoryItemProxy _iip;
		private Customer _hero;
		private bool _isPvP;
		
		public CustomerItem(InventoryItemProxy iip, Customer hero, bool isPvP)
		{
			_iip = iip;
			_hero = hero;
			_isPvP = isPvP;
		}

		public InventoryItemProxy iip
		{
			get
			{
				return _iip;
			}
		}

		public Customer hero
		{
			get
			{
				return _hero;
			}
		}

		public bool isInPvpSlot
		{
			get
			{
				return _isPvP;
			}
		}
	}
}
