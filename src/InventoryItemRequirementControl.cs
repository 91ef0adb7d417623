using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// One requirement of a recipe: a resource (resourceDetail: uid and amount) or an item
	/// (itemUid, itemQuality, itemQuantity). With applyColor the amount turns red while the player
	/// has less than it (stored resource, or items of that quality).
	/// </summary>
	public class InventoryItemRequirementControl : Control {
		public enum Mode {
			Resource,
			Item
		}

		public ImageLoader image;
		public RectTransform itemContent;
		public ItemControl itemPrefab;
		public TextMeshProUGUI quantityText;
		public Material normalMaterial;
		public Material missingMaterial;

		public bool applyColor { get; set; }
		public Mode mode { get; set; }
		public KeyValuePair<string, long> resourceDetail { get; set; }
		public string itemUid { get; set; }
		public long itemQuality { get; set; }
		public long itemQuantity { get; set; }

		private ItemControl _itemControl;

		/// <summary>
		/// What the player has of the requirement.
		/// </summary>
		public long owned {
			get {
				if (mode == Mode.Resource) {
					Resource resource = Game.instance.user.FindResourceByUid(resourceDetail.Key);
					return resource != null ? (long)resource.Stored : 0;
				}
				InventoryItemProxy iip = Game.instance.user.FindInventoryItemProxyByUid(itemUid, itemQuality);
				return iip != null ? iip.Quantity : 0;
			}
		}

		public long required {
			get { return mode == Mode.Resource ? resourceDetail.Value : itemQuantity; }
		}

		public bool isMissing {
			get { return owned < required; }
		}

		public void UpdateUI() {
			if (mode == Mode.Resource) {
				image.gameObject.SetActive(true);
				itemContent.gameObject.SetActive(false);
				image.LoadAsync("icon_" + resourceDetail.Key);
			} else {
				image.gameObject.SetActive(false);
				itemContent.gameObject.SetActive(true);
				ItemData itemData = Game.instance.data.FindItem(itemUid);
				if (itemData != null) {
					if (_itemControl == null) {
						_itemControl = Control.Clone<ItemControl>(itemPrefab, true);
						_itemControl.SetParent(itemContent);
						_itemControl.size = ItemControl.Size.Small;
					}
					_itemControl.quality = (int)itemQuality;
					_itemControl.data = itemData;
				}
			}

			quantityText.text = Utils.FormatNumber(required, ',');
			quantityText.fontSharedMaterial = applyColor && isMissing ? missingMaterial : normalMaterial;
		}
	}
}
