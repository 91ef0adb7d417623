using UnityEngine;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// The inventory button of the player HUD with the stock count against the storage capacity
	/// (red when full), and the effect target where collected items fly ("Chest"). It opens the
	/// inventory; it is locked (no opening) while a chest is being opened.
	/// </summary>
	public class InventoryHudControl : Control {
		public ButtonController inventoryButton;
		public TextMeshProUGUI countText;
		public Material normalMaterial;
		public Material fullMaterial;

		private bool _isLocked;

		public bool isLocked {
			get { return _isLocked; }
			set {
				_isLocked = value;
				inventoryButton.interactable = !_isLocked;
			}
		}

		protected override void Start() {
			base.Start();
			inventoryButton.onClick.AddListener(OnInventory);
			// Collected items fly to the inventory button.
			gameObject.AddComponent<FxTarget>().SetTargetName(FxTarget.CHEST_TARGET_NAME);
			Game.instance.user.InventoryCount.onChange += OnCountChange;
			UpdateUI();
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			inventoryButton.onClick.RemoveListener(OnInventory);
			if (Game.instance != null && Game.instance.user != null) {
				Game.instance.user.InventoryCount.onChange -= OnCountChange;
			}
		}

		private void OnCountChange(object sender, CallbackArg e) {
			UpdateUI();
		}

		public void UpdateUI() {
			long count = (long)Game.instance.user.InventoryCount;
			long capacity = Game.instance.user.StorageCapacity;
			countText.text = string.Format("{0}/{1}", Utils.FormatNumber(count, ','), Utils.FormatNumber(capacity, ','));
			countText.fontSharedMaterial = count >= capacity ? fullMaterial : normalMaterial;
		}

		/// <summary>
		/// Opens the plain inventory (not while locked or already open).
		/// </summary>
		public void OnInventory() {
			if (_isLocked || Game.instance.views.GetView<ViewInventory>() != null) {
				return;
			}
			ViewInventory view = Game.instance.views.ViewCreate<ViewInventory>();
			view.ViewShow();
		}
	}
}
