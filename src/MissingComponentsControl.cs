/*
 * Full-screen window listing what an inventory item crafted in a given slot still needs. Start
 * sets the titles and prices, then subscribes to the toggle and buttons, to slot changes, to the
 * inventory count and to every resource's Stored value. The auto-craft toggle is only shown when a
 * sub-item is not of type "si". UpdateUI rebuilds the rows as MissingComponentControl children:
 * normal mode lists the direct resources and up to two sub-items, while auto mode flattens the
 * whole recipe tree with BuildRequirements. Inventory and resource changes only re-check the craft
 * button, and OnCraft hands the craft off to ViewInventory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class MissingComponentsControl : Control
	{
        public TMPro.TextMeshProUGUI topTitle;
        public TMPro.TextMeshProUGUI topWindowName;
        public Material[] qualitiesNameMaterials;

        public TMPro.TextMeshProUGUI autoCraftTitle;
        public RectTransform autoButtonGemPanel;
        public TMPro.TextMeshProUGUI autoButtonGemText;
        public ButtonToggleController autoButton;
        public TMPro.TextMeshProUGUI unlockAutoCraftTitle;
        public ButtonController unlockButton;
        public ConfirmGemsPurchaseControl unlockConfirm;

        public TMPro.TextMeshProUGUI craftingTime;

        public ButtonController craftButton;

        public RectTransform itemContent;
        public MissingComponentControl itemPrefab;
        public MissingGemsControl missingGemsPrefab;
        public ButtonController exitButton;

        /// <summary>
        /// Both inventoryItem and slot must be set before Start runs, because Start dereferences
        /// them; OnDestroy uses slot again to unsubscribe.
        /// </summary>
        public InventoryItem inventoryItem { get; set; }
        public Slot slot { get; set; }

        protected override void Start()
        {
            base.Start();

            topWindowName.text = Game.instance.text.GetText("missing_components");
            topTitle.text = Utils.FormatTitle(inventoryItem.itemData.name);
            // The item's MinQuality, converted to int, picks the title's quality material.
            topTitle.fontSharedMaterial = qualitiesNameMaterials[System.Convert.ToInt32(inventoryItem.MinQuality)];

            autoButton.onToggled += OnAuto;
            unlockButton.onClick.AddListener(OnUnlock);
            craftButton.onClick.AddListener(OnCraft);
            exitButton.onClick.AddListener(OnExit);

            craftButton.text = Game.instance.text.GetText("call_to_action_craft");
            unlockAutoCraftTitle.text = Game.instance.text.GetText("auto_craft_unlock");
            autoCraftTitle.text = Game.instance.text.GetText("auto_craft");
            unlockButton.text = Utils.FormatNumber(Game.instance.data.Constants.autoCraftPrice, ',');
            autoButtonGemText.text = Utils.FormatNumber(Game.instance.data.Constants.autoCraftPriceOnce, ',');
            // The slot's change callback triggers a full rebuild through OnSlotChange; OnDestroy
            // removes this subscription and the resource subscriptions below.
            slot.callbackContext.onChanges += OnSlotChange;

            Game.instance.user.InventoryCount.onChange += OnInventoryChange;
            foreach (Resource r in Game.instance.user.Resources)
                r.Stored.onChange += OnStoredChange;

            // The auto toggle appears only if item1 or item2 refers to an item not of type "si".
            // The unlock button additionally requires that the slot does not already have Auto.
            bool haveSubItems = false;
            if (!string.IsNullOrEmpty(inventoryItem.itemData.item1))
            {
                ItemData item = Game.instance.data.FindItem(inventoryItem.itemData.item1);
                if (item.type != "si")
                    haveSubItems = true;
            }
            if (!string.IsNullOrEmpty(inventoryItem.itemData.item2))
            {
                ItemData item = Game.instance.data.FindItem(inventoryItem.itemData.item2);
                if (item.type != "si")
                    haveSubItems = true;
            }
            autoButton.gameObject.SetActive(haveSubItems);
            unlockButton.gameObject.SetActive(haveSubItems && !slot.Auto);

            // The first build runs after every subscription is in place.
            UpdateUI();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            autoButton.onToggled -= OnAuto;
            unlockButton.onClick.RemoveListener(OnUnlock);
            craftButton.onClick.RemoveListener(OnCraft);
            exitButton.onClick.RemoveListener(OnExit);

            slot.callbackContext.onChanges -= OnSlotChange;

            Game.instance.user.InventoryCount.onChange -= OnInventoryChange;
            foreach (Resource r in Game.instance.user.Resources)
                r.Stored.onChange -= OnStoredChange;
        }

        /// <summary>
        /// Inventory and resource changes only re-evaluate the craft button; the rows are not
        /// rebuilt.
        /// </summary>
        void OnInventoryChange(object sender, CallbackArg e)
        {
            UpdateCraft();
        }

        void OnStoredChange(object sender, CallbackArg e)
        {
            UpdateCraft();
        }

        void OnSlotChange(object sender, CallbackArgs e)
        {
            UpdateUI();
        }

        void UpdateUI()
        {
            if (inventoryItem != null && slot != null)
            {
                // When auto is on, the item must pass the discipline check and then the auto-craft
                // requirement check. The first failure pushes its own warning and switches the
                // toggle off, so at most one warning is shown and the rest of the method sees
                // normal mode.
                if (autoButton.isToggled)
                {
                    if (!inventoryItem.HaveDisciplines(Game.instance.user.CurrentDisciplines, true))
                    {
                        Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("warning_auto_craft_missing_disciplines"), InfoPanel.MessageType.Error);
                        autoButton.isToggled = false;
                    }
                    else if (!inventoryItem.HaveRequirements(1, true, true))
                    {
                        Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("warning_auto_craft_missing_craft"), InfoPanel.MessageType.Error);
                        autoButton.isToggled = false;
                    }
                }

                // The gem-price panel replaces the button text only for a paid one-time
                // auto-craft, meaning auto is toggled on a slot without Auto.
                if (autoButton.isToggled && !slot.Auto)
                {
                    autoButton.text = string.Empty;
                    autoButtonGemPanel.gameObject.SetActive(true);
                }
                else
                {
                    autoButton.text = Game.instance.text.GetText("auto_craft_activate");
                    autoButtonGemPanel.gameObject.SetActive(false);
                }

                // Crafting times are in milliseconds: a value of 90000 becomes a 90-second
                // TimeSpan before formatting.
                float f = autoButton.isToggled ? inventoryItem.craftingTimeAuto : inventoryItem.craftingTime;
                TimeSpan duration = TimeSpan.FromMilliseconds(f);
                craftingTime.text = Utils.FormatTimeSpan(duration);

                // Old rows are destroyed first so a rebuild never stacks duplicates.
                Utils.DestroyChildren(itemContent);

                if (autoButton.isToggled)
                {
                    Dictionary<string, long> dict = new Dictionary<string, long>();
                    BuildRequirements(dict, 1, inventoryItem);
                    foreach (KeyValuePair<string, long> kv in dict)
                    {
                        // Keys that name an item become item rows with quality 0; all other keys
                        // are treated as resource uids.
                        if (Game.instance.data.Items.ContainsKey(kv.Key))
                            AddItemToList(kv.Key, 0, kv.Value);
                        else
                            AddResourceToList(kv);
                    }
                }
                else
                {
                    AddItemsToList(inventoryItem);
                }

                UpdateCraft();
            }
        }

        void UpdateCraft()
        {
            // Auto mode passes true as the second argument to HaveRequirements, normal mode false;
            // the third argument is false in both, unlike the check in UpdateUI, which passes true
            // for both.
            craftButton.interactable = autoButton.isToggled ? inventoryItem.HaveRequirements(1, true, false) : inventoryItem.HaveRequirements(1, false, false);
        }

        /// <summary>
        /// Recursively adds up everything needed to craft quantity units of ii. Each resource
        /// contributes its base amount plus its ModifiedResources entry, times quantity. Sub-items
        /// of type "si" are added as leaves with count times quantity, and other sub-items are
        /// expanded through the user's inventory item with the multiplied count. For example,
        /// quantity 1 needing 2 of a sub-item that needs 3 wood adds 6 wood. Matching keys are
        /// summed, and resources and items share the same dictionary.
        /// </summary>
        public void BuildRequirements(Dictionary<string, long> dict, long quantity, InventoryItem ii)
        {
            foreach (KeyValuePair<string, long> resource in ii.Resources)
            {
                long modifierCount = 0;
                if (ii.ModifiedResources.value.ContainsKey(resource.Key))
                    modifierCount = modifierCount + (long)ii.ModifiedResources.value[resource.Key];

                if (dict.ContainsKey(resource.Key))
                    dict[resource.Key] = dict[resource.Key] + ((resource.Value + modifierCount) * quantity);
                else
                    dict.Add(resource.Key, ((resource.Value + modifierCount) * quantity));
            }

            if (!string.IsNullOrEmpty(ii.itemData.item1))
            {
                if (Game.instance.data.FindItem(ii.itemData.item1).type == "si")
                {
                    if (dict.ContainsKey(ii.itemData.item1))
                        dict[ii.itemData.item1] = dict[ii.itemData.item1] + ii.itemData.i1c * quantity;
                    else
                        dict.Add(ii.itemData.item1, ii.itemData.i1c * quantity);
                }
                else
                {
                    // The multiplier carries down the tree: needing 2 crafts here, each needing
                    // i1c of the sub-item, gives the sub-item 2 × i1c.
                    BuildRequirements(dict, ii.itemData.i1c * quantity, Game.instance.user.FindInventoryItemByUid(ii.itemData.item1));
                }
            }

            if (!string.IsNullOrEmpty(ii.itemData.item2))
            {
                if (Game.instance.data.FindItem(ii.itemData.item2).type == "si")
                {
                    if (dict.ContainsKey(ii.itemData.item2))
                        dict[ii.itemData.item2] = dict[ii.itemData.item2] + ii.itemData.i2c * quantity;
                    else
                        dict.Add(ii.itemData.item2, ii.itemData.i2c * quantity);
                }
                else
                {
                    BuildRequirements(dict, ii.itemData.i2c * quantity, Game.instance.user.FindInventoryItemByUid(ii.itemData.item2));
                }
            }
        }

        /// <summary>
        /// Covers only one level of the recipe. ModifiedResources adjusts both the resource amounts
        /// and the sub-item counts, so an i1c of 2 with a modifier of -1 produces a row asking for
        /// 1. Sub-item rows use the recipe's i1q and i2q qualities.
        /// </summary>
        void AddItemsToList(InventoryItem ii)
        {
            foreach (KeyValuePair<string, long> resource in ii.Resources)
            {
                long modifierCount = 0;
                if (ii.ModifiedResources.value.ContainsKey(resource.Key))
                    modifierCount = modifierCount + (long)ii.ModifiedResources.value[resource.Key];

                AddResourceToList(new KeyValuePair<string, long>(resource.Key, resource.Value + modifierCount));
            }

            if (!string.IsNullOrEmpty(ii.itemData.item1))
            {
                long modifierCount = 0;
                if (ii.ModifiedResources.value.ContainsKey(ii.itemData.item1))
                    modifierCount = modifierCount + (long)ii.ModifiedResources.value[ii.itemData.item1];

                AddItemToList(ii.itemData.item1, ii.itemData.i1q, ii.itemData.i1c + modifierCount);
            }

            if (!string.IsNullOrEmpty(ii.itemData.item2))
            {
                long modifierCount = 0;
                if (ii.ModifiedResources.value.ContainsKey(ii.itemData.item2))
                    modifierCount = modifierCount + (long)ii.ModifiedResources.value[ii.itemData.item2];

                AddItemToList(ii.itemData.item2, ii.itemData.i2q, ii.itemData.i2c + modifierCount);
            }
        }

        /// <summary>
        /// The key is resolved to the user's Resource object, whose Stored value the row compares
        /// with the required amount.
        /// </summary>
        void AddResourceToList(KeyValuePair<string, long> resource)
        {
            MissingComponentControl.ComponentInfo info = new MissingComponentControl.ComponentInfo();
            info.resource = Game.instance.user.FindResourceByUid(resource.Key);
            info.quantity = resource.Value;

            MissingComponentControl c = Clone(itemPrefab);
            c.data = info;
            c.SetParent(itemContent);
        }

        /// <summary>
        /// The row reads info only in its own OnUpdateUI, so data is assigned before the row is
        /// parented into the list.
        /// </summary>
        void AddItemToList(string uid, long quality, long quantity)
        {
            MissingComponentControl.ComponentInfo info = new MissingComponentControl.ComponentInfo();
            info.iData = Game.instance.data.FindItem(uid);
            info.quality = quality;
            info.quantity = quantity;

            MissingComponentControl c = Clone(itemPrefab);
            c.data = info;
            c.SetParent(itemContent);
        }

        void OnUnlock()
        {
            // Gems are checked before the confirmation opens. On confirm, UnlockSlotAutoCraft is
            // sent with the slot Index and the expected price, and the unlock button is hidden
            // straight away without waiting for a reply.
            if ((long)Game.instance.user.Gems >= Game.instance.data.Constants.autoCraftPrice)
            {
                unlockConfirm.gameObject.SetActive(true);

                unlockConfirm.Init(
                    (result) =>
                    {
                        if (result == ConfirmGemsPurchaseControl.DialogResult.Confirm)
                        {
                            Game.instance.ServerSend("command", "UnlockSlotAutoCraft", "slot", slot.Index, "gemsPrediction", Game.instance.data.Constants.autoCraftPrice);
                            unlockButton.gameObject.SetActive(false);
                        }
                    });
            }
            else
            {
                MissingGemsControl c = Clone(missingGemsPrefab);
                WindowManager.instance.SetPopupWindow(c, true);
            }
        }

        void OnAuto()
        {
            // Toggling rebuilds everything, including the requirement validation that may switch
            // the toggle back off.
            UpdateUI();
        }
        void OnCraft()
        {
            // The gem check applies only to a paid one-time auto-craft on a slot without
            // auto-craft, which needs autoCraftPriceOnce gems.
            if (slot.Auto || !autoButton.isToggled || (long)Game.instance.user.Gems >= Game.instance.data.Constants.autoCraftPriceOnce)
            {
                ViewInventory viewInventory = Game.instance.views.GetView<ViewInventory>();
                if (viewInventory != null)
                {
                    WindowManager.instance.RemoveCurrentFullScreenWindow();
                    // The second argument is true only for the paid one-time case, auto toggled on
                    // a slot without Auto; the third argument passes the toggle state itself.
                    viewInventory.CraftItem(inventoryItem, autoButton.isToggled && !slot.Auto, autoButton.isToggled);
                }
            }
            else
            {
                MissingGemsControl c = Clone(missingGemsPrefab);
                WindowManager.instance.SetPopupWindow(c, true);
            }
        }

        void OnExit()
        {
            // Closing removes the current full-screen window; OnDestroy then releases the
            // subscriptions.
            WindowManager.instance.RemoveCurrentFullScreenWindow();
        }
    }
}
