/*
 * Binds a UI element to one equipment slot of a hero, chosen by type, and refreshes it whenever
 * that slot reports a change. Setting hero moves the change subscription from the old hero's slot
 * to the new hero's slot and refreshes right away. OnDestroy clears hero so the subscription is
 * dropped.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine;

namespace Bellanor
{
    public class HeroCardEquipmentControl : Control
    {
        /// <summary>
        /// Set type before hero and keep it unchanged while a hero is assigned. The hero setter
        /// looks up the slot through type both when subscribing and when unsubscribing.
        /// </summary>
        public Customer.EquipmentType type { get; set; }

        private Customer _hero;

        public Customer hero
        {
            get
            {
                return _hero;
            }
            set
            {
                if (_hero != null)
                {
                    equipment.callbackContext.onChanges -= OnEquipmentChanges;
                }
                _hero = value;
                if (_hero != null)
                {
                    equipment.callbackContext.onChanges += OnEquipmentChanges;
                    UpdateUI();
                }
            }
        }
        /// <summary>
        /// Maps type to the matching slot on the current hero; types not listed give null.
        /// </summary>
        private CustomerEquipment equipment
        {
            get
            {
                switch (type)
                {
                    case Customer.EquipmentType.Weapon:
                        return hero.Weapon;
                    case Customer.EquipmentType.BodyArmor:
                        return hero.BodyArmor;
                    case Customer.EquipmentType.HelmetArmor:
                        return hero.HelmetArmor;
                    case Customer.EquipmentType.GloveArmor:
                        return hero.GloveArmor;
                    case Customer.EquipmentType.BootArmor:
                        return hero.BootArmor;
                    case Customer.EquipmentType.Usable:
                        return hero.Usable;
                    case Customer.EquipmentType.Jewelry:
                        return hero.Jewel;
                    default:
                        return null;
                }
            }
        }
        public ImageLoader image;

        //
        // Unity messages
        //

        // Use this for initialization
        protected override void Start()
        {
            base.Start();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Goes through the setter so the slot handler is removed.
            hero = null;
        }

        /// <summary>
        /// Every change in the bound slot triggers a refresh.
        /// </summary>
        private void OnEquipmentChanges(System.Object sender, CallbackArgs e)
        {
            UpdateUI();
        }

        //
        // Private methods
        //
        private void UpdateUI()
        {
        }
    }
}
