/*
 * Builds one CraftingSlotControl per slot of the current shop user, in order, and stops after the
 * first locked slot. A locked slot is left out when visiting or while unlocking is not allowed.
 * Later slot changes and the tutorial flag that allows unlocking add the missing controls.
 */
using System.Linq;
using UnityEngine;

namespace Bellanor
{    
    public class CraftingSlotsControl : Control
    {
        public CraftingSlotControl craftingSlotPrefab;
        public RectTransform content;
        /// <summary>
        /// Taken from the shop user, who may be visited, while unlock checks use the player's own
        /// user.
        /// </summary>
        User _currentUser;
        protected override void Awake()
        {
            base.Awake();
            this._currentUser = Game.instance.currentShopUser;
        }

        protected override void Start()
        {
            base.Start();
            // The flag is watched only while unlocking is not yet allowed.
            if(!Game.instance.user.CanUnlockSlot()) {
                Game.instance.user.Tutorials.Flag1.onChange += OnTutorialChange;
            }
            for (int i = 0; i < this._currentUser.Slots.Count; i++)
            {
                Slot slotData = this._currentUser.Slots[i];
                // Slots open, open, locked, locked give three controls when unlocking is allowed,
                // and two when visiting or when it isn't.
                if (slotData.Locked && (Game.instance.visiting || !Game.instance.user.CanUnlockSlot()))
                {
                    break;
                }
                var ui = Clone<CraftingSlotControl>(craftingSlotPrefab, false);
                ui.data = slotData;
                ui.SetParent(this.content);
                var btn = ui.GetComponentInChildren<ButtonController>();
                if (btn != null)
                {
                    btn.gameObject.name = "CraftingSlotControl" + i;
                }
                
                if (slotData.Locked)
                {
                    break;
                }
            }
            if (!Game.instance.visiting)
            {
                this._currentUser.Slots.onChildChange += OnSlotsUpdate;
            }
        }

        private void OnTutorialChange(object sender, CallbackArg e)
        {
            // Once unlocking is allowed the handler removes itself and adds the now-unlockable
            // slot.
            if (Game.instance.user.CanUnlockSlot())
            {
                Game.instance.user.Tutorials.Flag1.onChange -= OnTutorialChange;
                OnSlotsUpdate(null, null);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this._currentUser.Slots.onChildChange -= OnSlotsUpdate;
            Game.instance.user.Tutorials.Flag1.onChange -= OnTutorialChange;
        }

        void OnSlotsUpdate(object sender, CallbackArg e)
        {
            if(!Game.instance.user.CanUnlockSlot()) {
                return;
            }
            var unlockedSlot = this._currentUser.Slots.Count(x => !x.Locked);
            // Adds controls from the current child count up to one past the unlocked count, capped
            // by the slot count; with three unlocked slots and three children it adds slot 3.
            if (unlockedSlot >= this.content.childCount)
            {
                for (int i2 = this.content.childCount; i2 < (unlockedSlot + 1) && i2 < this._currentUser.Slots.Count; i2++)
                {
                    Slot slot = this._currentUser.Slots[i2];
                    var ui = Clone<CraftingSlotControl>(craftingSlotPrefab, false);
                    ui.data = slot;
                    ui.SetParent(this.content);
                    ui.gameObject.name = "CraftingSlotControl" + i2;

                }
            }
        }
    }
}
