/*
 * Draws the banner for one quest slot in two styles. A non-premium quest gets the upgrade button,
 * the normal colours and the title material. A premium quest, or no quest, hides the button and
 * uses the upgraded colours and material. The upgrade button opens the premium slots popup for
 * this quest and redraws the banner after a purchase. Attach and Detach add and remove the button
 * listener as a pair.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;
namespace Bellanor
{
	public class TavernBannerControl : ObjectControl {

		public TextMeshProUGUI bannerTitleText;
		public TextMeshProUGUI bannerFilterText;
		public ButtonController upgradeButton;
		public Image banner;
		public Color bannerColor;
		public Color upgradedBannerColor;
		public Color filterColor;
		public Color upgradedFilterColor;
		public Material titleMaterial;
		public Material upgradedTitleMaterial;


		private Quest quest{
			get{ return (data as Quest);}
			set{ base.data = value;}
		}

		public override void Attach() {
			base.Attach();
			upgradeButton.onClick.AddListener(OnUpgrade);
		}

		public override void Detach() {
			upgradeButton.onClick.RemoveListener(OnUpgrade);
			base.Detach();
		}

		private void OnUpgrade(){
			// The format produces the prefab name PremiumSlot_quests.
			string prefabName = String.Format("PremiumSlot_{0}", "quests");
			GameObject go =  Game.instance.assets.CloneGameObject(prefabName);
			if(go != null){
				PremiumSlotsPopupControl control = go.GetComponent<PremiumSlotsPopupControl>();
				if(control != null){
					control.data = quest;
					// After a purchase the banner redraws itself, so a quest that became premium
					// switches to the upgraded style.
					control.OnBuyNow += () => UpdateUI();
					WindowManager.instance.SetPopupWindow(control);
				}
			}

		}

		protected override void OnUpdateUI() {

			if(quest != null && !quest.Premium){
				upgradeButton.gameObject.SetActive(true);
				// Index is zero-based, so the first slot, Index 0, is shown as 1 in the upgrade
				// text.
				upgradeButton.text = String.Format( Game.instance.text.GetText("premium_slot_upgrade"), (quest.Index + 1) );
				banner.color = bannerColor;
				bannerTitleText.fontSharedMaterial = titleMaterial;
				bannerFilterText.fontSharedMaterial = titleMaterial;
				bannerFilterText.color = filterColor;
			}else{
				upgradeButton.gameObject.SetActive(false);
				banner.color = upgradedBannerColor;
				bannerTitleText.fontSharedMaterial = upgradedTitleMaterial;
				bannerFilterText.fontSharedMaterial = upgradedTitleMaterial;
				bannerFilterText.color = upgradedFilterColor;
			}

		}

	}

}
