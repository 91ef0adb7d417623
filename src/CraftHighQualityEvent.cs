/*
 * Shows the exceptional-craft popup as a sequential event. Init looks up the inventory item by uid
 * and moves the game machine into a state that logs analytics, opens the popup and waits until it
 * is closed.
 */
using UnityEngine;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class CraftHighQualityEvent : SequentialNetworkEvent
	{
		[NetworkEventAttributeAlias("uid")]
		public string uid;
		[NetworkEventAttributeAlias("qual")]
		public long quality;
		[NetworkEventAttributeAlias("slot")]
		public long slotIndex;

		public CraftHighQualityEvent()
		{
		}
		
		protected override void Init ()
		{
			base.Init ();
			InventoryItem item = Game.instance.user.FindInventoryItemByUid(uid);
			gameMachine.TransitionTo(new HighQualityEventState(item, quality, slotIndex));
		}
		
		/// <summary>
		/// The state stays active until the popup's close callback sets _exitPopup; after that,
		/// Update returns Stop.
		/// </summary>
		public class HighQualityEventState : State
		{
			bool _exitPopup;
			InventoryItem _ii;
			long _quality;
			long _slotIndex;
			ExceptionnalCraftPopupControl _popupControl;
			
			public HighQualityEventState(InventoryItem ii, long quality, long slotIndex)
			{
				_ii = ii;
				_quality = quality;
				_slotIndex = slotIndex;
			}
			
			protected override void TransitionIn (State previous)
			{
				base.TransitionIn (previous);
				// The key joins the item data's uid and the quality; for example, quality 3 gives
				// "Item:Crafted:Quality:<uid>:3".
				Analytics.LogEvent(string.Format("{0}:{1}:{2}", "Item:Crafted:Quality", _ii.itemData.uid, _quality));
				
				_popupControl = Control.Clone(WindowManager.instance.PopupsControls.ExceptionnalCraftPopupControl);
				_popupControl.Init(_ii, _quality, _slotIndex, delegate {
					_exitPopup = true;
				});
				WindowManager.instance.SetPopupWindow(_popupControl, true, false);
			}
			
			protected override Result Update ()
			{
				if (_exitPopup)
					return Result.Stop;
				return Result.Continue;
			}
			
			protected override void TransitionOut (State next)
			{
				base.TransitionOut (next);
			}
		}
	}
}
