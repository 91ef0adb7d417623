using UnityEngine;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// The next level-up unlock of an item in short (data: InventoryItemUnlockControl.UnlockInfo):
	/// its image and what it gives.
	/// </summary>
	public class InventoryItemSimpleUnlockControl : ObjectControl {
		public ImageLoader unlockImage;
		public TextMeshProUGUI descriptionText;

		protected override void OnUpdateUI() {
			InventoryItemUnlockControl.UnlockInfo info = data as InventoryItemUnlockControl.UnlockInfo;
			ItemUnlockData unlock = info != null ? info.unlockData : null;
			if (unlock == null) {
				descriptionText.text = string.Empty;
				unlockImage.gameObject.SetActive(false);
				return;
			}

			unlockImage.gameObject.SetActive(true);
			unlockImage.LoadAsync(InventoryItemUnlockControl.GetImageName(unlock));
			descriptionText.text = InventoryItemUnlockControl.GetDescription(unlock);
		}
	}
}
