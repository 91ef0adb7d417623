using System.Collections.Generic;
using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// The avatar tab of the profile: the customizations of the player's shopkeeper gender that
	/// are owned, free or reachable at the player's level (DetailShopkeeperCustomizationControl
	/// cards, which keep the per-family selection and unequip), with a preview that wears the
	/// picked one. Cheapest first within each family.
	/// </summary>
	public class DetailShopkeeperCustomizationsControl : Control {
		public ListView listView;
		public ShopkeeperPartsContainer preview;

		protected override void Start() {
			base.Start();
			listView.onObjectSelected += OnSelected;
			UpdateUI();
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			listView.onObjectSelected -= OnSelected;
			DetailShopkeeperCustomizationControl.Clear();
		}

		public static bool IsShown(ShopkeeperCustomizationData cData) {
			Shopkeeper shopkeeper = Game.instance.user.Shopkeeper;
			if (cData.gender != "x" && (string)shopkeeper.gender != cData.gender) {
				return false;
			}
			return cData.cost == 0 || shopkeeper.IsCustomizationUnlocked(cData) || Game.instance.user.Level >= cData.level;
		}

		public void UpdateUI() {
			listView.DeleteAll();

			List<ShopkeeperCustomizationData> shown = new List<ShopkeeperCustomizationData>();
			foreach (ShopkeeperCustomizationData cData in Game.instance.data.shopkeeperCustomizationsData.Values) {
				if (IsShown(cData)) {
					shown.Add(cData);
				}
			}
			shown.Sort((a, b) => {
				int byFamily = System.Array.IndexOf(AvatarControl.FAMILIES, a.family).CompareTo(System.Array.IndexOf(AvatarControl.FAMILIES, b.family));
				return byFamily != 0 ? byFamily : a.cost.CompareTo(b.cost);
			});

			foreach (ShopkeeperCustomizationData cData in shown) {
				listView.AddItem(new DetailShopkeeperCustomizationControl.Info(cData, AvatarControl.GetPartColor(cData.family), preview));
			}
		}

		private void OnSelected() {
			DetailShopkeeperCustomizationControl.Info info = listView.SelectedObject as DetailShopkeeperCustomizationControl.Info;
			if (info == null || info.customizationData == null || preview == null || !info.toggleDown) {
				return;
			}
			if (info.partColor != ShopkeeperPartsContainer.PartColor.Invalid) {
				preview.ChangeColor(info.partColor, info.customizationData.uid);
			} else {
				preview.ChangePart(info.customizationData);
			}
		}
	}
}
