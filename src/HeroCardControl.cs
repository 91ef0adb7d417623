/*
 * Displays one hero as a selectable card. The card's data is a CardInfo that wraps a Customer.
 * Assigning it moves change subscriptions onto the hero's seven equipment slots and onto a quest
 * whose party lists the hero, so any change there re-runs the card refresh. The refresh fills in
 * the name, level bar, equipment state, power and background, and starts an asynchronous load of
 * the hero's body prefab; OnLoadBody parents and animates the body when it arrives. Update
 * rewrites the countdown status text every frame, triggers one extra refresh when a cooldown ends,
 * and now and then plays an alternate idle animation. Initialize and Shutdown register and remove
 * the same listeners.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
    public class HeroCardControl : CardControl
    {
        /// <summary>
        /// Data container.
        /// </summary>
        public class CardInfo
        {
            public HeroControl.Mode mode;
            /// <summary>
            /// Expected to hold a Customer. The hero property casts it with as, so any other
            /// payload makes the card act as if it had no hero.
            /// </summary>
            public object data;
            public QuestData questData;

            public CardInfo(HeroControl.Mode mode, object data, QuestData questData)
            {
                this.mode = mode;
                this.data = data;
                this.questData = questData;
            }
        }

        // Exposed
        public RectTransform heroPrefabHolder;
        public TextMeshProUGUI heroName;
        public TextMeshProUGUI notificationText;
        public Slider heroLevelProgress;
        public TextMeshProUGUI heroLevelProgressText;
        public Image levelProgressFill;

        public RectTransform statusContent;
        public TextMeshProUGUI statusTitleText;

        public Image equipStatus;
        public TextMeshProUGUI equipTitleText;
        public TextMeshProUGUI equipText;
        public Sprite equipOk;
        public Sprite equipBad;
        public Sprite equipBroken;

        public Image powerImage;
        public TextMeshProUGUI powerText;
        public TextMeshProUGUI statusText;

        public Material boostedScoreMaterial;
        public Material unboostedScoreMaterial;

        public Image background;

        public Sprite normalCard;
        public Sprite redCard;

        public Color disabledColor;
        public Material desaturate;
        /// <summary>
        /// Per-card copy of the desaturate material, so shader parameters set on it leave the
        /// shared asset unchanged.
        /// </summary>
        private Material _powersDesaturate;

        /// <summary>
        /// Instance of the loaded body prefab. UpdateHero compares its name to decide whether the
        /// current hero's body is already shown.
        /// </summary>
        private GameObject _heroBody;
        private SkeletonAnimation _skeletonAnim;
        /// <summary>
        /// Seconds of ready idling before idle2 plays, re-rolled after each play. Random.Range with
        /// int arguments excludes the maximum, so this is 5 to 14.
        /// </summary>
        private float _randomAnimTimerInterval;
        /// <summary>
        /// Accumulates Time.deltaTime only while the hero is ready and has an animation, and is
        /// reset each time idle2 starts.
        /// </summary>
        private float _idleTimerAnim;

        /// <summary>
        /// Quest found in the data setter whose party contains this hero. Update reads its
        /// completion time and state while the hero is busy.
        /// </summary>
        private Quest _quest;
        /// <summary>
        /// Async loader for the body prefab, with OnLoadBody as its result handler.
        /// </summary>
        private LoadingReference _bodyReference;
        /// <summary>
        /// Set on every frame that sees a running cooldown, so the first frame after the cooldown
        /// ends runs exactly one full UpdateUI.
        /// </summary>
        private bool _isInCooldown = false;

        //
		// Callbacks
		//
		public override object data
        {
			get
            {
				return base.data;
			}
			// Order matters here. The old hero's handlers must be removed before base.data
			// changes, because hero is derived from data and would afterwards point at the new
			// hero.
			set
            {
                // Remove events from previous data
                if (_quest != null)
                {
                    _quest.callbackContext.onChanges -= onQuestChange;
                }
                if (hero != null)
                {
                    hero.Weapon.callbackContext.onChanges -= OnHeroEquipmentChanges;
                    hero.BodyArmor.callbackContext.onChanges -= OnHeroEquipmentChanges;
                    hero.HelmetArmor.callbackContext.onChanges -= OnHeroEquipmentChanges;
                    hero.GloveArmor.callbackContext.onChanges -= OnHeroEquipmentChanges;
                    hero.BootArmor.callbackContext.onChanges -= OnHeroEquipmentChanges;
                    hero.Usable.callbackContext.onChanges -= OnHeroEquipmentChanges;
                    hero.Jewel.callbackContext.onChanges -= OnHeroEquipmentChanges;
                }
                base.data = value;
                if (data != null)
                {
                    // Checks every user quest that has a positive End or the state done, and
                    // matches it when its party lists this hero's uid.
                    foreach(Quest q in Game.instance.user.Quests)
                    {
                        if(q.End > 0 || (string)q.State == "done")
                        {
                            foreach(string h in q.Party)
                            {
                                if(h == (string)hero.Uid)
                                {
                                    if (_quest != null)
                                    {
                                        // Before a new match is subscribed, the previously held
                                        // quest loses its handler, so at most one quest calls
                                        // onQuestChange at a time.
                                        _quest.callbackContext.onChanges -= onQuestChange;
                                    }
                                    _quest = q;
                                    _quest.callbackContext.onChanges += onQuestChange;
                                    // This break leaves only the party loop. The quest loop keeps
                                    // going, so a later matching quest replaces this one.
                                    break;
                                }
                            }
                        }
                    }
                }
                if (hero != null)
                {
                    hero.Weapon.callbackContext.onChanges += OnHeroEquipmentChanges;
                    hero.BodyArmor.callbackContext.onChanges += OnHeroEquipmentChanges;
                    hero.HelmetArmor.callbackContext.onChanges += OnHeroEquipmentChanges;
                    hero.GloveArmor.callbackContext.onChanges += OnHeroEquipmentChanges;
                    hero.BootArmor.callbackContext.onChanges += OnHeroEquipmentChanges;
                    hero.Usable.callbackContext.onChanges += OnHeroEquipmentChanges;
                    hero.Jewel.callbackContext.onChanges += OnHeroEquipmentChanges;
                    // The GameObject is named after the uid; for example, a uid value "abc" gives
                    // "abcCard".
                    name = hero.Uid.value + "Card";
                }
			}
		}

        //
        // Properties
        //
        private Customer hero
        {
            get
            {
                // Returns the Customer inside the CardInfo, or null when no data is set. The cast
                // uses as, so a payload that is not a Customer also gives null.
                if (data != null)
                {
                    CardInfo cardInfo = data as CardInfo;
                    return cardInfo.data as Customer;
                }
                return null;
            }
        }
        private HeroControl.Mode mode
        {
            get
            {
                CardInfo cardInfo = data as CardInfo;
                return cardInfo.mode;
            }
        }
        private QuestData questData
        {
            get
            {
                if (data != null)
                {
                    CardInfo cardInfo = data as CardInfo;
                    return cardInfo.questData;
                }
                return null;
            }
        }

        //
        // Unity messages
        //

        // Use this for initialization
        protected override void Initialize()
        {
            base.Initialize();

            // A click only marks this card as selected; see OnSelection.
            selectionButton.onClick.AddListener(OnSelection);

            // Instantiate this material to add shader params
            _powersDesaturate = Instantiate(desaturate) as Material;
            // Set on the per-card copy, so other users of the desaturate material are not
            // affected.
            _powersDesaturate.SetFloat("_Contrast", 0);
            _bodyReference = new LoadingReference();
            _bodyReference.OnAsyncResult += OnLoadBody;
            _randomAnimTimerInterval = UnityEngine.Random.Range(5, 15);

            // The notification label also refreshes whenever recent unlocks change, apart from
            // UpdateUI.
            Game.instance.recentUnlockManager.onChange += UpdateNotification;
        }

        protected override void Shutdown()
        {
            base.Shutdown();
            // To remove the callbacks from the hero equipments
            data = null;
            _powersDesaturate = null;

            selectionButton.onClick.RemoveListener(OnSelection);
            // The handler is removed before Unload, so OnLoadBody is no longer invoked for this
            // card.
            _bodyReference.OnAsyncResult -= OnLoadBody;
            _bodyReference.Unload();
            
            Game.instance.recentUnlockManager.onChange -= UpdateNotification;
        }

        protected override void Start()
        {
            base.Start();
            // The status title is set once here; later refreshes do not change it.
            statusTitleText.text = Game.instance.data.GetText("status");

        }

        /// <summary>
        /// A change in any equipment slot re-runs the full card refresh, including the broken or
        /// inadequate state and power.
        /// </summary>
        void OnHeroEquipmentChanges(System.Object sender, CallbackArgs e)
        {
            UpdateUI();
        }
        /// <summary>
        /// A change in the tracked quest also re-runs the full refresh.
        /// </summary>
        void onQuestChange(System.Object sender, CallbackArgs e)
        {
            UpdateUI();
        }

        //
        // Protected methods
        //
        protected override void OnUpdateUI()
        {
            // Without a hero nothing is redrawn, and the card keeps whatever it last showed.
            if (hero != null)
            {
                UpdateHero();
                UpdateEquipment();
                UpdateStatus();
                UpdateNotification();

                selectionButton.interactable = true;
                // When the user must pick a specific hero, only the card whose uid matches stays
                // clickable. Otherwise every card is clickable.
                if (Game.instance.user.ForceSelectHero != null)
                {
                    selectionButton.interactable = Game.instance.user.ForceSelectHero == (string)hero.Uid;
                }
            }
        }

        private void UpdateNotification()
        {
            // Shows the title-formatted "new" text followed by "!" while the recent unlock tracker
            // reports unseen entries for this hero's data, and shows empty text otherwise.
            notificationText.text = (hero != null && Game.instance.recentUnlockManager.customers.HasUnseen(hero.data)) ? string.Format("{0}!", Utils.FormatTitle(Game.instance.text.GetText("new", true))) : string.Empty;
        }

        //
        // Private methods
        //
        private void OnLoadBody(LoadResult result)
        {
            // Any result other than Success leaves the card without a body or animation.
            if (result == LoadResult.Success)
            {
                _heroBody = _bodyReference.Instanciate<GameObject>();
                // Passing false keeps the prefab's local transform relative to the holder instead
                // of preserving its world position.
                _heroBody.transform.SetParent(heroPrefabHolder.transform, false);
                _skeletonAnim = _heroBody.GetComponentInChildren<SkeletonAnimation>();
                if(_skeletonAnim != null)
                {
                    // The animation follows the same cases as the status text. Negative QuestAt is
                    // the busy case and walks. A future LocalNextQuestAt is the cooldown case,
                    // which shows injured if the hero is hurt and idle if not. Every other case
                    // idles.
                    if(hero.QuestAt < 0)
                    {
                        _skeletonAnim.AnimationName = "walking";
                    }
                    else if(hero.LocalNextQuestAt > DateTime.Now)
                    {
                        if (hero.IsInjured)
                        {
                            _skeletonAnim.AnimationName = "injured";
                        }
                        else
                        {
                            _skeletonAnim.AnimationName = "idle";
                        }
                    }
                    else
                    {
                        _skeletonAnim.AnimationName = "idle";
                    }
                }
            }
        }

        private void UpdateHero()
        {
            // The body is reused only if the existing instance came from this hero's prefab.
            // Instances get "(Clone)" appended to the name, so miniAsset "knight" must match
            // "knightCard(Clone)".
            bool bodyLoaded = _heroBody != null
                && _heroBody.name == hero.data.miniAsset + "Card(Clone)";
            if (!bodyLoaded)
            {
                // Otherwise the old body is removed before a new load starts.
                Utils.DestroyChildren(heroPrefabHolder);
            }
            // Reset first so that a locked hero ends up with no name and no max-level label.
            heroLevelProgressText.gameObject.SetActive(false);
            heroName.text = string.Empty;

            if (hero != null && hero.isLocked == false)
            {
                heroLevelProgress.gameObject.SetActive(true);
                if (!bodyLoaded)
                {
                    // Cleared so Update stops driving the old body's animation while the new one
                    // loads.
                    _skeletonAnim = null;
                    _bodyReference.LoadAsync(hero.data.miniAsset + "Card", typeof(GameObject));
                }
                // For example, name "Hero", abbreviation "Lv" and level 3 give "Hero, Lv.3".
                heroName.text = string.Format("{0}, {1}.{2}", hero.data.name, Utils.FormatTitle(Game.instance.text.GetText("abbrevLevel", true)), hero.Level.ToString());
                // Update the level progress
                if (hero.Level >= hero.maxLevel)
                {
                    // At max level the bar is pinned full, with range 0 to 1 and value 1, a gray
                    // fill and the max-level label.
                    heroLevelProgressText.gameObject.SetActive(true);
                    heroLevelProgressText.text = Game.instance.text.GetText("max_level", true);
                    levelProgressFill.sprite = Game.instance.assets.GetTexture("meter_gray");
                    heroLevelProgress.minValue = 0;
                    heroLevelProgress.maxValue = 1;
                    heroLevelProgress.value = 1;
                }
                else
                {
                    heroLevelProgress.minValue = 0;
                    // Below max level, Xp is shown against nextLevelXp; 120 of 300 fills 40% of
                    // the bar. The Slider clamps values outside its range.
                    heroLevelProgress.maxValue = (float)hero.nextLevelXp;
                    heroLevelProgress.value = (float)(long)hero.Xp;
                    levelProgressFill.sprite = Game.instance.assets.GetTexture("meter_green_fill");

                }
            }
        }

        private void UpdateStatus()
        {
            // Defaults for a locked hero are set first and then overridden when the hero is
            // unlocked.
            background.sprite = normalCard;
            background.color = Color.white;

            powerImage.gameObject.SetActive(false);
            statusContent.gameObject.SetActive(false);
            statusText.text = string.Empty;

            if (hero.isLocked == false)
            {
                // The background is red while the hero is busy or LocalNextQuestAt is still in the
                // future, which are the same two cases Update treats as not ready.
                if (hero.QuestAt < 0)
                {
                    background.sprite = redCard;
                }
                else if(hero.LocalNextQuestAt > DateTime.Now)
                {
                    background.sprite = redCard;
                }
                statusContent.gameObject.SetActive(true);
                powerImage.gameObject.SetActive(true);

                // Power is computed from the hero's current powers. A positive boostPower switches
                // the number to the boosted font material.
                Customer.HeroPowerInfo heroPowerInfo = hero.GetHeroPowerInfo(hero.powers);
                powerText.text = Utils.FormatNumber(heroPowerInfo.power);
                
                if (heroPowerInfo.boostPower > 0)
                {
                    powerText.fontSharedMaterial = boostedScoreMaterial;
                }
                else
                {
                    powerText.fontSharedMaterial = unboostedScoreMaterial;
                }
            }
            else
            {
                // A locked hero shows no power text, and the card is tinted with disabledColor.
                powerText.text = string.Empty;
                background.color = disabledColor;
            }
        }

        private void UpdateEquipment()
        {
            // Broken takes priority over inadequate, so a hero with both problems shows only the
            // broken state.
            if (hero.HasBrokenItems)
            {
                equipStatus.sprite = equipBroken;
                equipText.text = Game.instance.data.GetText("broken");
            }
            else if (hero.HasInadequateItems)
            {
                equipStatus.sprite = equipBad;
                equipText.text = Game.instance.data.GetText("inadequate");
            }
            else
            {
                equipStatus.sprite = equipOk;
                equipText.text = Game.instance.data.GetText("ok");
            }
        }

        private void Update()
        {
            // Runs every frame, so countdowns keep ticking even when no data changes.
            if(data == null)
            {
                return;
            }

            if(hero != null && hero.isLocked == false)
            {
                if (hero.QuestAt < 0)
                {
                    string prefix = string.Format("{0}{1}{2}", "<color=red>", Game.instance.text.GetText("quest_preparation_busy", true), "</color>");
                    // While the hero is busy, the countdown runs to the quest's LocalCompleteAt. A
                    // quest in state done shows the completed text instead of a time.
                    TimeSpan subs = _quest.LocalCompleteAt.Get() - DateTime.Now;
                    if((string)_quest.State == "done")
                    {
                        subs = TimeSpan.Zero;
                    }
                    statusText.text = string.Format("{0} {1}", prefix, (string)_quest.State == "done" ? Game.instance.text.GetText("completed", true) : Utils.FormatTimeSpan(subs));
                }
                else if(hero.LocalNextQuestAt > DateTime.Now)
                {
                    // Remembered so that the frame after the cooldown ends can run one full
                    // refresh, which restores the normal background.
                    _isInCooldown = true;

                    // Time left until the hero can quest again. The prefix is red with the healing
                    // text if the hero is injured, and orange with the resting text if not.
                    TimeSpan subs = hero.LocalNextQuestAt.Get() - DateTime.Now;
                    string prefix;
                    if (hero.IsInjured)
                    {
                        prefix = string.Format("{0}{1}{2}", "<color=red>", Game.instance.text.GetText("quest_preparation_healing", true), "</color>");
                    }
                    else
                    {
                        prefix = string.Format("{0}{1}{2}", "<color=orange>", Game.instance.text.GetText("quest_preparation_resting", true), "</color>");
                    }

                    statusText.text = string.Format("{0} {1}", prefix, Utils.FormatTimeSpan(subs));
                }
                else if (_isInCooldown)
                {
                    // One-time refresh for the hero who is now ready. The flag is cleared
                    // afterwards, so the next frame falls through to the ready branch.
                    UpdateUI();
                    _isInCooldown = false;
                }
                else
                {
                    statusText.text = "<color=green>" + Game.instance.text.GetText("quest_preparation_ready", true) + "</color>";
                    // Hero is ready and has anim
                    if (_skeletonAnim != null)
                    {
                        _idleTimerAnim += Time.deltaTime;
                        // When the accumulated time passes the rolled interval and idle2 is not
                        // already playing, idle2 restarts from the beginning, a new interval is
                        // rolled and the timer is reset.
                        if (_idleTimerAnim > _randomAnimTimerInterval
                            && _skeletonAnim.AnimationName != "idle2")
                        {
                            _skeletonAnim.AnimationName = "idle2";
                            _skeletonAnim.Reset();
                            // Subscribed on each play and removed again in AnimComplete, so the
                            // handlers do not pile up.
                            _skeletonAnim.state.Complete += AnimComplete;
                            _randomAnimTimerInterval = UnityEngine.Random.Range(5, 15);
                            _idleTimerAnim = 0;
                        }
                    }
                }
            }
            else
            {
                statusText.text = string.Empty;
            }
        }

        private void AnimComplete(Spine.AnimationState state, int trackIndex, int loopCount)
        {
            // Returns to idle and then unsubscribes from the state that fired, which makes this a
            // one-time handler.
            _skeletonAnim.AnimationName = "idle";
            _skeletonAnim.Reset();
            state.Complete -= AnimComplete;
        }

        private void OnSelection()
        {
            // Only sets the inherited selected flag.
            selected = true;
        }

        private void OnInfo()
        {
            // Opens a detail view for this card's hero.
            ViewDetail view = Game.instance.views.ViewCreate<ViewDetail>();
            view.hero = hero;
            view.ViewShow();
        }
    }
}
