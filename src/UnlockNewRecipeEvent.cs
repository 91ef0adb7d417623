/*
 * Unlocks a recipe for the player and announces it. Init finds the inventory item by uid. A new
 * item is built from the event data; an existing one is marked craftable. Init then stamps the
 * unlock time and moves the game machine into UnlockEventState. That state shows the unlock popup
 * unless a chest or roulette state is active. It stops after the popup's callback fires, or at
 * once when the popup is skipped.
 */
using System;

// Event for unlock new recipes for the player, it can lead to important state in the game flow
namespace Bellanor
{
	[NetworkEventMetaData]
	public class UnlockNewRecipeEvent : SequentialNetworkEvent
	{
		/** Auto-added by Codegen - START **/
		[NetworkEventAttributeAlias("uid")]
		public string uid;
		/** Auto-added by Codegen - END **/

		public UnlockNewRecipeEvent()
		{
		}

		protected override void Init()
		{
			base.Init ();
			InventoryItem item = Game.instance.user.FindInventoryItemByUid(uid);
			if (item == null)
			{
				item = new InventoryItem ();
				// The new item is built from the whole event data, so the event must carry the
				// item's fields as well as uid.
				item.UpdateFrom(this.data);
				Game.instance.user.Inventory.Add (item);
			}
			else
			{
				// An existing item keeps its data and only gains CanCraft.
				item.CanCraft.value = true;
			}
			// The unlock time is set for new and existing items alike, in milliseconds since the
			// epoch.
			item.UnlockDate.Set(Utils.MsSinceEpoch ());
			gameMachine.TransitionTo(new UnlockEventState(item));
		}

		public class UnlockEventState : State
		{
			private bool _exitPopup;
			private InventoryItem _ii;
			private RecipeUnlockPopupControl _recipePopupControl;

			public UnlockEventState(InventoryItem ii)
			{
				_ii = ii;
			}

			protected override void TransitionIn(State previous)
			{
				base.TransitionIn(previous);
				Analytics.LogEvent(String.Format("{0}:{1}", "Item:Unlocked", this._ii.Uid));

				// While StateChest or StateRoulette is active, no popup is shown and the state
				// ends on its first Update.
				if (!Game.instance.gameMachine.InIn<StateChest>() && !Game.instance.gameMachine.InIn<StateRoulette>()) 
				{
					_recipePopupControl = Control.Clone<RecipeUnlockPopupControl> (WindowManager.instance.PopupsControls.RecipeUnlockPopupControl);
					_recipePopupControl.Init (_ii.itemData.name, _ii.itemData, () => { _exitPopup = true; });
					WindowManager.instance.SetFullScreenWindow (_recipePopupControl, false);
				}
				else 
				{
					_exitPopup = true;
				}
			}

			/// <summary>
			/// Polled by the game machine. It continues until the popup's close callback, or the
			/// skip branch, sets _exitPopup.
			/// </summary>
			protected override State.Result Update()
			{
				if (_exitPopup)
				{
					return Result.Stop;
				}
				return Result.Continue;
			}

			protected override void TransitionOut (State next)
			{	
				base.TransitionOut (next);
			}
		}
	}
}
