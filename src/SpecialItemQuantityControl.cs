/*
 * Shows one special item's icon and total quantity, animating the number with a text tweener. The
 * font material switches between a full look at or above storage capacity and a recharging look
 * below it. data must hold an InventoryItem before Start, which subscribes to the item's changes;
 * OnDestroy unsubscribes.
 */
using UnityEngine;
using TMPro;

namespace Bellanor
{
	public class SpecialItemQuantityControl : ObjectControl
	{
		InventoryItem specialItem{ get { return data as InventoryItem; } }

		public ImageLoader specialItemImage;
		public TextMeshProUGUI specialItemQuantity;
		public Material specialItemRecharging;
		public Material specialItemFull;
		public FxTarget fxTarget;
		TextTweener _tweener;

		protected override void Start()
		{
			base.Start();

			specialItem.callbackContext.onChanges += OnspecialItemChange;
			fxTarget.SetTargetName(specialItem.Uid);

			_tweener = new TextTweener(specialItemQuantity, specialItem.TotalQuantity(), "{0}");

			specialItemImage.LoadAsync(specialItem.Uid + "_icon");
			_tweener.TweenTo(specialItem.TotalQuantity(), 0.5, TweenerEasing.Linear);
			specialItemQuantity.fontSharedMaterial = specialItem.TotalQuantity() >= Game.instance.user.StorageCapacity ? specialItemFull : specialItemRecharging;

		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			specialItem.callbackContext.onChanges -= OnspecialItemChange;
		}

		protected override void OnUpdateUI()
		{
		}

		void OnspecialItemChange(object sender, CallbackArgs e)
		{
			// Below capacity, the recharging look is applied at once. The full look waits until
			// the tween ends exactly on the current quantity, so a count tweening up to the cap
			// stays in the recharging look until it arrives.
			specialItemQuantity.fontSharedMaterial = specialItem.TotalQuantity() < Game.instance.user.StorageCapacity ? specialItemRecharging : specialItemQuantity.fontSharedMaterial;

			_tweener.TweenTo(specialItem.TotalQuantity(), 0.5, TweenerEasing.Linear, delegate()
			{
				// The label can be destroyed before the tween's completion callback runs.
				if (specialItemQuantity != null)
				{
					long quantity = specialItem.TotalQuantity();
					specialItemQuantity.fontSharedMaterial = quantity >= Game.instance.user.StorageCapacity && quantity == _tweener.Current ? specialItemFull : specialItemRecharging;
				}
			});
		}
	}
}
