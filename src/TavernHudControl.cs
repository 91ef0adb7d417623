/*
 * Runs the tavern HUD. Its shop and city buttons move the game state machine to the workshop or
 * the city, and notification badges show finished crafting slots and pending invitations. Start
 * clones the quest slot and special item child controls, subscribes to slot, invitation and
 * tutorial flag changes, and sets the initial badges, city visibility and shop availability.
 * OnDestroy removes those subscriptions and listeners.
 */
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.UI;

namespace Bellanor
{
    public class TavernHudControl : Control
    {
        // Exposed to Unity
        public ButtonController shop;
        public ButtonController city;
        public Image shopNotification;
        public Image cityNotification;
        public QuestSlotsControl questSlotsPrefab;
        public SpecialItemsQuantityControl specialItemsQuantityPrefab;

        // Locals
        private QuestSlotsControl questSlotsControl;
        private SpecialItemsQuantityControl specialItemsQuantityControl;

        protected override void Start()
        {
            base.Start();

            // We have several children objects
            questSlotsControl = Clone<QuestSlotsControl>(questSlotsPrefab);
            questSlotsControl.SetParent(this);

            shop.onClick.AddListener(OnShop);

            // Show the notification when new items are crafted
            Game.instance.user.Slots.onChildChange += OnSlotsChanges;
            // Show the notification when new invitations are received
            Game.instance.user.invitations.onChange += OnInvitationsChange;
            Game.instance.user.Tutorials.Flag1.onChange += OnTutorialChange;

            city.onClick.AddListener(OnCity);

            specialItemsQuantityControl = Clone<SpecialItemsQuantityControl>(specialItemsQuantityPrefab);
            specialItemsQuantityControl.SetParent(this);

            // Update UI
            shopNotification.gameObject.SetActive(Game.instance.user.Slots.Where(x => x.Done == true).Count() > 0);
            // Hide city if it is not unlocked yet
            city.transform.parent.gameObject.SetActive(Game.instance.user.UnlockedCityFromInn());
            // The shop stays non-interactive until the user can leave the inn, and is checked
            // again whenever the tutorial flag changes.
            shop.interactable = Game.instance.user.CanGoOutOfInn();
            UpdateCityNotification();
        }

        void OnTutorialChange(System.Object sender, CallbackArg e)
        {
            shop.interactable = Game.instance.user.CanGoOutOfInn();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Destroy(questSlotsControl);
            Destroy(specialItemsQuantityControl);

            shop.onClick.RemoveListener(OnShop);

            // Removes every click listener from city, not only OnCity.
            city.onClick.RemoveAllListeners();

            Game.instance.user.Slots.onChildChange -= OnSlotsChanges;
            Game.instance.user.invitations.onChange -= OnInvitationsChange;
            Game.instance.user.Tutorials.Flag1.onChange -= OnTutorialChange;
        }

        //////////////////////////////////////////
        // Private
        //////////////////////////////////////////
        void OnSlotsChanges(object sender, CallbackArg e)
        {
            // Any child change in the slots shows the badge, without checking whether a slot is
            // Done.
            shopNotification.gameObject.SetActive(true);
        }

        void OnShop()
        {
            // Transitions only when views are idle. Otherwise the click is ignored, including its
            // sound.
            if (Game.instance.views.IsIdle())
            {
                Game.instance.soundManager.PlaySound(eSoundId.eSFX_GoShop);
                Game.instance.gameMachine.TransitionTo<StateWorkshop>();
            }
        }

        void OnCity()
        {
            if (Game.instance.views.IsIdle())
            {
                // Same idle check as OnShop, with the city sound and the transition to the city
                // state.
                Game.instance.soundManager.PlaySound(eSoundId.eSFX_GoCity);
                Game.instance.gameMachine.TransitionTo<StateCity>();
            }
        }
        void OnInvitationsChange(System.Object sender, CallbackArg e)
        {
            UpdateCityNotification();
        }

        void UpdateCityNotification()
        {
            // The badge is visible while the invitation count is above zero.
            cityNotification.gameObject.SetActive(Game.instance.user.invitations.Count > 0);
        }

    }
}
