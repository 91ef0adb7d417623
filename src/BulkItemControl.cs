using UnityEngine;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// One entry of a bulk order: a requirement (BulkRequirementData: an item, its quality and
	/// quantity) or a reward (BulkRewardData: gold, gems or an item) with its quantity. The bulk
	/// controls recolour qty (redQty when the player lacks the requirement).
	/// </summary>
	public class BulkItemControl : ObjectControl {
		public RectTransform itemContent;
		public ItemControl itemPrefab;
		public ImageLoader currencyImage;
		public TextMeshProUGUI qty;
		public Material redQty;
		public Material normalQty;

		private ItemControl _itemControl;

		protected override void OnUpdateUI() {
			BulkRequirementData requirement = data as BulkRequirementData;
			BulkRewardData reward = data as BulkRewardData;

			string itemUid = null;
			long quality = 0;
			long quantity = 0;
			string currency = null;

			if (requirement != null) {
				itemUid = requirement.uid;
				quality = requirement.quality;
				quantity = requirement.quantity;
			} else if (reward != null) {
				quantity = reward.quantity;
				switch (reward.type) {
					case BulkRewardData.Type.Gold:
						currency = "icon_coin";
						break;
					case BulkRewardData.Type.Gems:
						currency = "icon_gem";
						break;
					default:
						itemUid = reward.uid;
						quality = reward.quality;
						break;
				}
			}

			ItemData itemData = itemUid != null ? Game.instance.data.FindItem(itemUid) : null;
			if (itemData != null) {
				if (_itemControl == null) {
					_itemControl = Control.Clone<ItemControl>(itemPrefab, true);
					_itemControl.SetParent(itemContent);
				}
				_itemControl.quality = (int)quality;
				_itemControl.data = itemData;
			} else if (_itemControl != null) {
				Control.Destroy(_itemControl);
				_itemControl = null;
			}
			itemContent.gameObject.SetActive(_itemControl != null);

			currencyImage.gameObject.SetActive(currency != null);
			if (currency != null) {
				currencyImage.LoadAsync(currency);
			}

			qty.gameObject.SetActive(data != null);
			qty.fontSharedMaterial = normalQty;
			qty.text = Utils.FormatNumber(quantity, ',');
		}
	}
}
