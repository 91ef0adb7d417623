/*
 * Shows a card for one starter package, looked up by packageUid, and when its buy button is
 * pressed replaces the open popup with that package's own popup prefab. Start binds the button and
 * loads the package data. OnUpdateUI fills in the name and price. OnSelection builds the package
 * popup and wires its buy event to a purchase of the package uid.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
	public class ClassPackageCardControl : ObjectControl
	{
		public TextMeshProUGUI packName;
		public TextMeshProUGUI price;
		public ButtonController buyButton;
		public Image kongKredImg;
		public string packageUid;

		StarterPackageData starterPackageData { get { return data as StarterPackageData; } }

		#region Unity
		protected override void Start()
		{
			base.Start();

			buyButton.onClick.AddListener(OnSelection);
			// The card has no data until Start runs, so both handlers check starterPackageData for
			// null. That check also covers data that is not a StarterPackageData, because the `as`
			// cast yields null.
			data = Game.instance.data.starterPackages[packageUid];
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			buyButton.onClick.RemoveListener(OnSelection);
		}
		#endregion

		#region Events
		protected override void OnUpdateUI()
		{
			if (starterPackageData != null)
			{
				packName.text = Game.instance.text.GetStarterPackageName(starterPackageData);
				string priceStr = Game.instance.paymentsManager.GetPrice(starterPackageData.uid, starterPackageData.usd, starterPackageData.kreds, "${0}<size=-10>USD");
				
				// The credit icon is only ever switched on here, never off.
				if (Bootstrap.insideKongregate)
				{
					kongKredImg.gameObject.SetActive(true);
				}

				price.text = priceStr;
			}
		}

		void OnSelection()
		{
			if (starterPackageData != null)
			{
				// Popup animation is turned off while the old popup is removed and the new one is
				// set. It is turned back on afterwards, even when the prefab or its component is
				// missing.
				WindowManager.instance.stacksManager.popupStack.playAnim = false;
				WindowManager.instance.RemovePopupWindow();
				// A package whose uid is abc loads the prefab named Package_abc.
				var prefabName = string.Format("Package_{0}", starterPackageData.uid);
				GameObject go = Game.instance.assets.CloneGameObject(prefabName);
				if (go != null)
				{
					var control = go.GetComponent<PackagePopupControl>();

					if (control != null)
					{
						control.data = starterPackageData;
						// The handler captures this card's package, so the purchase goes to the
						// uid shown on the card.
						control.OnBuyNow += () => { Game.instance.paymentsManager.Purchase(starterPackageData.uid); };
						WindowManager.instance.SetPopupWindow(control);
					}
				}
				WindowManager.instance.stacksManager.popupStack.playAnim = true;
			}
		}
		#endregion
	}
}
