/*
 * Popup offering extra city contribution slots in exchange for gems. Start shows the cost for the
 * user's current daily purchase count, keeps a tweened gem counter in step with the gem balance,
 * and hides the nested gem-confirmation dialog. Buying with enough gems opens that confirmation,
 * and only its Confirm passes Confirm on through callback; without enough gems the missing-gems
 * popup appears instead. Closing or destroying the popup sends Cancel, and every answer clears
 * callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

#pragma warning disable 0162
#pragma warning disable 0219
#pragma warning disable 0414

namespace Bellanor
{
	public class CvcContributePurchaseSlotControl : Control
	{
		public enum DialogResult
		{
			Confirm,
			Cancel
		}

		public TextMeshProUGUI topTitle;
		public TextMeshProUGUI descriptionText;
		public TextMeshProUGUI slotAmountText;
		public ButtonController purchaseButton;
		public ButtonController closeButton;

		public Button buttonGems;
		public TextMeshProUGUI gems;
		
		private Tweener _gemsTweener;

		public ConfirmGemsPurchaseControl confirmGemsControl;
		public CvcInfo cvcInfo;

		public System.Action<DialogResult> callback { get; set; }

		#region Unity
		protected override void Start()
		{
			base.Start();

			Game.instance.user.Gems.onChange += OnGemsChange;
			buttonGems.onClick.AddListener(OnButtonGems);

			closeButton.onClick.AddListener(OnClose);

			// The purchase count is clamped to the last scaling index. With 3 scaling entries, a
			// fifth purchase still uses the cost at index 2. OnBuy repeats the same lookup to
			// check the balance.
			purchaseButton.buttonText.text = Game.instance.data.GetCvcContributePurchaseSlotCost(Math.Min(cvcInfo.contributeDailyPurchaseCount, Game.instance.data.cvcContributeScaling.Count - 1)).ToString();
			descriptionText.text = "Did you want to purchase more donations for your entire city?";
			slotAmountText.text = $"Slots x{Game.instance.data.cvcConstants.cvcContributeSetsPerPurchase}";

			purchaseButton.onClick.AddListener(OnBuy);

			// The counter starts at the current balance, so only later changes animate.
			_gemsTweener = new TextTweener(gems, Game.instance.user.Gems.value);

			confirmGemsControl.gameObject.SetActive(false);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			purchaseButton.onClick.RemoveListener(OnBuy);
			buttonGems.onClick.RemoveListener(OnButtonGems);
			closeButton.onClick.RemoveListener(OnClose);
			Utils.Fire(callback, DialogResult.Cancel);
			Game.instance.user.Gems.onChange -= OnGemsChange;
		}
		#endregion

		void OnBuy()
		{
			if (Game.instance.user.Gems >= Game.instance.data.GetCvcContributePurchaseSlotCost(Math.Min(cvcInfo.contributeDailyPurchaseCount, Game.instance.data.cvcContributeScaling.Count - 1)))
			{
				confirmGemsControl.gameObject.SetActive(true);
				// Only Confirm acts. A cancel here leaves callback set, so the user can still buy
				// again or close.
				confirmGemsControl.Init(result =>
				{
					if (result == ConfirmGemsPurchaseControl.DialogResult.Confirm)
					{
						Utils.Fire(callback, DialogResult.Confirm);
						callback = null;
					}
				});
			}
			else
			{
				PopupUtils.MissingGemsShow(false);
			}
		}

		void OnGemsChange(object sender, CallbackArg arg)
		{
			// Animates the shown number from its current value to the new balance over one second.
			_gemsTweener.TweenTo(Game.instance.user.Gems.value, 1.0f, TweenerEasing.ExpoOut);
		}

		void OnButtonGems()
		{
			// The first-gems popup appears only for users who have not had first gems, have no
			// first-gems promotion count left, and are not in the gem-package tutorial. Everyone
			// else gets the gem shop view, unless one already exists.
			if (!Game.instance.user.firstGems && Game.instance.user.Promotions.firstGems <= 0 && !Game.instance.user.ShowTutorialGemPackage)
			{
				PopupUtils.FirstGemsPopup();
			}
			else if (Game.instance.views.GetView<ViewGemPackages>() == null)
			{
				Game.instance.views.ViewCreate<ViewGemPackages>().ViewShow();
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_CardListOpen);
			}
		}

		void OnClose()
		{
			Utils.Fire(callback, DialogResult.Cancel);
			callback = null;
		}
	}
}
