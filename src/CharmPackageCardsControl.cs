/*
 * Builds one card per charm in the game data and forwards card selections to onObjectSelected.
 * UpdateCharmsRateDict must be called before InitItems, because InitItems reads the rate
 * dictionary for each card's bonus. UpdateData refreshes the owned counts, and ClearItems unhooks
 * the cards and drops both collections, which also happens on destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bellanor {
    public class CharmPackageCardsControl : Control {

        public CharmPackageCardControl charmPackageCardsPrefab;
        public Action<object> onObjectSelected;

        private List<CharmPackageCardControl> items;
        /// <summary>
        /// Copy of the rate increases passed in, keyed by charm uid.
        /// </summary>
        private Dictionary<string, float> charmsRateDict;

        protected override void Start() {
            base.Start();
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            ClearItems();
            Game.instance.adNetworksManager.ResetCallbacks();
        }

        public void InitItems(bool isEnchanting) {
            items = new List<CharmPackageCardControl>();
            foreach (KeyValuePair<string, CharmsData> pair in Game.instance.data.charms) {
                var item = Clone<CharmPackageCardControl>(charmPackageCardsPrefab);
                item.SetParent(this);
                item.data = pair.Value;
                item.UpdatePercentage(GetRateIncrease(pair.Key));
                item.ObjectSelected += OnObjectSelected;
                // When enchanting, the charm0 card is still shown but cannot be selected.
                if (isEnchanting && pair.Key.Equals("charm0")) {
                    item.selectionButton.interactable = false;
                }
                items.Add(item);
            }
        }

        public void UpdateData() {
            for (int i = 0; i < items.Count; i++) {
                items[i].UpdateCount();
            }
        }

        /// <summary>
        /// Afterwards both fields are null, so UpdateData, a rate lookup or another ClearItems
        /// needs UpdateCharmsRateDict and InitItems to run again first.
        /// </summary>
        public void ClearItems() {
            for (int i = 0; i < items.Count; i++) {
                items[i].ObjectSelected -= OnObjectSelected;
            }
            items.Clear();
            items = null;
            charmsRateDict.Clear();
            charmsRateDict = null;
        }

        public void UpdateCharmsRateDict(Dictionary<string, float> charmsRateIncreaseDict) {
            // Copying means later changes to the caller's dictionary do not alter the stored
            // rates.
            charmsRateDict = new Dictionary<string, float>(charmsRateIncreaseDict);
        }

        /// <summary>
        /// A uid missing from the dictionary gets a bonus of 0.
        /// </summary>
        private float GetRateIncrease(string uid) {
            if (charmsRateDict.ContainsKey(uid)) {
                return charmsRateDict[uid];
            }
            return 0;
        }

        private void OnObjectSelected(object data) {
            Utils.Fire<object>(onObjectSelected, data);
        }
    }
}
