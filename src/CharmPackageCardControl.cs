/*
 * A card for one charm type that shows its name, image, owned count and success-rate bonus, and
 * reports clicks to its owner. data is a CharmsData; OnUpdateUI fills the text and image and calls
 * UpdateCount, while the card list sets the bonus through UpdatePercentage. Selecting the card
 * marks it selected and fires ObjectSelected with its data.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bellanor {
    public class CharmPackageCardControl : CardControl {
        public ImageLoader packImage;
        public TextMeshProUGUI packageName;
        public RectTransform percentPanel;
        public TextMeshProUGUI percentText;
        public TextMeshProUGUI countText;
        public TextMeshProControl shortDescription;

        public System.Action<object> ObjectSelected;

        public List<GameObject> fx;

        private CharmsData charmData {
            get { return data as CharmsData; }
        }

        protected override void Initialize() {
            base.Initialize();
            selectionButton.onClick.AddListener(OnSelection);
        }

        protected override void Shutdown() {
            base.Shutdown();
            selectionButton.onClick.RemoveListener(OnSelection);
        }

        protected override void OnUpdateUI() {
            // The GameObject is renamed to the charm uid.
            name = charmData.uid;

            packageName.text = Game.instance.text.GetCharmText(charmData);
            shortDescription.text = Game.instance.text.GetText("fusion_success_rate");
            shortDescription.SetMaterial("normal");

            packImage.SetMaterial(null);
            packImage.LoadAsync(charmData.uid);

            UpdateCount();
            SetCharmFX(charmData.uid);
        }

        /// <summary>
        /// Only charm1 and charm2 turn on effects, one and two fx entries; other uids leave fx
        /// untouched, and nothing here turns them off, so fx needs at least two entries when charm2
        /// is shown.
        /// </summary>
        private void SetCharmFX(string uid) {
            if (uid.Equals("charm1")) {
                fx[0].SetActive(true);
            } else if (uid.Equals("charm2")) {
                fx[0].SetActive(true);
                fx[1].SetActive(true);
            }
        }

        public void UpdateCount() {
            var charm = Game.instance.user.FindCharmByUid(charmData.uid);
            if (charm != null) {
                // A charm the user does not own shows x0.
                countText.text = "x" + charm.Total;
            } else {
                countText.text = "x" + 0;
            }
        }

        public void UpdatePercentage(float rate) {
            // rate is a fraction clamped to 0..1, so 0.15 shows +15% and 1.4 shows +100%.
            percentText.text = "+" + string.Format("{0:0}%", Mathf.Clamp01(rate) * 100f);
        }

        private void OnSelection() {
            selected = true;
            Utils.Fire<object>(ObjectSelected, data);
        }
    }
}
