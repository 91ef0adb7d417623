/*
 * Shows one of three fountain visuals based on the user's daily gem count and subscription state,
 * and opens a gem package popup when clicked. Start draws the current state, subscribes to daily
 * gem changes, and keeps the visuals in sync after that. OnDestroy removes both handlers, checking
 * Game.instance and user for null first. A click picks offer0 or offer7 depending on
 * specialFountainGems, clones the matching popup, and wires its buy button to either a
 * confirmation dialog or a direct purchase.
 */
using UnityEngine;

namespace Bellanor
{
	public class ShopFountain : InputBehaviour
	{
		public Transform visualFull;
		public Transform visualEmpty;
		public Transform visualSubscriptionFull;

		protected override void Start()
		{
			base.Start();

			Game.instance.user.dailyGems.onChange += OnDailyGemsChange;
			UpdateFountain();

			OnMouseUp += OnClick;
		}

		void OnDestroy()
		{
			OnMouseUp -= OnClick;

			if (Game.instance != null && Game.instance.user != null)
			{
				Game.instance.user.dailyGems.onChange -= OnDailyGemsChange;
			}
		}

		private void OnDailyGemsChange(object sender, CallbackArg e)
		{
			UpdateFountain();
		}

		private void UpdateFountain()
		{
			// With zero gems only the empty visual is active; with a positive count the
			// subscription flag picks between the two full visuals; a negative count activates
			// none.
			visualFull.gameObject.SetActive(	(long)Game.instance.user.dailyGems > 0 && 
												Game.instance.user.subscription.isActive() == false);
			visualSubscriptionFull.gameObject.SetActive((long)Game.instance.user.dailyGems > 0 && 
														Game.instance.user.subscription.isActive() == true);
			visualEmpty.gameObject.SetActive((long)Game.instance.user.dailyGems == 0);
		}

		void OnClick()
		{
			// Ignores clicks while a purchase is in progress, so a second popup or purchase cannot
			// start.
			if (Game.instance.paymentsManager.isInTransaction) return;
			GemPackageData dataToUse = Game.instance.data.gemPackages["offer0"];
			// When specialFountainGems is set, the offer0 prefab is not cloned, and the block
			// below switches both data and prefab to offer7.
			GameObject packagePopupGameObject = Game.instance.user.specialFountainGems ? null : Game.instance.assets.CloneGameObject("Package_offer0");

			if (Game.instance.user.specialFountainGems)
			{
				dataToUse = Game.instance.data.gemPackages["offer7"];
				packagePopupGameObject = Game.instance.assets.CloneGameObject("Package_offer7");
			}

			if (packagePopupGameObject != null)
			{
				PackagePopupControl packagePopup = packagePopupGameObject.GetComponent<PackagePopupControl>();
				if (packagePopup != null)
				{
					packagePopup.data = dataToUse;
					// Confirmation appears only while daily gems remain; the shown count uses
					// integer division by 100 for offer0 or 160 for offer7, e.g. 250 gems shows
					// "2" or "1". The purchase starts only from the confirm callback.
					packagePopup.OnBuyNow += () =>
					{
						if (dataToUse.uid == "offer0" && (long)Game.instance.user.dailyGems > 0)
						{
							PopupUtils.ConfirmPopupShow(Game.instance.text.GetText("confirm_gems_fountain_title"),
							string.Format(Game.instance.text.GetText("confirm_gems_fountain_description"), ((long)Game.instance.user.dailyGems / 100).ToString()),
							Game.instance.text.GetText("confirm"), string.Empty,
							() => { Game.instance.paymentsManager.Purchase(dataToUse.uid); });
						}
						else if (dataToUse.uid == "offer7" && (long)Game.instance.user.dailyGems > 0)
						{
							PopupUtils.ConfirmPopupShow(Game.instance.text.GetText("confirm_gems_fountain_title"),
							string.Format(Game.instance.text.GetText("confirm_gems_fountain_description"), ((long)Game.instance.user.dailyGems / 160).ToString()),
							Game.instance.text.GetText("confirm"), string.Empty,
							() => { Game.instance.paymentsManager.Purchase(dataToUse.uid); });
						}
						else
						{
							// With no daily gems left, the purchase starts without asking.
							Game.instance.paymentsManager.Purchase(dataToUse.uid);
						}
					};

					// The popup is shown only after its buy handler has been attached.
					WindowManager.instance.SetPopupWindow(packagePopup);
				}
			}
		}
	}
}
