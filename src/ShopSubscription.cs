/*
 * Shop banner for the subscription offer. Each frame it shows visualEnabled or visualDisabled
 * depending on whether the user's subscription is active. A mouse-up opens the offer8 package
 * popup. Buying from that popup purchases the package directly, or, when a subscription is already
 * active, first asks for confirmation and shows the days left.
 */
using UnityEngine;

namespace Bellanor
{
    public class ShopSubscription : InputBehaviour
    {
        public Transform visualEnabled;
        public Transform visualDisabled;

        public ShopSubscription()
        {
        }

        protected override void Start()
        {
            base.Start();

            UpdateSubscripion();
            // The handler is attached after base.Start and detached in OnDestroy, so each instance
            // subscribes once for its lifetime.
            OnMouseUp += OnClick;
        }

        private void OnDestroy()
        {
            OnMouseUp -= OnClick;
        }

        private void Update()
        {
            // Polled every frame, so the visuals follow subscription changes without any event.
            UpdateSubscripion();
        }

        private void UpdateSubscripion()
        {
            visualEnabled.gameObject.SetActive(Game.instance.user.subscription.isActive());
            visualDisabled.gameObject.SetActive(!Game.instance.user.subscription.isActive());
        }

        private void OnClick()
        {
            // Clicks are ignored while a payment is in progress.
            if (Game.instance.paymentsManager.isInTransaction)
            {
                return;
            }
            GemPackageData packageData = Game.instance.data.gemPackages["offer8"];
            GameObject popupGo = Game.instance.assets.CloneGameObject("Package_offer8");
            // If the clone fails or lacks a PackagePopupControl, the click has no effect.
            if (popupGo != null)
            {
                PackagePopupControl packagePopup = popupGo.GetComponent<PackagePopupControl>();
                if (packagePopup != null)
                {
                    packagePopup.data = packageData;
                    packagePopup.OnBuyNow += () =>
                    {
                        // Checked when Buy is pressed, not when the popup opened, so the current
                        // subscription state decides.
                        if (Game.instance.user.subscription.isActive())
                        {
                            // On this path the purchase runs only from the confirm callback.
                            // daysLeft fills the description's format placeholder.
                            PopupUtils.ConfirmPopupShow(
                                Game.instance.text.GetText("confirm_subscription_title"),
                                string.Format(Game.instance.text.GetText("confirm_subscription_description"), Game.instance.user.subscription.daysLeft()),
                                Game.instance.text.GetText("confirm"),
                                string.Empty,
                                () => { Game.instance.paymentsManager.Purchase(packageData.uid); },
                                null,
                                false, true
                            );
                        }
                        else
                        {
                            Game.instance.paymentsManager.Purchase(packageData.uid);
                        }
                    };
                    WindowManager.instance.SetPopupWindow(packagePopup);
                }
            }
        }
    }
}
