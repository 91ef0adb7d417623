/*
 * Runs the item fusion screen. Without a slot, the player fills five ingredient places from an
 * inventory view, sees a predicted result, and sends FuseItems for a free slot. When slot is set,
 * the screen shows that slot's stored ingredients and result and sends CompleteFusion instead.
 * Picked InventoryItemProxy objects have TempQuantityDelta lowered on pick, raised again on clear,
 * and reset to 0 on exit. Every change goes through UpdateUI, whose OnUpdateUI lazily creates the
 * item controls and then calls UpdateResults; the success and charm rates reuse the same doubling
 * quality weights.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Bellanor
{
    /// <summary>
    /// Dictionary key for one uid and quality pair in the prediction; the struct's default equality
    /// compares both fields.
    /// </summary>
    struct UidQuality
    {
        public string uid;
        public int quality;
        public UidQuality(string uid, int quality)
        {
            this.uid = uid;
            this.quality = quality;
        }
        /// <summary>
        /// Looked up afresh from the game item data on each read; UpdateResults reads it once per
        /// pair.
        /// </summary>
        public long Price
        {
            get
            {
                ItemData itemData = Game.instance.data.FindItem(uid);
                return InventoryItem.FindItemPriceByQuality(itemData, quality);
            }
        }
    }
    public class FusionControl : ObjectControl
    {
        public enum Mode
        {
            SETUP,
            COMPLETION,
        }

        /// <summary>
        /// One possible fusion result and its chance.
        /// </summary>
        public class OutputInfo
        {
            public int quality;
            public ItemData itemData;
            public double probability;
        }

        public TMPro.TextMeshProUGUI topTitle;
        public TMPro.TextMeshProUGUI ingredientsText;
        public TMPro.TextMeshProUGUI resultText;
        public TMPro.TextMeshProUGUI highestProb;
        public TMPro.TextMeshProUGUI highestValue;
        public ButtonController exitButton;

        public RectTransform result1Rect;
        ItemControl result1Item;
        public TMPro.TextMeshProUGUI result1Txt;

        public RectTransform result2Rect;
        ItemControl result2Item;
        public TMPro.TextMeshProUGUI result2Txt;

        InventoryItemProxy ingredient1;
        ItemControl ingredient1Item;
        public RectTransform ingredient1Rect;
        public ButtonController ingredient1Button;

        InventoryItemProxy ingredient2;
        ItemControl ingredient2Item;
        public RectTransform ingredient2Rect;
        public ButtonController ingredient2Button;

        InventoryItemProxy ingredient3;
        ItemControl ingredient3Item;
        public RectTransform ingredient3Rect;
        public ButtonController ingredient3Button;

        InventoryItemProxy ingredient4;
        ItemControl ingredient4Item;
        public RectTransform ingredient4Rect;
        public ButtonController ingredient4Button;

        InventoryItemProxy ingredient5;
        ItemControl ingredient5Item;
        public RectTransform ingredient5Rect;
        public ButtonController ingredient5Button;

        public TMPro.TextMeshProUGUI timeTxt;
        public ButtonController startButton;
        public ButtonController clearButton;

        public ItemControl itemControlPrefab;

        /// <summary>
        /// Toggled for a mythic (enchanting) fusion, where the plain charm cannot be used.
        /// </summary>
        public ButtonToggleController mythicButton;

        /// <summary>
        /// Charm chosen through SelectCharm; null or empty means none, which makes GetCharmRate
        /// return 0.
        /// </summary>
        string _charmUid;

        //-----------------------------------------------------
        Slot _slot;
        /// <summary>
        /// Setting a slot switches the whole screen to that slot's stored fusion and refreshes it
        /// at once; null returns it to local ingredient picking.
        /// </summary>
        public Slot slot
        {
            set
            {
                _slot = value;
                UpdateUI();
            }
            get
            {
                return _slot;
            }
        }

        //-----------------------------------------------------
        ServerCommand _command;

        //-----------------------------------------------------
        protected override void Start()
        {
            base.Start();
            // One command object serves both requests; the handler added before each Send removes
            // itself when the response arrives.
            _command = new ServerCommand();
            topTitle.text = Game.instance.text.GetText("item_fusion");
            ingredientsText.text = Game.instance.text.GetText("ingredients");
            resultText.text = Game.instance.text.GetText("result");
            highestProb.text = Game.instance.text.GetText("highest_probability");
            highestValue.text = Game.instance.text.GetText("highest_value");
        }

        //-----------------------------------------------------
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Shows one ingredient place in one of three states: the slot's stored item at index, a
        /// local pick, or an empty place with its add button. The slot case needs FusionItems to
        /// hold at least five entries.
        /// </summary>
        private void UpdateIngredient(RectTransform rect, ButtonController btn, InventoryItemProxy item, ItemControl itemCtrl, int index)
        {
            if (slot != null)
            {
                var data = Game.instance.data.FindItem(slot.FusionItems[index].Uid);
                itemCtrl.style = ItemControl.Style.NoFx;
                itemCtrl.quality = (int)slot.FusionItems[index].Quality;
                itemCtrl.data = data;
                itemCtrl.gameObject.SetActive(true);
                btn.gameObject.SetActive(false);
            }
            else if (item != null)
            {
                // A local pick is drawn from the proxy itself, so the control's quality is left at
                // 0.
                itemCtrl.quality = 0;
                itemCtrl.style = ItemControl.Style.NoFx;
                itemCtrl.data = item;
                itemCtrl.gameObject.SetActive(true);
                btn.gameObject.SetActive(false);
            }
            else
            {
                itemCtrl.data = null;
                itemCtrl.gameObject.SetActive(false);
                btn.gameObject.SetActive(true);
            }
        }

        //-----------------------------------------------------
        protected override void OnUpdateUI()
        {
            // The seven item controls are cloned from the prefab on the first refresh only, using
            // result1Item as the marker.
            if (result1Item == null)
            {
                result1Item = Clone<ItemControl>(itemControlPrefab);
                result1Item.SetParent(result1Rect);

                result2Item = Clone<ItemControl>(itemControlPrefab);
                result2Item.SetParent(result2Rect);

                ingredient1Item = Clone<ItemControl>(itemControlPrefab);
                ingredient1Item.SetParent(ingredient1Rect);

                ingredient2Item = Clone<ItemControl>(itemControlPrefab);
                ingredient2Item.SetParent(ingredient2Rect);

                ingredient3Item = Clone<ItemControl>(itemControlPrefab);
                ingredient3Item.SetParent(ingredient3Rect);

                ingredient4Item = Clone<ItemControl>(itemControlPrefab);
                ingredient4Item.SetParent(ingredient4Rect);

                ingredient5Item = Clone<ItemControl>(itemControlPrefab);
                ingredient5Item.SetParent(ingredient5Rect);
            }
            // Both results are hidden here, and UpdateResults shows whichever it fills.
            result1Item.gameObject.SetActive(false);
            result2Item.gameObject.SetActive(false);

            UpdateIngredient(ingredient1Rect, ingredient1Button, ingredient1, ingredient1Item, 0);
            UpdateIngredient(ingredient2Rect, ingredient2Button, ingredient2, ingredient2Item, 1);
            UpdateIngredient(ingredient3Rect, ingredient3Button, ingredient3, ingredient3Item, 2);
            UpdateIngredient(ingredient4Rect, ingredient4Button, ingredient4, ingredient4Item, 3);
            UpdateIngredient(ingredient5Rect, ingredient5Button, ingredient5, ingredient5Item, 4);

            if (slot == null)
            {
                clearButton.gameObject.SetActive(true);
                clearButton.text = Game.instance.text.GetText("clear");
                // Clear needs at least one pick. Start needs all five and a free slot on the user,
                // which StartFusion relies on when it reads every ingredient without a null check.
                clearButton.interactable = ingredient1 != null || ingredient2 != null || ingredient3 != null || ingredient4 != null || ingredient5 != null;

                startButton.interactable = ingredient1 != null && ingredient2 != null && ingredient3 != null && ingredient4 != null && ingredient5 != null && Game.instance.user.FindFreeSlot() != null;
                startButton.text = Game.instance.text.GetText("start");
            }
            else
            {
                clearButton.gameObject.SetActive(false);

                // With a slot, the start button becomes the complete action and is always enabled.
                startButton.interactable = true;
                startButton.text = Game.instance.text.GetText("complete");
            }
            UpdateResults();
        }
        void UpdateResults()
        {
            // With a slot, the server's result is shown when slot.Uid is set, with no percentage;
            // an empty Uid hides both result places.
            if (slot != null)
            {
                highestProb.gameObject.SetActive(false);
                highestValue.gameObject.SetActive(false);
                if (!string.IsNullOrEmpty(slot.Uid))
                {
                    result1Rect.gameObject.SetActive(true);
                    var data = Game.instance.data.FindItem(slot.Uid);
                    result1Item.quality = (int)slot.Quality;
                    result1Item.data = data;
                    result1Item.gameObject.SetActive(true);
                    result1Txt.text = string.Empty;

                    result2Rect.gameObject.SetActive(false);
                }
                else
                {
                    result1Rect.gameObject.SetActive(false);
                    result2Rect.gameObject.SetActive(false);
                }
            }
            else
            {
                var ingredients = new List<InventoryItemProxy>();
                ingredients.Add(ingredient1);
                ingredients.Add(ingredient2);
                ingredients.Add(ingredient3);
                ingredients.Add(ingredient4);
                ingredients.Add(ingredient5);

                // Each ingredient weights its uid and its quality: the first occurrence gives 2
                // and each repeat doubles, so 1, 2 or 3 copies give weights 2, 4 or 8.
                var uidCount = new Dictionary<string, float>();
                var qualityCount = new Dictionary<int, float>();

                foreach (var ingredient in ingredients)
                {
                    if (ingredient == null)
                    {
                        continue;
                    }

                    if (uidCount.ContainsKey(ingredient.Uid))
                    {
                        uidCount[ingredient.Uid] *= 2.0f;
                    }
                    else
                    {
                        uidCount[ingredient.Uid] = 2.0f;
                    }

                    if (qualityCount.ContainsKey(ingredient.Quality))
                    {
                        qualityCount[ingredient.Quality] *= 2.0f;
                    }
                    else
                    {
                        qualityCount[ingredient.Quality] = 2.0f;
                    }
                }

                var totalUidCount = 0.0f;
                foreach (var count in uidCount)
                {
                    totalUidCount += count.Value;
                }

                var totalQualityCount = 0.0f;
                foreach (var count in qualityCount)
                {
                    totalQualityCount += count.Value;
                }

                var uidProb = new Dictionary<UidQuality, float>();
                var uidValue = new Dictionary<UidQuality, KeyValuePair<float, float>>();
                
                foreach (var uidEntry in uidCount)
                {
                    foreach (var qualityEntry in qualityCount)
                    {
                        // Every uid is paired with every quality, and a pair's probability is the
                        // product of the two weight shares. Example: uids A, A, B, B, C give A 4,
                        // B 4, C 2 (total 10); qualities 1, 1, 1, 2, 2 give 8 and 4 (total 12); so
                        // (A, 1) gets 4/10 × 8/12 ≈ 0.267.
                        var uidQuality = new UidQuality(uidEntry.Key, qualityEntry.Key);

                        // Calculate the probability of a uid and quality pair
                        var prob = uidEntry.Value / totalUidCount * (qualityEntry.Value / totalQualityCount);

                        // Find out the price by uid and quality
                        var price = uidQuality.Price;

                        uidProb[uidQuality] = prob;
                        // The value map keeps price as key and probability as value, so the
                        // highest-value pick sorts on price while its text still shows that pair's
                        // probability.
                        uidValue[uidQuality] = new KeyValuePair<float, float>(price, prob);
                    }
                }
                // OrderBy is stable, so ties go to the pair enumerated first. With no ingredients
                // both maps are empty, and FirstOrDefault yields a default pair with a null uid,
                // which the checks below treat as no result.
                var maxUidProb = (from x in uidProb.ToList() orderby x.Value descending select x).FirstOrDefault();
                var maxUidValue = (from x in uidValue.ToList() orderby x.Value.Key descending select x).FirstOrDefault();

                ItemData data;
                if (maxUidProb.Key.uid != null)
                {
                    data = Game.instance.data.FindItem(maxUidProb.Key.uid);
                    // The predicted item is shown one quality above the pair's quality, capped at
                    // InventoryItem.QUALITY5.
                    result1Item.quality = Mathf.Min((maxUidProb.Key.quality + 1), InventoryItem.QUALITY5);
                    result1Item.data = data;
                    result1Item.gameObject.SetActive(true);
                    // Rounds to a whole percent: 0.267 shows as "27%".
                    result1Txt.text = string.Format("{0,0:0}%", maxUidProb.Value * 100);
                }
                else
                {
                    result1Item.data = null;
                    result1Item.gameObject.SetActive(false);
                    result1Txt.text = string.Empty;
                }

                if (maxUidValue.Key.uid != null)
                {
                    data = Game.instance.data.FindItem(maxUidValue.Key.uid);
                    result2Item.quality = Mathf.Min((maxUidValue.Key.quality + 1), InventoryItem.QUALITY5);
                    result2Item.data = data;
                    result2Item.gameObject.SetActive(true);
                    result2Txt.text = string.Format("{0,0:0}%", maxUidValue.Value.Value * 100);
                }
                else
                {
                    result2Item.data = null;
                    result2Item.gameObject.SetActive(false);
                    result2Txt.text = string.Empty;
                }
            }
        }
        /// <summary>
        /// Called back by the inventory view. It unhooks itself and closes the view, then stores
        /// the pick in the place chosen by AddIngredient. Finally it lowers the proxy's
        /// TempQuantityDelta by one, counting the pick against that proxy while it sits here.
        /// </summary>
        private void SelectItem(InventoryItemProxy iip)
        {
            var v = Game.instance.views.GetView<ViewInventory>();
            v.onInventoryItemProxySelected -= SelectItem;
            v.ViewClose();
            Game.instance.soundManager.PlaySound(eSoundId.eSFX_CharacterEquip);

            switch (_currentIngredientIndex)
            {
                case 0: ingredient1 = iip; break;
                case 1: ingredient2 = iip; break;
                case 2: ingredient3 = iip; break;
                case 3: ingredient4 = iip; break;
                case 4: ingredient5 = iip; break;
            }
            --iip.TempQuantityDelta;
            UpdateUI();
        }

        /// <summary>
        /// Set by AddIngredient before the inventory view opens and read by SelectItem when the
        /// pick comes back; values 0 to 4.
        /// </summary>
        int _currentIngredientIndex;
        /// <summary>
        /// Opens the inventory in fusion mode and waits for SelectItem. Only one place can be
        /// pending at a time, since a later call overwrites the index.
        /// </summary>
        private void AddIngredient(int index)
        {
            _currentIngredientIndex = index;
            var v = Game.instance.views.ViewCreate<ViewInventory>();
            v.isFusion = true;
            v.onInventoryItemProxySelected += SelectItem;
            v.ViewShow();
            Game.instance.soundManager.PlaySound(eSoundId.eSFX_CardListOpen);
        }

        /// <summary>
        /// Gives each held proxy back the one unit its pick took, so a proxy placed twice gets both
        /// back, then empties all five places.
        /// </summary>
        public void ClearIngredients()
        {
            if (ingredient1 != null)
            {
                ingredient1.TempQuantityDelta++;
                ingredient1 = null;
            }
            if (ingredient2 != null)
            {
                ingredient2.TempQuantityDelta++;
                ingredient2 = null;
            }
            if (ingredient3 != null)
            {
                ingredient3.TempQuantityDelta++;
                ingredient3 = null;
            }
            if (ingredient4 != null)
            {
                ingredient4.TempQuantityDelta++;
                ingredient4 = null;
            }
            if (ingredient5 != null)
            {
                ingredient5.TempQuantityDelta++;
                ingredient5 = null;
            }
            UpdateUI();
        }

        /// <summary>
        /// With a slot, this asks the server to complete that slot. Otherwise it sends the five
        /// picks as u/q entries for the first free slot, and does nothing when none is free.
        /// </summary>
        public void StartFusion()
        {
            if (slot != null)
            {
                _command.onServerResponseEvent += onComplete;
                _command.Send(new object[]
                    {
                        "command", "CompleteFusion",
                        "slot", slot.Index,
                    });
            }
            else
            {
                var sl = Game.instance.user.FindFreeSlot();
                if (sl != null)
                {
                    // Entries follow the places in order, 1 to 5.
                    List<Dictionary<string, object>> items = new List<Dictionary<string, object>>();

                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item["u"] = ingredient1.Uid;
                    item["q"] = ingredient1.Quality;
                    items.Add(item);

                    item = new Dictionary<string, object>();
                    item["u"] = ingredient2.Uid;
                    item["q"] = ingredient2.Quality;
                    items.Add(item);

                    item = new Dictionary<string, object>();
                    item["u"] = ingredient3.Uid;
                    item["q"] = ingredient3.Quality;
                    items.Add(item);

                    item = new Dictionary<string, object>();
                    item["u"] = ingredient4.Uid;
                    item["q"] = ingredient4.Quality;
                    items.Add(item);

                    item = new Dictionary<string, object>();
                    item["u"] = ingredient5.Uid;
                    item["q"] = ingredient5.Quality;
                    items.Add(item);

                    _command.onServerResponseEvent += onStartExit;
                    _command.Send(new object[]
                        {
                            "command", "FuseItems",
                            "slot", sl.Index,
                            "items", items,
                        });
                }
            }
        }
        /// <summary>
        /// Unhooks itself before refreshing, so a later Send does not call it again.
        /// </summary>
        void onComplete()
        {
            _command.onServerResponseEvent -= onComplete;
            UpdateResults();
        }


        /// <summary>
        /// After a successful start the picks belong to the slot, so the exit path drops them and
        /// closes the window.
        /// </summary>
        void onStartExit()
        {
            startButton.gameObject.SetActive(false);
            _command.onServerResponseEvent -= onStartExit;
            onCancelExit();
        }

        /// <summary>
        /// Unlike ClearIngredients, this sets TempQuantityDelta to 0 instead of adding one back,
        /// dropping every pending change on the held proxies. It then closes the current
        /// full-screen window.
        /// </summary>
        public void onCancelExit()
        {
            if (ingredient1 != null)
            {
                ingredient1.TempQuantityDelta = 0;
                ingredient1 = null;
            }
            if (ingredient2 != null)
            {
                ingredient2.TempQuantityDelta = 0;
                ingredient2 = null;
            }
            if (ingredient3 != null)
            {
                ingredient3.TempQuantityDelta = 0;
                ingredient3 = null;
            }
            if (ingredient4 != null)
            {
                ingredient4.TempQuantityDelta = 0;
                ingredient4 = null;
            }
            if (ingredient5 != null)
            {
                ingredient5.TempQuantityDelta = 0;
                ingredient5 = null;
            }

            WindowManager.instance.RemoveCurrentFullScreenWindow();
        }

        /// <summary>
        /// The best quality among the ingredients (the slot's, or the local picks); 0 when there
        /// are none.
        /// </summary>
        public int highestQuality
        {
            get
            {
                int highest = 0;
                foreach (int quality in IngredientQualities())
                {
                    highest = Math.Max(highest, quality);
                }
                return highest;
            }
        }

        /// <summary>
        /// With a slot, all five stored qualities count; without one, only filled places do, so an
        /// empty screen gives an empty list.
        /// </summary>
        List<int> IngredientQualities()
        {
            var qualities = new List<int>();
            if (slot != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    qualities.Add((int)slot.FusionItems[i].Quality);
                }
            }
            else
            {
                foreach (var ingredient in new InventoryItemProxy[] { ingredient1, ingredient2, ingredient3, ingredient4, ingredient5 })
                {
                    if (ingredient != null)
                    {
                        qualities.Add(ingredient.Quality);
                    }
                }
            }
            return qualities;
        }

        /// <summary>
        /// The chance that the result is one quality above the best ingredient: the share of the
        /// best quality in the quality weights (each repeat doubles a weight, as in the
        /// prediction).
        /// </summary>
        public float GetSuccessRate()
        {
            // Example: qualities 1, 1, 2 give weights 4 and 2, total 6; the best quality, 2, gives
            // 2/6 ≈ 0.33.
            var qualityCount = new Dictionary<int, float>();
            foreach (int quality in IngredientQualities())
            {
                qualityCount[quality] = qualityCount.ContainsKey(quality) ? qualityCount[quality] * 2.0f : 2.0f;
            }

            float total = 0.0f;
            foreach (var count in qualityCount)
            {
                total += count.Value;
            }

            int highest = highestQuality;
            // No ingredients give a total of 0 and no entries, so the rate is 0 rather than a
            // division by zero.
            if (total <= 0.0f || !qualityCount.ContainsKey(highest))
            {
                return 0.0f;
            }

            return qualityCount[highest] / total;
        }

        /// <summary>
        /// Rate added by fusion modifiers. This data version has no modifier table (ConstantsData
        /// only carries the fusion weights), so nothing is added.
        /// </summary>
        public float GetModifierRate()
        {
            return 0.0f;
        }

        /// <summary>
        /// The rate the selected charm adds for the next quality up; 0 without a charm.
        /// </summary>
        public float GetCharmRate()
        {
            if (string.IsNullOrEmpty(_charmUid))
            {
                return 0.0f;
            }
            // The charm is valued at one quality above the best ingredient: with best 3 it returns
            // quality4RateIncrease.
            return GetCharmRateIncrease(highestQuality + 1, _charmUid);
        }

        /// <summary>
        /// The rate a charm adds when aiming at quality (1 to 16); 0 for an unknown charm or
        /// quality.
        /// </summary>
        public float GetCharmRateIncrease(int quality, string uid)
        {
            CharmsData charm;
            if (uid == null || !Game.instance.data.charms.TryGetValue(uid, out charm))
            {
                return 0.0f;
            }

            switch (quality)
            {
                case 1: return charm.quality1RateIncrease;
                case 2: return charm.quality2RateIncrease;
                case 3: return charm.quality3RateIncrease;
                case 4: return charm.quality4RateIncrease;
                case 5: return charm.quality5RateIncrease;
                case 6: return charm.quality6RateIncrease;
                case 7: return charm.quality7RateIncrease;
                case 8: return charm.quality8RateIncrease;
                case 9: return charm.quality9RateIncrease;
                case 10: return charm.quality10RateIncrease;
                case 11: return charm.quality11RateIncrease;
                case 12: return charm.quality12RateIncrease;
                case 13: return charm.quality13RateIncrease;
                case 14: return charm.quality14RateIncrease;
                case 15: return charm.quality15RateIncrease;
                case 16: return charm.quality16RateIncrease;
            }
            return 0.0f;
        }

        /// <summary>
        /// Refreshes on every call, even when the same charm is chosen again.
        /// </summary>
        public void SelectCharm(string uid)
        {
            _charmUid = uid;
            UpdateUI();
        }

        public void UnselectCharm()
        {
            // Refreshes only when a charm was set, so repeated unselects do nothing.
            if (_charmUid != null)
            {
                _charmUid = null;
                UpdateUI();
            }
        }

        /// <summary>
        /// Five parameterless entry points for the five add buttons, mapping places 1 to 5 to
        /// indices 0 to 4.
        /// </summary>
        public void AddIngredient1()
        {
            AddIngredient(0);
        }
        public void AddIngredient2()
        {
            AddIngredient(1);
        }
        public void AddIngredient3()
        {
            AddIngredient(2);
        }
        public void AddIngredient4()
        {
            AddIngredient(3);
        }
        public void AddIngredient5()
        {
            AddIngredient(4);
        }
    }
}
