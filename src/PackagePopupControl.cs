/*
 * Builds a purchase popup for one of three package kinds: starter, gem or charm. Which kind
 * applies depends on whether data casts to StarterPackageData, GemPackageData or CharmPackageData.
 * OnUpdateUI fills the name, price, extra info and item lists from that package. For time-limited
 * starter packages, Update then redraws the countdown every frame until the time runs out or the
 * package is bought. When isExclusive is set, the promotional variant is shown, and Start and
 * OnDestroy raise and lower three HUD counters in matching pairs. The pay button removes the popup
 * and then fires OnBuyNow.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0618

namespace Bellanor
{
    public class PackagePopupControl : ObjectControl
    {
        public TextMeshProControl packageName;
        public TextMeshProControl packageDescription;
        public ButtonController payButton;
        public ButtonController exitButton;
        public Button infoButton;
        public Image kongKredImg;
        public Image kongKredImg2;
        public TextMeshProUGUI extraInfo;
        public RectTransform packageBody;
        public RectTransform alternativeBody;
        /// <summary>
        /// Fired by OnPayButton after the popup window is removed, leaving the purchase itself to
        /// whoever subscribed.
        /// </summary>
        public Action OnBuyNow;
        /// <summary>
        /// Read in Start and OnDestroy to pair the HUD counter changes, so it must not change while
        /// the popup exists or the increments and decrements stop matching.
        /// </summary>
        public bool isExclusive = false;

        public GameObject bonusIconPanel;

        public GameObject GoldPanel;
        public TextMeshProUGUI GoldAmount;
        
        public GameObject GemPanel;
        public TextMeshProUGUI GemAmount;

        /// <summary>
        /// These four lists are indexed by the charm position parsed from CharmPackageData.items,
        /// so each needs more entries than the highest index used.
        /// </summary>
        public List<GameObject> packageItemSprites;
        public List<TextMeshProUGUI> packageItemCounts;
        public List<TextMeshProUGUI> packageItemTitles;
        public List<TextMeshProUGUI> packageItemDescs;

        /// <summary>
        /// Recomputed on every OnUpdateUI for starter packages; once true, Update stops drawing the
        /// countdown.
        /// </summary>
        private bool _isExpired = false;
        /// <summary>
        /// Holds the countdown pattern with the remaining time at {0}. OnUpdateUI replaces it with
        /// localized text each time it runs.
        /// </summary>
        private string _timeFormat = "{0}";

        /// <summary>
        /// OnUpdateUI tests these casts in the order starter, gem, charm and uses the first that
        /// succeeds; any other data type leaves the popup's texts untouched.
        /// </summary>
        private StarterPackageData starterPackageData
        {
            get { return data as StarterPackageData; }
        }

        private GemPackageData gemPackageData
        {
            get { return data as GemPackageData; }
        }

        private CharmPackageData charmPackageData
        {
            get { return data as CharmPackageData; }
        }

        protected override void Start()
        {
            base.Start();

            payButton.onClick.AddListener(OnPayButton);
            exitButton.onClick.AddListener(OnExit);

            if (infoButton != null)
            {
                infoButton.onClick.AddListener(OnInfo);
            }

            if (isExclusive)
            {
                // Undone by the decrements in OnDestroy, so each exclusive popup leaves the HUD
                // counters where it found them.
                Game.instance.playerHud.shortMenu++;
                Game.instance.playerHud.showGemsMode++;
                Game.instance.playerHud.showGoldMode++;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            payButton.onClick.RemoveListener(OnPayButton);
            exitButton.onClick.RemoveListener(OnExit);

            if (infoButton != null)
            {
                infoButton.onClick.RemoveListener(OnInfo);
            }

            if (isExclusive)
            {
                Game.instance.playerHud.shortMenu--;
                Game.instance.playerHud.showGemsMode--;
                Game.instance.playerHud.showGoldMode--;
            }
        }

        protected override void OnUpdateUI()
        {
            _timeFormat = Game.instance.text.GetText("gem_package_ends_in");

            if (starterPackageData != null)
            {
                if (GoldAmount != null && GoldPanel != null)
                {
                    GoldAmount.text = string.Format("x{0}", Utils.FormatNumber(starterPackageData.gold));
                    // The amount text is always written, but a panel whose amount is zero is
                    // hidden.
                    GoldPanel.SetActive(starterPackageData.gold > 0);
                }

                if (GemAmount != null && GemPanel != null)
                {
                    GemAmount.text = string.Format("x{0}", Utils.FormatNumber(starterPackageData.gems));
                    GemPanel.SetActive(starterPackageData.gems > 0);
                }

                // A starter package that has already been bought counts as expired even while time
                // remains.
                bool hasAlreadyPurchased = Game.instance.user.Flags.HasFlag(starterPackageData.flag);
                bool isTimeSensitive = false;

                if (starterPackageData.expiresType == StarterPackageData.ExpiresType.TimeLimited || starterPackageData.expiresType == StarterPackageData.ExpiresType.WindowLimited)
                {
                    // A timeLeft of zero or below marks the package expired, for example when a
                    // window has just closed.
                    _isExpired = starterPackageData.timeLeft.TotalMilliseconds <= 0 || hasAlreadyPurchased;
                    isTimeSensitive = true;
                }
                else if (starterPackageData.expiresType == StarterPackageData.ExpiresType.DelayedRelease)
                {
                    // DelayedRelease takes its expiry from the data's own isExpired; every other
                    // expiry type is never expired here.
                    _isExpired = starterPackageData.isExpired;
                }
                else
                {
                    _isExpired = false;
                }

                // The last argument is a pattern that would format 4.99 as "$4.99" followed by
                // "USD" shrunk with a TextMeshPro size tag.
                string price = Game.instance.paymentsManager.GetPrice(starterPackageData.uid, starterPackageData.usd, starterPackageData.kreds, "${0:0.00}<size=-10>USD");

				if ((Bootstrap.insideKongregate))
				{
					// When Bootstrap.insideKongregate is set, the kreds icon is shown. Exclusive
					// popups also show the kreds amount scaled by
					// promotionStarterPriceMultiplicator and rounded with Utils.RealRound.
					kongKredImg.gameObject.SetActive(true);
					if (isExclusive)
					{
						extraInfo.text = Utils.FormatNumber(Utils.RealRound(starterPackageData.kreds * Game.instance.data.constants.promotionStarterPriceMultiplicator));
						kongKredImg2.gameObject.SetActive(true);
					}
				}
				else if (isExclusive)
				{
					// Outside that environment, the exclusive popup shows the native store price
					// scaled by the same multiplier as a whole number.
					string nativePrice = Game.instance.paymentsManager.GetProductPrice(starterPackageData.uid, starterPackageData.usd);
					if (nativePrice != null)
					{
						// nativePrice must parse as a plain number here; double.Parse throws on
						// anything else.
						double usdNumber = double.Parse(nativePrice);
						// Example: 4.99 with a multiplier of 2 gives 9.98, which rounds away from
						// zero to 10 and shows as "$ 10" when the symbol is "$". "N0" adds group
						// separators to larger amounts.
						int modifiedPrice = Convert.ToInt32(Math.Round(usdNumber * Game.instance.data.constants.promotionStarterPriceMultiplicator, MidpointRounding.AwayFromZero));
						extraInfo.text = Game.instance.paymentsManager.GetProductCurrencySymbol(starterPackageData.uid, "$") + " " + modifiedPrice.ToString("N0");
					}
					else 
					{
						// With no native price, the payments manager's formatted price is shown
						// unscaled.
						extraInfo.text = Game.instance.paymentsManager.GetFormattedPrice(starterPackageData.uid, starterPackageData.usd);
					}
				}

				payButton.text = price;
				// Hidden on each refresh; for time-sensitive packages, Update turns it back on
				// every frame to show the countdown.
				packageDescription.gameObject.SetActive(false);

				// Red marks time-limited and window-limited packages, purple all others; both
				// clear the description so only Update fills it.
				if (isTimeSensitive)
				{
					packageName.SetMaterial("red");
					packageName.text = starterPackageData.name;
					packageDescription.SetMaterial("red");
					packageDescription.text = String.Empty;
				}
				else
				{
					packageName.SetMaterial("purple");
					packageName.text = starterPackageData.name;
					packageDescription.SetMaterial("purple");
					packageDescription.text = String.Empty;
				}
			}
			else if (gemPackageData != null)
			{
				string price = Game.instance.paymentsManager.GetPrice(gemPackageData.uid, gemPackageData.usd, gemPackageData.kreds, "${0:0.00}<size=-10>USD");

				if (Bootstrap.insideKongregate)
				{
					kongKredImg.gameObject.SetActive(true);
				}

                payButton.text = price;
				packageDescription.gameObject.SetActive(false);

				packageName.SetMaterial("blue");
				packageName.text = Game.instance.text.GetGemPackagesText(gemPackageData);
                // Copied before the exclusive branch overwrites packageName, so the button keeps
                // the gem package's own title.
                payButton.title = packageName.text;
                // Exclusive popups swap packageBody for alternativeBody and show the description
                // with fixed header texts instead of the package name.
                packageBody.gameObject.SetActive(!isExclusive);
                alternativeBody.gameObject.SetActive(isExclusive);
                packageDescription.gameObject.SetActive(isExclusive);
                if (isExclusive)
                {
                    packageName.text = Game.instance.text.GetText("foutain_renew_header_title");
                    packageDescription.text = Game.instance.text.GetText("fountain_renew_header_desc");
                }

                // Remaining-time text divides dailyGems by 100 for offer0 and by 160 for offer7
                // using long division. For example, 500 gives 5 for offer0 and 3 for offer7,
                // because 3.125 truncates.
                if (gemPackageData.uid == "offer0" && Game.instance.user.dailyGems > 0)
                {
                    extraInfo.text = string.Format(Game.instance.text.GetText("package_fountain_time_remaining"), (long)Game.instance.user.dailyGems / 100L);
                }
                else if (gemPackageData.uid == "offer8" && Game.instance.user.subscription.isActive())
                {
                    extraInfo.text = string.Format(Game.instance.text.GetText("package_subscription_time_remaining"), Game.instance.user.subscription.daysLeft());
                }
                else if (gemPackageData.uid == "offer7" && Game.instance.user.dailyGems > 0)
                {
                    extraInfo.text = string.Format(Game.instance.text.GetText("package_fountain_time_remaining"), (long)Game.instance.user.dailyGems / 160L);

                    // For offer7, the pay button is hidden whenever specialFountainGems is set.
                    if (Game.instance.user.specialFountainGems)
                    {
                        payButton.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // Other offers, or offers without gems or an active subscription, show no
                    // extra info.
                    extraInfo.text = string.Empty;
                }
			}
			else if (charmPackageData != null)
			{
				string price = Game.instance.paymentsManager.GetPrice(charmPackageData.uid, charmPackageData.usd, charmPackageData.kreds, "${0:0.00}<size=-10>USD");

				if (Bootstrap.insideKongregate)
				{
					kongKredImg.gameObject.SetActive(true);
				}

                payButton.text = price;
				packageDescription.gameObject.SetActive(false);

				packageName.SetMaterial("blue");
				packageName.text = Game.instance.text.GetCharmPackagesText(charmPackageData);
				payButton.title = packageName.text;

                // Each entry is "id,count". The index comes from the id after its first five
                // characters, so "xxxxx2,3" activates slot 2, shows "x3" and uses description key
                // charmpack_popup_3.
                string[] items = charmPackageData.items.Split(';');

                for (int i = 0; i < items.Length; i++)
                {
                    string[] details = items[i].Split(',');
                    // Throws if the id is shorter than five characters or the rest is not an
                    // integer; an index outside the lists throws on the next line.
                    int index = Convert.ToInt32(details[0].Remove(0, 5));

                    packageItemSprites[index].SetActive(true);
                    packageItemCounts[index].text = "x" + details[1];

                    CharmsData data = Game.instance.data.GetCharmData(details[0]);

                    packageItemTitles[index].gameObject.SetActive(true);
                    packageItemTitles[index].text = Game.instance.text.GetCharmText(data);

                    packageItemDescs[index].text = Game.instance.text.GetText("charmpack_popup_" + (index + 1));
                }
            }
        }

        private void Update()
        {
            if (starterPackageData != null)
            {
                // Only time-limited and window-limited starter packages have a live countdown.
                if (starterPackageData.expiresType == StarterPackageData.ExpiresType.TimeLimited || starterPackageData.expiresType == StarterPackageData.ExpiresType.WindowLimited)
                {
                    if (!_isExpired)
                    {
                        if (starterPackageData.timeLeft.TotalMilliseconds <= 0)
                        {
                            // When time runs out, a full refresh sets _isExpired, which ends this
                            // countdown on later frames.
                            UpdateUI();
                        }
                        else
                        {
                            packageDescription.gameObject.SetActive(true);
                            // Uses the localized pattern loaded by OnUpdateUI; before that, only
                            // the bare formatted time is shown.
                            packageDescription.text = string.Format(_timeFormat, Utils.FormatTimeSpan(starterPackageData.timeLeft, true));
                        }
                    }
                }
            }
        }

        private void OnPayButton()
        {
            // The popup is removed first, and then control passes to the OnBuyNow subscriber.
            OnExit();
            Utils.Fire(OnBuyNow);
        }

        private void OnExit()
        {
            WindowManager.instance.RemovePopupWindow();
        }

        private void OnInfo()
        {
            // Uses activeInHierarchy, so if a parent is inactive the click sets the panel active
            // rather than hiding it.
            if (bonusIconPanel.activeInHierarchy)
            {
                bonusIconPanel.SetActive(false);
            }
            else
            {
                bonusIconPanel.SetActive(true);
            }
        }
    }
}
