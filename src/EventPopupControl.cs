using System;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// Popup announcing a game event (reward, unlock, level up, purchase...), built from a Config.
	/// Show fills it at once, so the caller can still adjust its parts (materials, images) after
	/// Show; button actions and onExit are read from the config when they fire, so they can also
	/// be added after Show. Closing without running a button's action fires onExit.
	/// </summary>
	public class EventPopupControl : Control {
		public const string PREFAB_NAME = "EventPopup";

		/// <summary>
		/// Delay before the buttons answer when delayButtons is set, so a tap meant for the screen
		/// below does not dismiss the popup.
		/// </summary>
		public const float BUTTONS_DELAY = 1f;

		public class Config {
			public WindowStacksManager.UILayer layer = WindowStacksManager.UILayer.Popup;
			public String title;
			public String topDescription;
			public String middleDescription;
			/// <summary>
			/// An icon next to the middle description.
			/// </summary>
			public String middleDescriptionImage;
			/// <summary>
			/// The big image; goNameRT (a UI prefab name) replaces it when it can be loaded.
			/// </summary>
			public String imageName;
			public String goNameRT;
			public String imageText;
			public TextAlignmentOptions imageTextAlignment = TextAlignmentOptions.Center;
			public float imageTextFontSize;
			/// <summary>
			/// An item shown as the image (with its quality); isBlueprint shows its blueprint.
			/// </summary>
			public String itemUid;
			public int itemQuality;
			public bool isBlueprint;
			public bool showInfoButton;
			public bool shareable;
			public bool showGems;
			public bool showBackgroundFx = true;
			public bool delayButtons;
			public bool closeOnAction = true;
			public bool closeBeforeAction;
			public Action onExit;
			public Button button1;
			public Button button2;
			public ObjectControl prefab;
			public object prefabData;
		}

		public class Button {
			public enum Mode {
				Positive,
				Gems
			}

			public String name;
			public Mode mode;
			public UnityAction action;
			public String text;
			public long gemsCost;
			public String gemsBannerTitle;
			public String gemsBannerText;
		}

		public Config config { get; private set; }

		public TextMeshProUGUI title;
		public TextMeshProUGUI topDescription;
		public TextMeshProUGUI middleDescription;
		public ImageLoader middleDescriptionImage;
		public ImageLoader image;
		public RectTransform imageContent;
		public TextMeshProUGUI imageText;
		public RectTransform itemContent;
		public ItemControl itemPrefab;
		public RectTransform prefabContent;
		public Material[] qualitiesMaterial;
		public GameObject backgroundFx;
		public RectTransform gemsPanel;
		public TextMeshProUGUI gemsText;

		public ButtonController exitButton;
		public ButtonController infoButton;
		public ButtonController shareButton;
		public ButtonController positiveButton;
		public ButtonController positiveButton2;
		public ButtonController gemsButton;
		public RectTransform gemsButtonContent;
		public RectTransform gemsBannerContent;
		public TextMeshProUGUI gemsBannerTitle;
		public TextMeshProUGUI gemsBannerText;
		public ConfirmGemsPurchaseControl gemsConfirm;

		private bool _hasInteracted;
		private bool _isClosing;
		private float _buttonsDelay;
		private int _positiveCount;
		private ItemControl _itemControl;

		/// <summary>
		/// Clones the popup, fills it from config and opens it on config.layer.
		/// </summary>
		public static EventPopupControl Show(Config config) {
			EventPopupControl prefab = null;
			GameObject go = Game.instance.assets.LoadGameObject(PREFAB_NAME);
			if (go != null) {
				prefab = go.GetComponent<EventPopupControl>();
			}
			if (prefab == null) {
				Debug.LogError("EventPopupControl: no prefab " + PREFAB_NAME);
				return null;
			}

			EventPopupControl popup = Control.Clone<EventPopupControl>(prefab);
			popup.Setup(config);

			switch (config.layer) {
				case WindowStacksManager.UILayer.System:
					WindowManager.instance.SetSystemPopupWindow(popup);
					break;
				case WindowStacksManager.UILayer.Fullscreen:
					WindowManager.instance.SetFullScreenWindow(popup);
					break;
				default:
					WindowManager.instance.SetPopupWindow(popup);
					break;
			}

			return popup;
		}

		protected override void Start() {
			base.Start();
			Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
		}

		private void Setup(Config config) {
			this.config = config;

			title.text = config.title;
			SetText(topDescription, config.topDescription);
			SetText(middleDescription, config.middleDescription);

			if (!String.IsNullOrEmpty(config.middleDescriptionImage)) {
				middleDescriptionImage.gameObject.SetActive(true);
				middleDescriptionImage.LoadAsync(config.middleDescriptionImage);
			} else {
				middleDescriptionImage.gameObject.SetActive(false);
			}

			// The picture: a UI prefab, else an item, else a plain image.
			GameObject art = null;
			if (!String.IsNullOrEmpty(config.goNameRT)) {
				art = Game.instance.assets.CloneGameObject(config.goNameRT);
				if (art != null) {
					art.transform.SetParent(imageContent, false);
				}
			}
			if (art == null && !String.IsNullOrEmpty(config.itemUid)) {
				ItemData itemData = Game.instance.data.FindItem(config.itemUid);
				if (itemData != null) {
					_itemControl = Control.Clone<ItemControl>(itemPrefab, true);
					_itemControl.isBlueprint = config.isBlueprint;
					_itemControl.quality = config.itemQuality;
					_itemControl.data = itemData;
					_itemControl.SetParent(itemContent);
				}
			}
			if (art == null && _itemControl == null && !String.IsNullOrEmpty(config.imageName)) {
				image.gameObject.SetActive(true);
				image.LoadAsync(config.imageName);
			} else {
				image.gameObject.SetActive(false);
			}
			itemContent.gameObject.SetActive(_itemControl != null);

			imageText.gameObject.SetActive(!String.IsNullOrEmpty(config.imageText));
			imageText.text = config.imageText;
			imageText.alignment = config.imageTextAlignment;
			if (config.imageTextFontSize > 0) {
				imageText.fontSize = config.imageTextFontSize;
			}

			if (config.prefab != null) {
				ObjectControl control = Control.Clone<ObjectControl>(config.prefab);
				control.data = config.prefabData;
				control.SetParent(prefabContent);
			}

			backgroundFx.SetActive(config.showBackgroundFx);
			gemsPanel.gameObject.SetActive(config.showGems);
			UpdateGems();

			infoButton.gameObject.SetActive(config.showInfoButton && _itemControl != null);
			shareButton.gameObject.SetActive(config.shareable && ScreenshotHelper.SupportShare && ScreenshotHelper.instance != null);

			positiveButton.gameObject.SetActive(false);
			positiveButton2.gameObject.SetActive(false);
			gemsButton.gameObject.SetActive(false);
			gemsButtonContent.gameObject.SetActive(false);
			gemsBannerContent.gameObject.SetActive(false);
			InitButton(config.button1);
			InitButton(config.button2);

			exitButton.onClick.AddListener(OnExit);
			infoButton.onClick.AddListener(OnInfo);
			shareButton.onClick.AddListener(OnShare);
			if (Game.instance.user != null) {
				Game.instance.user.Gems.onChange += OnGemsChange;
			}

			_buttonsDelay = config.delayButtons ? BUTTONS_DELAY : 0f;
		}

		private static void SetText(TextMeshProUGUI text, string value) {
			text.gameObject.SetActive(!String.IsNullOrEmpty(value));
			text.text = value;
		}

		private void InitButton(Button btn) {
			if (btn == null) {
				return;
			}

			ButtonController buttonCtrl;
			if (btn.mode == Button.Mode.Gems) {
				buttonCtrl = gemsButton;
				gemsButtonContent.gameObject.SetActive(true);
				bool banner = !String.IsNullOrEmpty(btn.gemsBannerTitle) || !String.IsNullOrEmpty(btn.gemsBannerText);
				gemsBannerContent.gameObject.SetActive(banner);
				gemsBannerTitle.text = btn.gemsBannerTitle;
				gemsBannerText.text = btn.gemsBannerText;
			} else {
				buttonCtrl = _positiveCount == 0 ? positiveButton : positiveButton2;
				_positiveCount++;
			}

			buttonCtrl.gameObject.SetActive(true);
			buttonCtrl.text = btn.text;
			if (!String.IsNullOrEmpty(btn.name)) {
				buttonCtrl.gameObject.name = btn.name;
			}
			buttonCtrl.onClick.AddListener(() => OnButton(btn));
		}

		/// <summary>
		/// A gems button with a cost asks for confirmation, or for more gems when short.
		/// </summary>
		private void OnButton(Button btn) {
			if (_isClosing || _buttonsDelay > 0f) {
				return;
			}

			if (btn.mode == Button.Mode.Gems && btn.gemsCost > 0) {
				if ((long)Game.instance.user.Gems < btn.gemsCost) {
					PopupUtils.MissingGemsShow();
					return;
				}
				gemsConfirm.gameObject.SetActive(true);
				gemsConfirm.Init((ConfirmGemsPurchaseControl.DialogResult result) => {
					if (result == ConfirmGemsPurchaseControl.DialogResult.Confirm) {
						RunAction(btn);
					}
				});
				return;
			}

			RunAction(btn);
		}

		/// <summary>
		/// A button without an action only closes: onExit still fires then, as for the exit.
		/// </summary>
		private void RunAction(Button btn) {
			if (btn.action != null) {
				_hasInteracted = true;
			}
			if (config.closeBeforeAction) {
				Close();
				if (btn.action != null) {
					btn.action();
				}
				return;
			}
			if (btn.action != null) {
				btn.action();
			}
			if (config.closeOnAction) {
				Close();
			}
		}

		private void OnInfo() {
			if (_itemControl == null || _itemControl.data == null) {
				return;
			}
			ViewDetail view = Game.instance.views.ViewCreate<ViewDetail>();
			view.isPopup = true;
			view.item = _itemControl.data;
			view.ViewShow();
		}

		private void OnShare() {
			if (ScreenshotHelper.instance != null) {
				ScreenshotHelper.instance.Share();
			}
		}

		private void OnExit() {
			Close();
		}

		/// <summary>
		/// Removes the popup from the stack it was opened on; OnDestroy fires onExit when no button
		/// was pressed.
		/// </summary>
		public void Close() {
			if (_isClosing) {
				return;
			}
			_isClosing = true;

			switch (config.layer) {
				case WindowStacksManager.UILayer.Fullscreen:
					WindowManager.instance.RemoveCurrentFullScreenWindow();
					break;
				default:
					WindowManager.instance.RemovePopupWindow(this);
					break;
			}
		}

		private void Update() {
			if (_buttonsDelay > 0f) {
				_buttonsDelay -= Time.deltaTime;
			}
		}

		private void OnGemsChange(object sender, CallbackArg e) {
			UpdateGems();
		}

		private void UpdateGems() {
			if (Game.instance.user == null) {
				return;
			}
			gemsText.text = Utils.FormatNumber((long)Game.instance.user.Gems, ',');
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			if (config == null) {
				return;
			}

			exitButton.onClick.RemoveListener(OnExit);
			infoButton.onClick.RemoveListener(OnInfo);
			shareButton.onClick.RemoveListener(OnShare);
			if (Game.instance != null && Game.instance.user != null) {
				Game.instance.user.Gems.onChange -= OnGemsChange;
			}

			if (!_hasInteracted) {
				Utils.Fire(config.onExit);
			}
		}
	}
}
