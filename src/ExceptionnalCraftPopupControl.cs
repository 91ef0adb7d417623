/*
 * A popup that announces a crafted item of notable quality, shows the item with its quality name
 * and material, and offers a paid upgrade by one quality step. Init must run first: it fills the
 * fields, creates the item control and decides whether the upgrade is offered. OnUpgrade checks
 * the gem balance. A Confirm from the embedded ConfirmGemsPurchaseControl raises the local
 * quality, refreshes the display, hides the upgrade button and sends UpgradeLastStoredItem with
 * the slot and the predicted cost. The callback fires on OK, which clears it, or otherwise from
 * OnDestroy.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class ExceptionnalCraftPopupControl : Control
    {
        public TextMeshPro topTitle;
        public RectTransform itemContent;
        public ItemControl itemPrefab;
        public TextMeshPro description;
        public TextMeshPro itemName;
        public Material[] qualities;
        public ButtonController okButton;
        public TextMeshPro upgradeQuality;
        public ButtonController upgradeButton;
        public ConfirmGemsPurchaseControl upgradeConfirm;
        public MissingGemsControl missingGemsPrefab;
        public ParticleSystem fx;
        
        private Action _callback;
        /// <summary>
        /// Computed once in Init and sent to the server as gemsPrediction.
        /// </summary>
        private long _gemsCost;
        private long _quality;
        /// <summary>
        /// The stored slot that the server upgrade command refers to.
        /// </summary>
        private long _slotIndex;
        private InventoryItem _ii;
        private ItemControl _itemControl;

        protected override void Start()
        {
            base.Start();

            okButton.onClick.AddListener(OnExit);
            upgradeButton.onClick.AddListener(OnUpgrade);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            okButton.onClick.RemoveListener(OnExit);
            upgradeButton.onClick.RemoveListener(OnUpgrade);
            Utils.Fire(_callback);
        }

        public void Init(InventoryItem ii, long quality, long slotIndex, Action callback = null)
        {
            _ii = ii;
            _quality = quality;
            _slotIndex = slotIndex;

            this.okButton.text = Game.instance.text.GetText("ok", true).ToUpper();

            this.topTitle.text = Game.instance.text.GetText("high_quality_popup", true).ToUpper();
            this.description.text = Game.instance.text.GetText("high_quality_popup_body", true);

            this.itemName.text = string.Format("{0} {1}", Utils.FormatTitle(Game.instance.data.GetText("item_quality_" + _quality)), Utils.FormatTitle(ii.itemData.name));
            // qualities is indexed directly by the quality level, so it needs an entry for each
            // level shown, including quality+1 when the upgrade is offered.
            this.itemName.fontMaterial = qualities[quality];

            _itemControl = Clone(itemPrefab, true);
            _itemControl.SetParent(itemContent);
            _itemControl.quality = Convert.ToInt32(quality);
            _itemControl.data = ii;

            _callback = callback;

            // The upgrade is offered only strictly between MinQuality and QUALITY5: for example,
            // with MinQuality 1 and quality 3 the button shows the quality-4 name and cost, while
            // an item already at QUALITY5 gets no button.
            if (quality > ii.MinQuality && quality < InventoryItem.QUALITY5)
            {
                upgradeButton.gameObject.SetActive(true);

                _gemsCost = InventoryItem.CalculateRepairCost(ii.itemData, Convert.ToInt32(quality));
                this.upgradeQuality.text = Utils.FormatTitle(Game.instance.data.GetText("item_quality_" + (quality + 1)));
                this.upgradeQuality.fontMaterial = qualities[quality+1];
                this.upgradeButton.text = Utils.FormatNumber(_gemsCost, ',');
            }
            else
            {
                upgradeButton.gameObject.SetActive(false);
            }

        }

        void OnExit()
        {
            Utils.Fire(_callback);
            _callback = null;
            WindowManager.instance.RemovePopupWindow();
        }

        void OnUpgrade()
        {
            // The cost is recomputed from the current _quality for the balance check, while the
            // server receives the _gemsCost computed in Init.
            long gemCost = InventoryItem.CalculateRepairCost(_ii.itemData, Convert.ToInt32(_quality));
            if (Game.instance.user.Gems >= gemCost)
            {
                upgradeConfirm.gameObject.SetActive(true);

                upgradeConfirm.Init((ConfirmGemsPurchaseControl.DialogResult result) =>
                {
                    // Only Confirm is acted on; a Cancel from the confirm control leaves the popup
                    // unchanged.
                    if (result == ConfirmGemsPurchaseControl.DialogResult.Confirm)
                    {
                        fx.Stop();
                        fx.Play();
                        // The local quality and display are raised before the server command is
                        // sent, not in response to it.
                        _quality++;
                        this.itemName.text = string.Format("{0} {1}", Utils.FormatTitle(Game.instance.data.GetText("item_quality_" + _quality)), Utils.FormatTitle(_ii.itemData.name));
                        this.itemName.fontMaterial = qualities[_quality];
                        _itemControl.quality = Convert.ToInt32(_quality);
                        // Hiding the button allows only one upgrade per popup.
                        upgradeButton.gameObject.SetActive(false);

                        Game.instance.ServerSend("command", "UpgradeLastStoredItem", "slot", _slotIndex, "gemsPrediction", _gemsCost);
                    }
                });
            }
            else
            {
                MissingGemsControl missingGemsControl = Clone(missingGemsPrefab);
                WindowManager.instance.SetPopupWindow(missingGemsControl, true, false);
            }
        }
    }
} //namespace
