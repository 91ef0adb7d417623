/*
 * Banner showing furniture capacity, meaning placed modules over the current shop level's maximum,
 * plus a button to view the next shop level. Attach fills in the texts and subscribes to
 * shop-level changes, which recompute the capacity line and button visibility. Detach removes that
 * subscription. Both do nothing when there is no player HUD.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0162
#pragma warning disable 0219
#pragma warning disable 0414

namespace Bellanor
{
	public class ModuleBannerControl : Control
	{
		public TextMeshProUGUI topText;
		public TextMeshProUGUI descText1;
		public TextMeshProControl descText2;
		public ButtonController addModuleButton;

		public ModuleControl moduleControl { get; set; }

		#region Unity
		public override void Attach()
		{
			base.Attach();

			if (Game.instance.playerHud != null)
			{
				topText.text = Utils.FormatTitle(Game.instance.text.GetText("furnitures", true, true));
				descText1.text = string.Format("{0}:", Game.instance.text.GetText("capacity", true, true));
				UpdateText();
				Game.instance.user.ShopLevel.onChange += new System.EventHandler<CallbackArg>(OnShopLevelChange);
				addModuleButton.onClick.AddListener(OnClick);
				addModuleButton.text = Game.instance.text.GetText("module_card_upgrade_shop", true, true);
			}
		}

		public override void Detach()
		{
			base.Detach();

			if (Game.instance.playerHud != null)
			{
				// A new delegate built from the same method and target compares equal to the one
				// added in Attach, so this removes it.
				Game.instance.user.ShopLevel.onChange -= new System.EventHandler<CallbackArg>(OnShopLevelChange);
				addModuleButton.onClick.RemoveListener(OnClick);
			}
		}
		#endregion

		void OnShopLevelChange(object sender, CallbackArg e)
		{
			UpdateText();
		}

		void UpdateText()
		{
			// The button shows only if shopLevels has a next level, the user can upgrade, and no
			// module is forced to be bought. At level 4 with 5 levels, 4 + 1 < 5 fails and the
			// button hides.
			addModuleButton.gameObject.SetActive(Game.instance.user.ShopLevel.value + 1 < Game.instance.data.shopLevels.Count && Game.instance.user.CanUpgradeShop() && Game.instance.user.ForcedModuleToBuy == null);
			ShopLevelData data = Game.instance.data.GetShopLevelData(Game.instance.user.ShopLevel.value);
			int count = Game.instance.user.ModulesCount;
			descText2.text = string.Format("{0}/{1}", count, data.maximumFurniture);
			// The count turns red once it reaches the maximum, as in 12/12.
			descText2.SetMaterial(count >= data.maximumFurniture ? "red" : "normal");
		}

		void OnClick()
		{
			ViewDetail view = Game.instance.views.ViewCreate<ViewDetail>();
			// Opens details for the level after the current one, matching the visibility check in
			// UpdateText.
			view.shopLevel = Game.instance.data.GetShopLevelData(Game.instance.user.ShopLevel.value + 1);
			view.ViewShow();
		}
	}
}
