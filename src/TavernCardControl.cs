/*
 * Renders one tavern card for either an adventure or a quest held in the base class's data, and
 * decides which panels to show and whether the card can be selected. OnUpdateUI first scans the
 * city's active improvement boosts for a quest-time reduction, which then scales the displayed
 * duration in both layouts. An adventure card opens only when its uid is in the user's
 * "adventures" modifier list, and its per-floor reward slots are filled up to the floor the player
 * has reached. A quest card follows the hero customer's story progress. Cloned reward item
 * controls live under content containers and are destroyed on each refresh and on Shutdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
    public class TavernCardControl : CardControl
    {
        public ImageLoader questImage;

        public TextMeshProUGUI unknownText;

        public TextMeshProUGUI questName;

        public TextMeshProUGUI questTime;

        public Material boostedMaterial;
        public Material unboostedMaterial;

        /// <summary>
        /// Indexed by floor number minus one, so Quest.MAX_ADVENTURE_FLOORS must not be larger than
        /// these five-slot arrays.
        /// </summary>
        public UnityEngine.UI.Image[] adventureRewards = new UnityEngine.UI.Image[5];
        public RectTransform[] adventureRewardsContent = new RectTransform[5];
        public RectTransform adventurePanel;
        public RectTransform questPanel;
        public RectTransform questRewardPanel;
        public UnityEngine.UI.Image questReward;
        public RectTransform questRewardContent;
        /// <summary>
        /// Only the most recent quest reward clone is referenced here, and the clone itself is
        /// removed through DestroyChildren on questRewardContent at the next refresh.
        /// </summary>
        private ItemControl questRewardControl;
        public TextMeshProUGUI questRewardQty;
        public TextMeshProUGUI questLevel;
        public RectTransform questContent;

        public UnityEngine.UI.Image background;
        public Color disabledColor;

        public Sprite interogationMark;

        public ItemControl itemPrefab;

        /// <summary>
        /// Null whenever data is a QuestData, and OnUpdateUI relies on that null to choose the
        /// quest layout instead of the adventure one.
        /// </summary>
        public AdventureData adventureData
        {
            get
            {
                return data is AdventureData ? data as AdventureData : null;
            }
        }

        public QuestData questData
        {
            get
            {
                return data is QuestData ? data as QuestData : null;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Paired with the RemoveListener in Shutdown, so each initialize and shutdown cycle
            // leaves exactly one OnSelection handler attached.
            selectionButton.onClick.AddListener(OnSelection);
        }

        protected override void Shutdown()
        {
            base.Shutdown();
            selectionButton.onClick.RemoveListener(OnSelection);
            // The loop runs over floors 1 to the max, offset by one, and clears every cloned
            // reward item so no item controls outlive the card.
            for (int i = 1; i <= Quest.MAX_ADVENTURE_FLOORS; ++i)
            {
                Utils.DestroyChildren(adventureRewardsContent[i - 1]);
            }
        }

        protected override void OnUpdateUI()
        {
            background.color = Color.white;
            unknownText.color = disabledColor;
            // A fraction of the duration to remove, where 0 means no boost. If several active
            // boosts carry QuestTime, the last one visited replaces the earlier ones rather than
            // adding to them. For example, a val of 0.25 on a 600 s duration shows 450 s.
            float timeReduction = 0.0f;
            foreach(var boost in Game.instance.user.City.boosts.Where(x => x.isActive && x.improvementData != null))
            {
                foreach(var cBoost in boost.improvementData.collectives)
                {
                    if(cBoost.collectiveBoostType == BoostData.CollectiveBoostType.QuestTime)
                    {
                        timeReduction = cBoost.val;
                    }
                }
            }

            if (adventureData != null)
            {
                questImage.LoadAsync(adventureData.uid);

                questPanel.gameObject.SetActive(false);
                adventurePanel.gameObject.SetActive(true);

                // Holds the uids of adventures the user has unlocked. Any adventure not in this
                // list is drawn as an unknown, greyed card.
                var adventures = Game.instance.user.Modifier.value["adventures"] as List<object>;

                gameObject.name = adventureData.uid + "Card";
                if (adventures.Contains(adventureData.uid))
                {

                    unknownText.gameObject.SetActive(false);
                    questContent.gameObject.SetActive(true);
                    questRewardPanel.gameObject.SetActive(true);
                    questImage.gameObject.SetActive(true);
                    selectionButton.enabled = true;
                    questName.text = adventureData.name;
                    // The duration is in seconds and is scaled by the remaining fraction, for
                    // example 1200 s × (1 − 0.1) = 1080 s.
                    questTime.text = Utils.FormatTimeSpan(TimeSpan.FromSeconds((double)(adventureData.duration * (1.0f - timeReduction))));
                    // The boosted material marks the time as reduced whenever any non-zero
                    // reduction applies.
                    questTime.fontSharedMaterial = timeReduction != 0.0f ? boostedMaterial : unboostedMaterial;

                    // The highest floor the player has reached, stored per adventure under
                    // "<uid>_max_floor". Floors above it show a question mark instead of their
                    // reward.
                    long val = (long)Game.instance.user.Modifier.value[adventureData.uid + "_max_floor"];
                    for (int i = 1; i <= Quest.MAX_ADVENTURE_FLOORS; ++i)
                    {
                        // Clears the slot before filling it, so repeated UI updates do not stack
                        // duplicate item clones.
                        Utils.DestroyChildren(adventureRewardsContent[i - 1]);
                        if (i <= val)
                        {
                            AdventureRewardData rewardData = Game.instance.data.FindAdventureRewardData(adventureData.uid, i);
                            // The image slot only carries currency icons. Item and recipe rewards
                            // hide it and place a cloned ItemControl in the content container
                            // instead, and any other type leaves the slot empty.
                            adventureRewards[i - 1].gameObject.SetActive(rewardData.type == AdventureRewardData.Type.Gold || rewardData.type == AdventureRewardData.Type.Gems);

                            switch (rewardData.type)
                            {
                                case AdventureRewardData.Type.Gold:
                                    {
                                        
                                        adventureRewards[i - 1].sprite = Game.instance.assets.GetTexture("icon_coin");
                                        break;
                                    }
                                case AdventureRewardData.Type.Gems:
                                    {
                                        
                                        adventureRewards[i - 1].sprite = Game.instance.assets.GetTexture("icon_gem");
                                        break;
                                    }
                                case AdventureRewardData.Type.Item:
                                    {
                                        var itemData = Game.instance.data.FindItem(rewardData.uid);

                                        // Item and recipe rewards are displayed the same way, as
                                        // an ItemControl bound to the found item data and parented
                                        // into this floor's container.
                                        var itemControl = Clone<ItemControl>(itemPrefab, true);
                                        itemControl.data = itemData;
                                        itemControl.SetParent(adventureRewardsContent[i - 1]);
                                        break;
                                    }
                                case AdventureRewardData.Type.Recipe:
                                    {
                                        var itemData = Game.instance.data.FindItem(rewardData.uid);

                                        var itemControl = Clone<ItemControl>(itemPrefab, true);
                                        itemControl.data = itemData;
                                        itemControl.SetParent(adventureRewardsContent[i - 1]);
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            // A floor not reached yet always shows the question-mark sprite,
                            // whatever its actual reward is.
                            adventureRewards[i - 1].gameObject.SetActive(true);
                            adventureRewards[i - 1].sprite = interogationMark;
                        }
                    }
                }
                else
                {
                    // A locked adventure gets a greyed background, shows the unknown text and
                    // cannot be selected.
                    background.color = disabledColor;
                    unknownText.gameObject.SetActive(true);
                    questContent.gameObject.SetActive(false);
                    selectionButton.enabled = false;
                }
            }
            else
            {
                adventurePanel.gameObject.SetActive(false);
                // Reaching this branch means data is not an AdventureData, so it is treated as a
                // quest and its hero uid is resolved to the user's customer.
                var customer = Game.instance.user.FindCustomerByUid(questData.hero);

                if (customer != null)
                {
                    // Is already unlocked by story progression?
                    if (customer.Story >= questData.index)
                    {
                        // Story acts as the index of the customer's next quest. With a Story of 3,
                        // quests 0 to 2 are shown as done, 3 is selectable, and 4 and higher stay
                        // unknown.
                        questImage.LoadAsync(customer.headTextureName);

                        unknownText.gameObject.SetActive(false);
                        questContent.gameObject.SetActive(true);
                        questPanel.gameObject.SetActive(true);
                        questRewardPanel.gameObject.SetActive(true);
                        questImage.gameObject.SetActive(true);
                        questName.text = Game.instance.text.GetQuestsText(questData);
                        questLevel.text = questData.level.ToString();
                        // Red marks a quest above the customer's current level, but selectability
                        // below depends only on story progress, not on level.
                        questLevel.color = customer.Level.value >= questData.level ? Color.white : Color.red;

                        var reward = Game.instance.data.FindQuestRewardData(questData.uid);

                        // Display quest reward
                        questRewardQty.text = string.Empty;
                        // As with adventures, the image is used only for gold or gems, and the
                        // quantity text is cleared first so unmatched types show none.
                        questReward.gameObject.SetActive(reward.type == QuestRewardData.Type.Gold || reward.type == QuestRewardData.Type.Gems);
                        // Removes the previous item clone before a new one may be added below.
                        Utils.DestroyChildren(questRewardContent);

                        switch (reward.type)
                        {
                            case QuestRewardData.Type.Gold:
                                
                                questReward.sprite = Game.instance.assets.GetTexture("icon_coin");
                                questRewardQty.text = reward.qty.ToString();
                                break;

                            case QuestRewardData.Type.Gems:
                                
                                questReward.sprite = Game.instance.assets.GetTexture("icon_gem");
                                // Gems get a plus sign, so a qty of 5 reads "+5", while gold shows
                                // the bare number.
                                questRewardQty.text = string.Format("+{0}", reward.qty.ToString());
                                break;

                            case QuestRewardData.Type.Item:
                                var item = Game.instance.data.FindItem(reward.uid);

                                questRewardControl = Clone<ItemControl>(itemPrefab, true);
                                questRewardControl.data = item;
                                questRewardControl.SetParent(questRewardContent);

                                questRewardQty.text = reward.qty.ToString();
                                break;

                            case QuestRewardData.Type.Recipe:
                                item = Game.instance.data.FindItem(reward.uid);

                                questRewardControl = Clone<ItemControl>(itemPrefab, true);
                                questRewardControl.data = item;
                                questRewardControl.SetParent(questRewardContent);

                                // A recipe shows a localized label instead of a quantity.
                                questRewardQty.text = Game.instance.text.GetText("roulette_recipe");
                                break;

                            default:
                                // do nothing
                                break;
                        }

                        // Only the quest whose index equals Story is actionable. Lower indices
                        // fall through to the done state.
                        if (customer.Story == questData.index) // is the next one to unlock?
                        {
                            selectionButton.enabled = true;

                            TimeSpan ts = TimeSpan.FromSeconds((double)(questData.duration * (1.0f - timeReduction)));
                            questTime.text = Utils.FormatTimeSpan(ts);
                            questTime.fontSharedMaterial = timeReduction != 0.0f ? boostedMaterial : unboostedMaterial;
                            
                        }
                        else // already done
                        {
                            selectionButton.enabled = false;

                            // A finished quest replaces its time with the "done" text and hides
                            // its reward and portrait.
                            questTime.text = Game.instance.text.GetText("done");
                            background.color = disabledColor;
                            questRewardPanel.gameObject.SetActive(false);
                            questImage.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        // Story is below the quest index here, so a future quest is hidden behind
                        // the unknown text.
                        background.color = disabledColor;
                        unknownText.gameObject.SetActive(true);
                        questContent.gameObject.SetActive(false);
                        questPanel.gameObject.SetActive(false);
                        selectionButton.enabled = false;
                    }
                }
                else
                {
                    // A hero uid with no matching customer is shown as locked.
                    background.color = disabledColor;
                    unknownText.gameObject.SetActive(true);
                    questContent.gameObject.SetActive(false);
                    selectionButton.enabled = false;
                }
            }


        }

        void OnSelection()
        {
            // Marks this card as chosen, and then gives audio feedback that differs by card kind.
            selected = true;

            if(adventureData != null)
            {
                // Adventure cards pass their uid to the mission-location sound, and quest cards
                // play the generic menu-open sound.
                Game.instance.soundManager.PlaySound(eSoundId.eSFX_MissionLocations, adventureData.uid);
            }
            else
            {
                Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
            }
        }
    }
}
