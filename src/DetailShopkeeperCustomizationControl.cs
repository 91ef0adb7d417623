/*
 * Draws one selectable card for a shopkeeper customization, such as a part or a colour, and
 * handles clicking it. Two static dictionaries are shared by every card: the selected uid per
 * family, and the card showing each uid. These let a click in one card redraw the card it
 * replaces. OnDataChanged registers the card and seeds the family's selection from the equipped
 * state. OnUpdateUI reads the shared selection to draw the card pressed or raised. Clear resets
 * both dictionaries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
    public class DetailShopkeeperCustomizationControl : SelectableObjectControl
    {
        /// <summary>
        /// Per-card payload: customization data, optional colour slot, the preview parts container,
        /// and the pressed state.
        /// </summary>
        public class Info
        {
            public ShopkeeperPartsContainer.PartColor partColor;
            public ShopkeeperCustomizationData customizationData;
            public ShopkeeperPartsContainer shopkeeperPartsContainer;
            /// <summary>
            /// Whether the card is drawn pressed; OnUpdateUI refreshes it from the shared selection
            /// whenever the family has an entry.
            /// </summary>
            public bool toggleDown;

            public Info(ShopkeeperCustomizationData customizationData, ShopkeeperPartsContainer.PartColor partColor, ShopkeeperPartsContainer shopkeeper)
            {
                this.customizationData = customizationData;
                this.partColor = partColor;
                this.shopkeeperPartsContainer = shopkeeper;
            }
        };
        /// <summary>
        /// Family to selected uid. A null value means the family was deselected, and the key stays
        /// present.
        /// </summary>
        private static Dictionary<string, string> _selectedCustomizations = new Dictionary<string, string>();
        /// <summary>
        /// Uid to the last card registered for it; a later card with the same uid replaces the
        /// earlier one.
        /// </summary>
        private static Dictionary<string, DetailShopkeeperCustomizationControl> _loadedControls = new Dictionary<string, DetailShopkeeperCustomizationControl>();
        public ButtonController selectionButton;
        public ImageLoader itemImage;
        public Image colorBackground;
        public TextMeshProUGUI contextText;
        public Image gemsIcon;
        public Image background;
        public Sprite cardUp;
        public Sprite cardDown;

        private ServerCommand _command = new ServerCommand();

        protected override void Initialize()
        {
            base.Initialize();
            Game.instance.user.Shopkeeper.callbackContext.onChanges += OnShopkeeperChange;
            selectionButton.onClick.AddListener(OnSelection);
        }
        
        protected override void Shutdown()
        {
            base.Shutdown();
            data = null;
            Game.instance.user.Shopkeeper.callbackContext.onChanges -= OnShopkeeperChange;
            selectionButton.onClick.RemoveListener(OnSelection);
        }

        void OnShopkeeperChange(object sender, CallbackArgs e)
        {
            UpdateUI();
        }

        /// <summary>
        /// Null when there is no data; this code assumes the data is always an Info.
        /// </summary>
        private ShopkeeperCustomizationData cData { get { return (data != null) ? (data as Info).customizationData : null; } }
        private Material ItemMaterial
        {
            get
            {
                Info info = data as Info;
                // Colour cards look up their material by colour slot and uid; any other card has
                // no material.
                if (info != null && info.partColor != ShopkeeperPartsContainer.PartColor.Invalid)
                    return ShopkeeperPartsContainer.PartsColors[(data as Info).partColor][cData.uid].material;

                return null;
            }
        }

        protected override void OnDataChanged(object oldValue, object newValue)
        {
            if(data != null)
            {
                Info info = data as Info;
                info.toggleDown = false;
                if (cData != null)
                {
                    _loadedControls[cData.uid] = this;
                    // Only the first card seen in a family reads the equipped state. Once the key
                    // exists, even with a null value, the shared selection decides.
                    if (!_selectedCustomizations.ContainsKey(cData.family))
                    {
                        info.toggleDown = Game.instance.user.Shopkeeper.IsCustomizationEquiped(cData);
                        if (info.toggleDown)
                        {
                            _selectedCustomizations[cData.family] = cData.uid;
                        }
                    }
                }
            }
        }

        protected override void OnUpdateUI()
        {
            if(cData != null)
            {
                // Free items (cost 0) count as owned even when not unlocked.
                bool owned = Game.instance.user.Shopkeeper.IsCustomizationUnlocked(cData) || cData.cost == 0;
                bool equiped = Game.instance.user.Shopkeeper.IsCustomizationEquiped(cData);
                gemsIcon.gameObject.SetActive(false);
                if (owned)
                {
                    contextText.text = equiped ? Game.instance.text.GetText("customization_equiped") : Game.instance.text.GetText("customization_owned");
                }
                else
                {
                    long actualCost = cData.cost;
                    // The price doubles below the required level: cost 50 with required level 10
                    // shows 100 to a level 7 user.
                    if (Game.instance.user.Level < cData.level)
                        actualCost *= 2;
                    contextText.text = Utils.FormatNumber(actualCost, ',');
                    gemsIcon.gameObject.SetActive(true);
                }

                Info info = data as Info;
                // Without a family entry, the pressed state keeps the value set in OnDataChanged.
                if (_selectedCustomizations.ContainsKey(cData.family))
                {
                    info.toggleDown = _selectedCustomizations[cData.family] == cData.uid;
                }
                background.sprite = info.toggleDown ? cardDown : cardUp;

                if (!string.IsNullOrEmpty(cData.uid))
                {
                    itemImage.gameObject.SetActive(true);
                    // Without a material, the icon is loaded by uid and untinted. With a material,
                    // a shared family icon is tinted with the material's colour; families outside
                    // the five listed load no new icon.
                    if (ItemMaterial == null)
                    {
                        itemImage.SetColor(Color.white);
                        itemImage.SetMaterial(null);
                        itemImage.LoadAsync(cData.uid);
                    }
                    else
                    {
                        itemImage.SetColor(ItemMaterial.color);
                        switch (cData.family)
                        {
                            case "color_skin":
                                itemImage.LoadAsync("icon_skin_color");
                                break;
                            case "color_hair":
                                itemImage.LoadAsync("icon_hair_color");
                                break;
                            case "color_shirt":
                                itemImage.LoadAsync("icon_shirt");
                                break;
                            case "color_pants":
                                itemImage.LoadAsync("icon_pants");
                                break;
                            case "color_eyes":
                                itemImage.LoadAsync("icon_eye_color");
                                break;
                        }
                        itemImage.SetMaterial(ItemMaterial);
                    }
                }
                else
                {
                    itemImage.gameObject.SetActive(false);
                }
            }
        }
        
        void OnSelection()
        {
            Info info = data as Info;
            // Clicking a pressed card deselects it: it unequips on the server only if equipped,
            // removes the part from the preview, and clears the family's selection.
            if (info != null && info.toggleDown)
            {
                if(cData != null && Game.instance.user.Shopkeeper.IsCustomizationEquiped(cData))
                    _command.Send(new object[] { "command", "UnequipShopkeeperCustomization", "family", cData.family });

                info.shopkeeperPartsContainer.UnEquipPart(cData);
                _selectedCustomizations[cData.family] = null;
            }
            else if (cData != null)
            {
                DetailShopkeeperCustomizationControl prevLoadedControl = null;
                // Looks up the card previously selected in this family so it can be redrawn raised
                // after the selection moves.
                if (_selectedCustomizations.ContainsKey(cData.family))
                {
                    string prevCustomTypeUid = _selectedCustomizations[cData.family];
                    if (prevCustomTypeUid != null && _loadedControls.ContainsKey(prevCustomTypeUid))
                    {
                        prevLoadedControl = _loadedControls[prevCustomTypeUid];
                    }
                }
                _selectedCustomizations[cData.family] = cData.uid;

                if (prevLoadedControl != null)
                {
                    prevLoadedControl.UpdateUI();
                }
            }

            // Flips the local flag; the previously selected card reads the shared selection in its
            // own UpdateUI.
            info.toggleDown = !info.toggleDown;
            selected = true;
        }
        
        /// <summary>
        /// Empties both shared dictionaries, so later cards seed their family selection again from
        /// the equipped state.
        /// </summary>
        new public static void Clear()
        {
            _selectedCustomizations.Clear();
            _loadedControls.Clear();
        }
    }
}
