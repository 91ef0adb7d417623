/*
 * Card for a purchasable package read from data as StarterPackageData. Initialize wires the
 * selection and info buttons, and Shutdown unwires them. OnUpdateUI fills the name, cover, price
 * and, for some package uids, gems, gold and two item icons parsed from the items string. Update
 * refreshes the countdown every frame for time-limited packages, and the info button opens a popup
 * about the package.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Bellanor
{
    public class StarterPackageCardControl : CardControl
    {
        public TMPro.TextMeshProUGUI    expiration;
        public ImageLoader              packImage;
        public TMPro.TextMeshProUGUI    packName;

        public RectTransform            starterPack;
        public RectTransform            advancedPack;

        public TMPro.TextMeshProUGUI    gemsText;
        public TMPro.TextMeshProUGUI    goldText;
        public RectTransform            item1Content;
        public RectTransform            item2Content;
        public TMPro.TextMeshProUGUI    item1Text;
        public TMPro.TextMeshProUGUI    item2Text;
        public TMPro.TextMeshProUGUI    bottomText;
        public TMPro.TextMeshProUGUI    priceText;

        public ButtonController         infoButton;
        public StarterPackageInfoControl infoPrefab;
        public ItemControl              itemPrefab;

        /// <summary>
        /// Null when data is absent or of another type, in which case OnUpdateUI and Update do
        /// nothing.
        /// </summary>
        private StarterPackageData package  { get { return this.data as StarterPackageData; } }

        protected override void Initialize()
        {
            base.Initialize();

            this.selectionButton.onClick.AddListener(OnSelection);

            this.infoButton.onClick.AddListener(OnInfo);
        }

        protected override void Shutdown()
        {
            base.Shutdown();

            this.selectionButton.onClick.RemoveListener(OnSelection);

            this.infoButton.onClick.RemoveListener(OnInfo);
        }

        protected override void OnUpdateUI()
        {
            // Expiration is blanked here and refilled by Update only for time-limited packages;
            // the cover key is the uid plus "pack", e.g. "starter" gives "starterpack", and the
            // price shows usd as e.g. "$4.99 USD".
            if (this.package != null)
            {
                // package expiration
                expiration.text = string.Empty;

                // package name
                packName.text   = this.package.name;

                // pack cover
                this.packImage.LoadAsync( this.package.uid + "pack");

                // Only "starter" and the three listed uids switch layouts; any other uid leaves
                // both panels and the item slots as they already were.
                if (this.package.uid == "starter")
                {
                    this.starterPack.gameObject.SetActive(true);
                    this.advancedPack.gameObject.SetActive(false);
                }
                else if (package.uid == "warrior" || package.uid == "ninja" || package.uid == "wizard")
                {
                    this.starterPack.gameObject.SetActive(false);
                    this.advancedPack.gameObject.SetActive(true);

                    this.gemsText.text  = Utils.FormatNumber(this.package.gems, ',');
                    this.goldText.text  = Utils.FormatNumber(this.package.gold, ',');

                    // Entries are split on ';', each holding a uid, then ':', then a comma list
                    // whose first number is the quality. Example: "a:3,1;b:2" gives uid1 "a" with
                    // quality 3 and uid2 "b" with quality 2. Only the first two entries are used,
                    // and with fewer than two the item slots are not updated.
                    string[] items  = package.items.Split(new char[] { ';' });

                    if (items.Length > 1)
                    {
                        string[]    data1   = items[0].Split(new char[] { ':' });
                        string[]    data2   = items[1].Split(new char[] { ':' });

                        string      uid1    = data1[0];
                        // Each of the first two entries needs a ':' followed by an integer,
                        // otherwise the index access or Convert.ToInt32 throws.
                        int         quality1= Convert.ToInt32(data1[1].Split(new char[] { ',' })[0]);

                        string      uid2    = data2[0];
                        int         quality2= Convert.ToInt32(data2[1].Split(new char[] { ',' })[0]);

                        // item 1
                        Utils.DestroyChildren( this.item1Content, true);

                        // The slot's old children are destroyed just before, so repeated UI
                        // updates do not stack icons.
                        ItemControl item1   = Control.Clone<ItemControl>(this.itemPrefab, false);
                        item1.SetParent( this.item1Content);
                        item1.quality       = quality1;
                        item1.size          = ItemControl.Size.Icon;

                        ItemData idata1     = Game.instance.data.Items[ uid1];
                        item1.data          = idata1;

                        // The quality label comes from the text key "item_quality_" plus the
                        // number, e.g. "item_quality_3", joined with the item name before
                        // formatting.
                        this.item1Text.text = Utils.FormatTitle(string.Format( "{0} {1}",
                                                                               Game.instance.data.GetText( "item_quality_" + quality1),
                                                                               idata1.name));

                        // item 2
                        Utils.DestroyChildren( this.item2Content, true);

                        ItemControl item2   = Control.Clone<ItemControl>(this.itemPrefab, false);
                        item2.SetParent( this.item2Content);
                        item2.quality       = quality2;
                        item2.size          = ItemControl.Size.Icon;

                        ItemData idata2     = Game.instance.data.Items[ uid2];
                        item2.data          = idata2;

                        this.item2Text.text = Utils.FormatTitle(string.Format( "{0} {1}",
                                                                               Game.instance.data.GetText( "item_quality_" + quality2),
                                                                               idata2.name));
                    }
                }

                // pack description
                this.bottomText.text    = Game.instance.text.GetText( "gem_package_learn_more", true);

                // price
                this.priceText.text     = string.Format( "${0} USD", this.package.usd);
            }
        }

        private void OnSelection()
        {
            // Only sets the base class's selected flag.
            this.selected = true;
        }

        private void Update()
        {
            if (this.package != null &&
                this.package.expiresType == StarterPackageData.ExpiresType.TimeLimited)
            {
                TimeSpan    timeSpan    = this.package.timeLeft;
                // Once the remaining time reaches zero the label goes blank instead of showing an
                // expired span.
                expiration.text         = (timeSpan.TotalMilliseconds > 0d) ? string.Format( Game.instance.text.GetText( "time_left", true), Utils.FormatTimeSpan(timeSpan)) : string.Empty;
            }
        }

        private void OnInfo()
        {
            // Each click clones a fresh popup and hands it the same package object.
            StarterPackageInfoControl infoControl  = Control.Clone<StarterPackageInfoControl>(this.infoPrefab, false);
            infoControl.data = this.package;
            WindowManager.instance.SetPopupWindow( infoControl, true, false);
        }
    }
}
