/*
 * Fills the daily goal popup with a streak row of day slots, the current goal with its icon and
 * remaining count, and a countdown to the next goal. Start sets the static texts, subscribes to
 * daily goal changes and raises three HUD counters that OnDestroy lowers again, so the two must
 * stay paired. OnUpdateUI redraws the streak row and goal at start and on each change. It also
 * caches whether the daily view is allowed and whether no goal is active, and Update reads those
 * two flags every frame to pick which timer label to write.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace Bellanor
{
    public class DailyStreakPopupControl : Control
    {
        #region editor members

        public TextMeshProUGUI topTitle;
        public ButtonController exitButton;
        public Image[] streakBackground;
        public Image[] fragmentImages;
        public Image[] checkmark;
        public TextMeshProUGUI[] days;
        public Sprite normalBackground;
        public Sprite selectedBackground;
        public TextMeshProUGUI streakDescription;
        public RectTransform goalPanel;
        public ItemControl itemPrefab;
        public RectTransform itemContent;
        public ImageLoader objectiveImage;
        public TextMeshProUGUI dailyGoalText;
        public TextMeshProUGUI middleTimer;
        public TextMeshProUGUI bottomTimer;
        public ImageLoader midFragmentImage;
        public Material desaturate;
        public Material upcomingTextMaterial;
        public Material desaturateText;
        public ButtonController collectButton;

        #endregion

        #region private members

        /// <summary>
        /// Copy of the user's CanSeeDaily flag from the last redraw; Update shows no timer while it
        /// is false.
        /// </summary>
        private bool _active;
        /// <summary>
        /// True when the daily goal has no uid, which the popup treats as waiting for the next
        /// goal.
        /// </summary>
        private bool _goalInCooldown;
        /// <summary>
        /// Created on the first redraw that shows a goal and reused after that.
        /// </summary>
        private ItemControl objectiveItemControl;

        #endregion

        #region MonoBehavior callbacks

        protected override void Start()
        {
            base.Start();

            exitButton.onClick.AddListener(OnExit);
            collectButton.onClick.AddListener(OnExit);

            topTitle.text = Game.instance.text.GetText("daily_goal", true, true);
            streakDescription.text = Game.instance.text.GetText("daily_streak_description", true, true);
            collectButton.text = Game.instance.text.GetText("got_it", true, true);

            var sDay = Game.instance.text.GetText("day", true, true);
            // The localized "day" text is a format string; slot i shows day i + 1.
            for (int i = 0; i < days.Length; i++)
            {
                days[i].text = string.Format(sDay, i + 1);
            }

            Game.instance.user.dailyGoal.callbackContext.onChanges += OnDailyChanges;
            Game.instance.playerHud.shortMenu++;
            Game.instance.playerHud.showGemsMode++;
            Game.instance.playerHud.showGoldMode++;

            OnUpdateUI();
        }

        protected override void OnDestroy()
        {
            Game.instance.user.dailyGoal.callbackContext.onChanges -= OnDailyChanges;
            exitButton.onClick.RemoveListener(OnExit);
            collectButton.onClick.RemoveListener(OnExit);
            Game.instance.playerHud.shortMenu--;
            Game.instance.playerHud.showGemsMode--;
            Game.instance.playerHud.showGoldMode--;
        }

        private void OnDailyChanges(object sender, CallbackArgs e)
        {
            OnUpdateUI();
        }

        private void OnUpdateUI()
        {
            var dailyGoal = Game.instance.user.dailyGoal;
            // The streak cycles every seven days; a streak of 10 gives 3, so slots 0 to 2 are
            // checked, slot 3 is the highlighted current day and slots 4 onward are desaturated.
            var streak = dailyGoal.streak % 7;
            // At position 6, the last day of the cycle, the middle image switches to its bag
            // variant.
            midFragmentImage.LoadAsync(streak == 6 ? "fragment+bag.$ns" : "fragment.$ns");
            // fragmentImages, checkmark and days are indexed with the same i, so each must be at
            // least as long as streakBackground.
            for (int i = 0; i < streakBackground.Length; i++)
            {
                if (i < streak)
                {
                    streakBackground[i].material = null;
                    fragmentImages[i].material = null;
                    days[i].fontSharedMaterial = upcomingTextMaterial;
                    checkmark[i].gameObject.SetActive(true);
                }
                else
                {
                    // Only the current slot keeps full color; later slots get the desaturate
                    // materials.
                    streakBackground[i].material = i == streak ? null : desaturate;
                    fragmentImages[i].material = i == streak ? null : desaturate;
                    days[i].fontSharedMaterial = i == streak ? upcomingTextMaterial : desaturateText;
                    checkmark[i].gameObject.SetActive(false);
                }

                streakBackground[i].sprite = i == streak ? selectedBackground : normalBackground;
            }

            _active = Game.instance.user.CanSeeDaily;
            _goalInCooldown = string.IsNullOrEmpty(dailyGoal.uid);
            middleTimer.gameObject.SetActive(_goalInCooldown);
            goalPanel.gameObject.SetActive(!_goalInCooldown);

            // Goal details are filled only while a goal is active and the daily view is allowed;
            // otherwise the goal text is left as it was.
            if (_active && !_goalInCooldown)
            {
                if (objectiveItemControl == null)
                {
                    objectiveItemControl = Clone<ItemControl>(itemPrefab, true);
                    objectiveItemControl.SetParent(itemContent);
                    objectiveItemControl.size = ItemControl.Size.Small;
                }

                string objective = string.Empty;
                // The localized description is a format string: {0} receives the remaining count,
                // quantity minus current, and {1} receives the target's name where the case
                // supplies one; with quantity 5 and current 2 it gets 3.
                string description = Game.instance.text.GetText(dailyGoal.data.description, true, true);
                string itemName = string.Empty;
                string situationName = string.Empty;
                string improvementName = string.Empty;

                ItemData item = null;
                // Each type code decides where the name comes from and whether the goal shows the
                // item control or the plain image; an unlisted code leaves objective empty.
                switch (dailyGoal.type)
                {
                    case "ci":
                        item = Game.instance.data.FindItem(dailyGoal.what);
                        itemName = item.name;
                        // A positive extra value is a quality level whose localized name is put
                        // before the item name and also passed to the item control.
                        itemName = dailyGoal.extra > 0 ? string.Format("{0} {1}", Game.instance.data.GetText("item_quality_" + dailyGoal.extra), itemName) : itemName;
                        objective = string.Format(description, (dailyGoal.quantity - dailyGoal.current), itemName);
                        objectiveItemControl.gameObject.SetActive(true);
                        objectiveImage.gameObject.SetActive(false);
                        objectiveItemControl.quality = Convert.ToInt32(dailyGoal.extra);
                        objectiveItemControl.data = item;
                        break;
                    case "si":
                        item = Game.instance.data.FindItem(dailyGoal.what);
                        itemName = item.name;
                        itemName = dailyGoal.extra > 0 ? string.Format("{0} {1}", Game.instance.data.GetText("item_quality_" + dailyGoal.extra), itemName) : itemName;
                        objective = string.Format(description, (dailyGoal.quantity - dailyGoal.current), itemName);
                        objectiveItemControl.gameObject.SetActive(true);
                        objectiveImage.gameObject.SetActive(false);
                        objectiveItemControl.quality = Convert.ToInt32(dailyGoal.extra);
                        objectiveItemControl.data = item;
                        break;
                    case "ct":
                        var itemTypeName = Game.instance.text.GetText(dailyGoal.what, true, true);
                        objective = string.Format(description, (dailyGoal.quantity - dailyGoal.current), itemTypeName);
                        objectiveItemControl.gameObject.SetActive(false);
                        objectiveImage.gameObject.SetActive(true);
                        objectiveImage.LoadAsync("itemtype_" + dailyGoal.what);
                        break;
                    case "st":
                        var sitTypeName = Game.instance.text.GetText(dailyGoal.what, true, true);
                        objective = string.Format(description, (dailyGoal.quantity - dailyGoal.current), sitTypeName);
                        objectiveItemControl.gameObject.SetActive(false);
                        objectiveImage.gameObject.SetActive(true);
                        objectiveImage.LoadAsync("itemtype_" + dailyGoal.what);
                        break;
                    case "qt":
                        // This case names an adventure and loads its small image from the
                        // adventure uid.
                        var adventure = Game.instance.data.FindAdventure(dailyGoal.what);
                        situationName = Game.instance.text.GetAdventuresText(adventure);
                        objective = string.Format(description, (dailyGoal.quantity - dailyGoal.current), situationName);
                        objectiveItemControl.gameObject.SetActive(false);
                        objectiveImage.gameObject.SetActive(true);
                        objectiveImage.LoadAsync(adventure.uid + "_small");
                        break;
                    case "qs":
                        item = Game.instance.data.FindItem(dailyGoal.what);
                        itemName = item.name;
                        objective = string.Format(description, (dailyGoal.quantity - dailyGoal.current), itemName);
                        objectiveItemControl.gameObject.SetActive(true);
                        objectiveImage.gameObject.SetActive(false);
                        objectiveItemControl.data = item;
                        break;
                    case "cv":
                        // Only the first improvement of the family supplies the name and the
                        // building icon.
                        var improvements = Game.instance.data.ImprovementFamilies[dailyGoal.what];
                        improvementName = Game.instance.data.FindImprovementName(improvements[0], true);
                        objective = String.Format(description, (dailyGoal.quantity - dailyGoal.current), improvementName);
                        objectiveItemControl.gameObject.SetActive(false);
                        objectiveImage.gameObject.SetActive(true);
                        objectiveImage.LoadAsync("icon_building_" + improvements[0].assetName);
                        break;
                    case "tb":
                        // These two cases format only the remaining count and share the trade
                        // icon.
                        objective = String.Format(description, (dailyGoal.quantity - dailyGoal.current));
                        objectiveItemControl.gameObject.SetActive(false);
                        objectiveImage.gameObject.SetActive(true);
                        objectiveImage.LoadAsync("icon_trade");
                        break;
                    case "tf":
                        objective = String.Format(description, (dailyGoal.quantity - dailyGoal.current));
                        objectiveItemControl.gameObject.SetActive(false);
                        objectiveImage.gameObject.SetActive(true);
                        objectiveImage.LoadAsync("icon_trade");
                        break;
                }

                dailyGoalText.text = objective;
            }
        }

        /// <summary>
        /// Both the exit and collect buttons close the popup through this call.
        /// </summary>
        private void OnExit()
        {
            WindowManager.instance.RemovePopupWindow();
        }

        private void Update()
        {
            var timeString = string.Empty;
            if (_active)
            {
                // Remaining time until the goal's local finish time, recomputed every frame.
                var span = (DateTime) Game.instance.user.dailyGoal.localFinishAt - DateTime.Now;
                timeString = Utils.FormatTimeSpan(span);
            }

            if (!string.IsNullOrEmpty(timeString))
            {
                // While waiting for a new goal, the countdown goes in the middle label, which is
                // shown in place of the goal panel; otherwise it goes below the goal.
                if (_goalInCooldown)
                {
                    middleTimer.text = string.Format("{0} <sprite=0> {1}", Game.instance.text.GetText("next_goal_in", true, true), timeString);
                }
                else
                {
                    bottomTimer.text = string.Format("{0} <sprite=0> {1}", Game.instance.text.GetText("next_goal_in", true, true), timeString);
                }
            }
        }

        #endregion
    }
}
