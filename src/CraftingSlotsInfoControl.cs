/*
 * Shows the total time left over the user's running slots. When more than one slot is counted, it
 * also shows an info button that opens a speed-up popup to finish all of them at once. The slot
 * list is cached and dropped whenever the user's slots change, and the control hides itself on
 * Start.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Bellanor
{
    public class CraftingSlotsInfoControl : Control
    {
        public TextMeshProUGUI timeLeft;
        public ButtonController infoButton;
        public PaySpeedUpControl speedUpPrefab;
        List<Slot> _slots;
        List<Slot> slots
        {
            get
            {
                if (this._slots == null)
                {
                    // Keeps slots that hold a uid and are neither done nor locked, so empty fusion
                    // slots are left out.
                    this._slots = Game.instance.user.Slots.Where(x => !x.Done && !x.Locked && !string.IsNullOrEmpty(x.Uid)).ToList();
                }
                return this._slots;
            }
        }

        #region Unity
        protected override void Start()
        {
            base.Start();
            this.gameObject.SetActive(false);
            this.infoButton.onClick.AddListener(this.OnInfo);
            Game.instance.user.Slots.onChildChange += OnSlotsChange;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.infoButton.onClick.RemoveListener(this.OnInfo);
            Game.instance.user.Slots.onChildChange -= OnSlotsChange;
        }

        private void OnSlotsChange(object sender, CallbackArg e)
        {
            // The list is rebuilt lazily on the next read.
            this._slots = null;
        }

        void Update()
        {
            var timespan = new TimeSpan();
            var count = 0;
            foreach (var slot in this.slots)
            {
                // Each slot adds its time left by the same rules as the single-slot timer; slots
                // with 5 and 3 minutes left show 8 minutes.
                if (slot.PausedAt > 0)
                {
                    timespan += TimeSpan.FromMilliseconds(slot.End - slot.PausedAt);
                    count++;
                }
                else if (slot.End.value > 0)
                {
                    if (!slot.isWaitingForServer)
                    {
                        timespan += slot.LocalCompleteAt.Get() - DateTime.Now;
                    }
                    else
                    {
                        timespan += TimeSpan.FromMilliseconds(slot.End - slot.Begin);
                    }
                    count++;
                }
            }

            // The total and button appear only when more than one slot is counted and time is
            // left.
            if (count > 1 && timespan.TotalMilliseconds > 0)
            {
                this.timeLeft.text = Utils.FormatTimeSpan(timespan);
                this.infoButton.gameObject.SetActive(true);
            }
            else
            {
                this.timeLeft.text = string.Empty;
                this.infoButton.gameObject.SetActive(false);
            }
        }

        void OnInfo()
        {
            var popup = Clone<PaySpeedUpControl>(this.speedUpPrefab, false);
            popup.data = this.slots;
            popup.callback = (PaySpeedUpControl.DialogResult result) =>
            {
                if (result == PaySpeedUpControl.DialogResult.Instant)
                {
                    // Builds one entry per slot with its predicted cost, sends them all in a
                    // single command, and subtracts the summed cost; costs 10 and 25 take 35 gems.
                    var allGemCost = new List<Dictionary<string, object>>();
                    long sumGemsUsed = 0;
                    foreach (var slot in this.slots)
                    {
                        long gemCost = slot.instantGemCost;
                        sumGemsUsed += gemCost;
                        Dictionary<string, object> slotInfo = new Dictionary<string, object>();
                        slotInfo.Add("slot", slot.Index);
                        slotInfo.Add("gemsPrediction", gemCost);
                        allGemCost.Add(slotInfo);
                        slot.FinishCrafting();
                    }

                    Game.instance.ServerSend("command", "FinishAllSlotCrafts", "slots", allGemCost);
                    Game.instance.user.Gems.Set(Game.instance.user.Gems - sumGemsUsed);
                }
            };
            WindowManager.instance.SetPopupWindow(popup, false, false);
        }
        #endregion
    }
}
