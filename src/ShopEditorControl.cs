/*
 * Drives the shop floor and wall editor. Two strips of tile buttons page through the floor or wall
 * customizations the user may see, and picking a tile makes it selectedData, whose setter switches
 * the shop view's painter and loads the matching texture. Initialize wires buttons and tile events
 * and registers with ViewShop; Shutdown undoes that and clears cached state. Apply saves painted
 * tiles at once for unlocked items, otherwise it first offers a gem or gold purchase. Close
 * destroys the editor and returns the shop view and HUD to normal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Bellanor
{
	public class ShopEditorControl : Control
	{
		// Floors
		public RectTransform floorContent;
		/// <summary>
		/// Fixed set of floor tile buttons; its length is the page size when paging through the
		/// floor list.
		/// </summary>
		public ShopEditorFloorTileControl[] floorTiles;

		// Walls
		public RectTransform wallContent;
		public ShopEditorWallTileControl[] wallTiles;

		// Top buttons
		public ButtonController nextTiles;
		public ButtonController prevTiles;
		public ButtonController toggleFloorWall;
		public Image floorWallImage;
		public Sprite floorOn;
		public Sprite wallOn;

		// Bottom Buttons
		public ButtonController cancelButton;
		public ButtonController rotateButton;
		public ButtonController modulesButton;
		public Image modulesImage;
		public ButtonController applyButton;
		public ButtonController exitButton;
		public Sprite modulesOn;
		public Sprite modulesOff;

		// Data
		ShopCustomizationData _prevOtherModeData = null;
		ShopCustomizationData _selectedData = null;
		public ShopCustomizationData selectedData { get { return _selectedData; }
			set {
				// A type change between two non-null selections keeps the old one as the
				// other-mode memory and resets the painter's placement.
				if (_selectedData != null && value != null && _selectedData.type != value.type)
				{
					// New mode selected, reset paint position
					_prevOtherModeData = _selectedData;
					_viewShop.currentPainter.ResetPlacement();
				}
				_selectedData = value;
				if (_selectedData != null)
				{
					// The first non-null selection sets the starting mode from its type, picks the
					// matching painter and starts painting; later selections skip this step and
					// only load textures and refresh the UI.
					if (!_isInitialized)
					{
						_isInitialized = true;
						_mode = _selectedData.type == ShopCustomizationData.Type.Floor ? Mode.Floor : Mode.Wall;
						_viewShop.SetWallPainter(_mode == Mode.Wall);
						_viewShop.currentPainter.StartPaint();
						_viewShop.currentPainter.ResetPlacement();
					}
					// The texture name is a shop prefix followed by the selection's texture value,
					// loaded asynchronously.
					_viewShop.currentPainter.LoadTextureAsync(string.Format("shop{0}", _selectedData.texture));
					UpdateUI();
				}
			}
		}

		// Navigation
		int _indexFloor = 0;
		List<ShopCustomizationData> _floors;
		int _indexWall = 0;
		List<ShopCustomizationData> _wall;

		Mode _mode;
		ViewShop _viewShop;
		bool _modulesOn = false;

		bool _isInitialized = false;

		enum Mode
		{
			Floor,
			Wall
		}

		//==========================================
		//
		//==========================================
		protected override void Initialize()
		{
			base.Initialize();

			// Bottom Buttons
			cancelButton.onClick.AddListener(OnCancel);
			cancelButton.text = Game.instance.text.GetText("cancel");

			rotateButton.onClick.AddListener(OnRotate);
			rotateButton.text = Game.instance.text.GetText("flip");

			modulesButton.onClick.AddListener(OnModulesToggle);
			modulesButton.text = Game.instance.text.GetText("module_card_furnitures");
			modulesImage.sprite = modulesOn;

			applyButton.onClick.AddListener(OnApply);
			applyButton.text = Game.instance.text.GetText("apply");

			// Top Buttons
			nextTiles.onClick.AddListener(OnNext);
			prevTiles.onClick.AddListener(OnPrev);
			toggleFloorWall.onClick.AddListener(OnWallFloor);
			exitButton.onClick.AddListener(OnExit);

			// Get Shop View
			_viewShop = Game.instance.views.GetLayoutView<ViewShop>();
			_viewShop.shopEditor = this;

			// Floor list selection
			foreach (var floorTile in floorTiles)
			{
				floorTile.onSelected += OnSelectedChange;
			}

			foreach (var wallTile in wallTiles)
			{
				wallTile.onSelected += OnSelectedChange;
			}
		}

		protected override void Shutdown()
		{
			base.Shutdown();

			_viewShop.currentPainter.gameObject.SetActive(false);
			_viewShop.shopEditor = null;

			cancelButton.onClick.RemoveListener(OnCancel);
			rotateButton.onClick.RemoveListener(OnRotate);
			modulesButton.onClick.RemoveListener(OnModulesToggle);
			applyButton.onClick.RemoveListener(OnApply);
			nextTiles.onClick.RemoveListener(OnNext);
			prevTiles.onClick.RemoveListener(OnPrev);
			toggleFloorWall.onClick.RemoveListener(OnWallFloor);
			exitButton.onClick.RemoveListener(OnExit);

			foreach (var floorTile in floorTiles)
			{
				floorTile.onSelected -= OnSelectedChange;
			}

			foreach (var wallTile in wallTiles)
			{
				wallTile.onSelected -= OnSelectedChange;
			}

			// Resetting these lets the next first selection set the mode again. The cached lists
			// are rebuilt on next access, so newly unlocked exclusive items then appear.
			_modulesOn = false;
			_selectedData = null;
			_prevOtherModeData = null;
			_isInitialized = false;
			_floors = null;
			_wall = null;
		}

		public void Close()
		{
			Destroy(this);

			ViewShop viewShop = Game.instance.views.GetLayoutView<ViewShop>();
			viewShop.mode = ViewShop.ShopMode.eShopMode;
			Game.instance.playerHud.ShowUI(true, false);
			// The short menu counter goes down by one on every Close.
			--Game.instance.playerHud.shortMenu;
		}

		void OnSelectedChange(ShopCustomizationData cData)
		{
			selectedData = cData;
		}

		void UpdateUI()
		{
			// Only the current mode's list is refreshed; its strip is shown and the other strip
			// hidden.
			if (_mode == Mode.Floor)
			{
				UpdateFloorList();
				floorWallImage.sprite = floorOn;
			}
			else
			{
				UpdateWallList();
				floorWallImage.sprite = wallOn;
			}

			floorContent.gameObject.SetActive(_mode == Mode.Floor);
			wallContent.gameObject.SetActive(_mode == Mode.Wall);

			// The flip button is offered only in wall mode.
			rotateButton.gameObject.SetActive(_mode == Mode.Wall);
		}

		void OnNext()
		{
			if (_mode == Mode.Floor)
			{
				// Paging goes through the index property, which ignores any move past either end
				// of the list.
				indexFloor++;
			}
			else
			{
				indexWall++;
			}
		}

		void OnPrev()
		{
			if (_mode == Mode.Floor)
			{
				indexFloor--;
			}
			else
			{
				indexWall--;
			}
		}

		void OnSelection(ShopCustomizationData cData)
		{
			_selectedData = cData;
			UpdateUI();
		}

		void OnCancel()
		{
			Close();
			Game.instance.views.ViewCreate<ViewModules>().ViewShow();
		}

		void OnExit()
		{
			Close();
		}

		void OnRotate()
		{
			_viewShop.currentPainter.Flip(true);
		}

		void OnModulesToggle()
		{
			_modulesOn = !_modulesOn;
			_viewShop.ShowModules(_modulesOn);
			modulesImage.sprite = _modulesOn ? modulesOff : modulesOn;
		}

		void OnApply()
		{
			// Unlocked items are saved at once. Locked items with a positive gem cost ask for
			// gems; every other locked item asks for gold.
			if (Game.instance.user.ShopCustomizations.IsUnlocked(selectedData))
			{
				_viewShop.currentPainter.Apply();
				SaveEdit();
			}
			else if (selectedData.cost > 0)
			{
				ShowGemsPopup();
			}
			else
			{
				ShowGoldPopup();
			}
		}

		void ShowGoldPopup()
		{
			AlertPopupControl.Config config = new AlertPopupControl.Config();
			config.isFullscreen = true;
			config.ignoreUnselect = true;
			config.topImage = string.Format("icon_shop{0}", selectedData.uid);
			config.title = Game.instance.text.GetText("gold_purchase_confirm_title");
			config.body = Game.instance.text.GetText("gold_purchase_confirm_message");
			config.onExit = () => { };
			config.button1 = new AlertPopupControl.Button();
			config.button1.mode = AlertPopupControl.Button.Mode.Negative;
			config.button1.text = Game.instance.text.GetText("cancel");
			config.button1.action = () => { };
			config.button2 = new AlertPopupControl.Button();
			config.button2.mode = AlertPopupControl.Button.Mode.Gold;
			config.button2.goldCost = selectedData.costGold;
			config.button2.text = Utils.abreviateNumber(selectedData.costGold);
			// Confirming applies the painting locally, then sends two separate commands: the
			// purchase first, then the edit.
			config.button2.action = () =>
				{
					_viewShop.currentPainter.Apply();
					UnlockCustomization();
					SaveEdit();
				};
			AlertPopupControl.Show(config);
		}

		void ShowGemsPopup()
		{
			AlertPopupControl.Config config = new AlertPopupControl.Config();
			config.isFullscreen = true;
			config.ignoreUnselect = true;
			config.topImage = string.Format("icon_shop{0}", selectedData.uid);
			config.title = Game.instance.text.GetText("gems_purchase_confirm_title");
			config.body = Game.instance.text.GetText("gems_purchase_confirm_message");
			config.onExit = () => { };
			config.button1 = new AlertPopupControl.Button();
			config.button1.mode = AlertPopupControl.Button.Mode.Negative;
			config.button1.text = Game.instance.text.GetText("cancel");
			config.button1.action = () => { };
			config.button2 = new AlertPopupControl.Button();
			config.button2.mode = AlertPopupControl.Button.Mode.Gems;
			config.button2.gemsCost = selectedData.cost;
			config.button2.text = Utils.FormatNumber(selectedData.cost);
			config.button2.action = () =>
				{
					_viewShop.currentPainter.Apply();
					UnlockCustomization();
					SaveEdit();
				};
			AlertPopupControl.Show(config);
		}

		void UnlockCustomization()
		{
			Game.instance.ServerSend("command", "ShopPurchaseCustomization", "customization", selectedData.uid);
		}

		void SaveEdit() {
			// Sends the painter's current tile placement together with a flag telling floor from
			// wall.
			Game.instance.ServerSend("command", "ShopEditCustomization", "tiles", _viewShop.currentPainter.GetTilesPlacement(), "isFloor", selectedData.type == ShopCustomizationData.Type.Floor);
		}

		void OnWallFloor()
		{
			_mode = _mode == Mode.Floor ? Mode.Wall : Mode.Floor;
			_viewShop.SetWallPainter(_mode == Mode.Wall);

			// With no remembered selection of the other type, the first item of that type's list
			// is taken; in both cases the selectedData setter reloads the texture and the UI.
			if (_prevOtherModeData == null)
			{
				if (_mode == Mode.Floor)
				{
					selectedData = floors[0];
				}
				else
				{
					selectedData = walls[0];
				}
			}
			else
			{
				selectedData = _prevOtherModeData;
			}
		}

		public void OnTextureClick(RawImage image)
		{
			_viewShop.currentPainter.SetTexture(image.texture);
		}

		void UpdateFloorList()
		{
			int index = 0;
			// Fills the buttons in order from the page start; with a start of 3 and 4 buttons, the
			// buttons show floors 3 to 6.
			for (int i = indexFloor; i < floorTiles.Length + indexFloor; ++i)
			{
				ShopEditorFloorTileControl floorTile = floorTiles[index];
				floorTile.highlight = (floors[i] == selectedData);
				floorTile.data = floors[i];
				index++;
			}
		}

		void UpdateWallList()
		{
			int index = 0;
			for (int i = indexWall; i < wallTiles.Length + indexWall; ++i)
			{
				ShopEditorWallTileControl wallTile = wallTiles[index];
				wallTile.highlight = (walls[i] == selectedData);
				wallTile.data = walls[i];
				index++;
			}
		}

		int indexFloor
		{
			get
			{
				return _indexFloor;
			}
			set
			{
				// Accepted values run from 0 to the list count minus the tile count; with 10
				// floors and 4 tiles that is 0 to 6. Any other value is ignored and nothing is
				// redrawn.
				if (_indexFloor != value && value >= 0
					&& value <= floors.Count - floorTiles.Length)
				{
					_indexFloor = value;
					UpdateFloorList();
				}
			}
		}

		List<ShopCustomizationData> floors
		{
			get
			{
				if (_floors == null)
				{
					// Built once and cached: floors that are not exclusive, plus exclusive floors
					// the user has unlocked.
					_floors = Game.instance.data.ShopCustomizations
						.Where(x => x.type == ShopCustomizationData.Type.Floor && (!x.exclusive || Game.instance.user.ShopCustomizations.IsUnlocked(x)))
						.ToList();
				}
				return _floors;
			}
		}

		int indexWall
		{
			get
			{
				return _indexWall;
			}
			set
			{
				// Same bounds as indexFloor, applied to the wall list and the wall tile count.
				if (_indexWall != value && value >= 0
					&& value <= walls.Count - wallTiles.Length)
				{
					_indexWall = value;
					UpdateWallList();
				}
			}
		}

		List<ShopCustomizationData> walls
		{
			get
			{
				if (_wall == null)
				{
					// Built once and cached: walls that are not exclusive, plus exclusive walls
					// the user has unlocked.
					_wall = Game.instance.data.ShopCustomizations
						.Where(x => x.type == ShopCustomizationData.Type.Wall && (!x.exclusive || Game.instance.user.ShopCustomizations.IsUnlocked(x)))
						.ToList();
				}
				return _wall;
			}
		}
	}
}
