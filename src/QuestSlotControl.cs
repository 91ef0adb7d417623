/*
 * Drives one quest slot button: it mirrors a Quest's lock, progress and completion state in
 * sprites and overlays, and turns clicks into unlock, complete, speed-up or patron-selection
 * actions. Assigning data moves the quest change subscription to the new quest, and each change
 * triggers UpdateUI, whose OnUpdateUI sets sprites and overlays. Update recomputes the timer, idle
 * prompt and progress bar every frame. Clicks send server commands through one ServerCommand
 * created in Start. Completing a quest registers a one-shot chest event listener and a response
 * handler, which together open ViewQuest with any chest received.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Bellanor
{
	public class QuestSlotControl : ObjectControl
	{
        public ImageLoader questContent;
        public TextMeshProUGUI questTimer;
        public Image lockImage;
        public Image bgLockImage;
        public Slider progressSlider;

        public Sprite backgroundEmpty;
        public Sprite backgroundQuesting;
        public Sprite backgroundCompleted;

        public TextMeshProUGUI idleText;
        public Image idleImage;

        public PaySlotUnlockControl unlockPrefab; // click at locked button - unlock
        public PaySpeedUpControl speedUpPrefab; // skip prefab

        public ButtonController button; // unlocked button
        public ButtonController lockedButton; // locked button

        private string chestUid; // if we got a chest proxy to show

        private SpriteState _lockedSprSt;
        private SpriteState _unlockedSprSt;

        private ServerCommand _command;

        /// <summary>
        /// Null whenever data is null or holds something other than a Quest.
        /// </summary>
        private Quest quest { get { return data as Quest; } }

        public override object data
        {
            get { return base.data; }
            set
            {
                // Unsubscribing must come before base.data changes, because quest reads the
                // current data; afterwards the old quest could no longer be reached and would keep
                // calling this slot.
                if (quest != null)
                    quest.callbackContext.onChanges -= OnQuestChange;
                base.data = value;
                // Subscribe to the new quest so its changes redraw the slot; while disabled,
                // OnEnable subscribes instead.
                if (quest != null && isActiveAndEnabled)
                    quest.callbackContext.onChanges += OnQuestChange;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Locked slots press to the invisible texture, while unlocked slots press to the
            // questing background.
            _lockedSprSt = new SpriteState();
            _lockedSprSt.pressedSprite = Game.instance.assets.GetInvisibleTexture();
            _unlockedSprSt = new SpriteState();
            _unlockedSprSt.pressedSprite = backgroundQuesting;
        }

        protected override void Start()
        {
            base.Start();
            // The click handlers use _command, so they depend on Start having run first.
            _command = new ServerCommand();
            button.onClick.AddListener(TriggerQuestSlot);
            lockedButton.onClick.AddListener(TriggerQuestSlot);
            idleText.text = Game.instance.text.GetText("call_to_action_quest", true);
            idleImage.gameObject.SetActive(true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            button.onClick.RemoveListener(TriggerQuestSlot);
            lockedButton.onClick.RemoveListener(TriggerQuestSlot);
            // Assigning null goes through the data setter, which removes the quest change handler
            // before the object is gone.
            data = null;
        }

        protected override void OnEnable()
        {
            // OnDisable unsubscribes, so this subscribes again and redraws at once to catch up on
            // changes made while disabled.
            if (quest != null)
                quest.callbackContext.onChanges += OnQuestChange;
            UpdateUI();
        }

        protected override void OnDisable()
        {
            if (quest != null)
                quest.callbackContext.onChanges -= OnQuestChange;
        }

        private void OnQuestChange(object sender, CallbackArgs e)
        {
            UpdateUI();
        }

        protected override void OnUpdateUI()
        {
            if (quest != null)
            {
                // This is only a first setting; each branch below sets questContent visibility
                // again.
                var isQuestActive = quest.Uid.value != null || quest.Locked;
                questContent.gameObject.SetActive(isQuestActive);
                // The unlocked pressed state is applied first and only the locked branch replaces
                // it, so a slot that gets unlocked regains its pressed sprite.
                button.spriteState = _unlockedSprSt; // for all cases set up sprite state

                if (!quest.Locked)
                {
                    lockImage.gameObject.SetActive(false);
                    bgLockImage.gameObject.SetActive(false);
                    if (quest.Uid.value != null)
                    {
                        questContent.gameObject.SetActive(true);
                        // Adventure quests show the reward image found by quest uid and floor.
                        // Other quests show the head of the first party member, and nothing is
                        // loaded when the party is empty or that customer isn't found.
                        if (quest.Type == "adventure") // quest with adventure image
                        {
                            AdventureRewardData adventureData = Game.instance.data.FindAdventureRewardData(quest.Uid, quest.Floor);
                            questContent.LoadAsync(adventureData.uid);
                        }
                        else
                        {
                            Customer c = quest.Party.Count > 0 ? Game.instance.user.FindCustomerByUid(quest.Party[0]) : null; // quest content - customer head image
                            if (c != null)
                                questContent.LoadAsync(c.headTextureName);
                        }
                        button.sprite = quest.State == "done" ? backgroundCompleted : backgroundQuesting;
                    }
                    else // active, no quest 
                    {
                        button.sprite = backgroundEmpty; // call to action
                        questContent.gameObject.SetActive(false);
                    }
                }
                else // locked
                {
                    questContent.gameObject.SetActive(false);
                    lockImage.gameObject.SetActive(true);
                    bgLockImage.gameObject.SetActive(true);
                    button.sprite = Game.instance.assets.GetInvisibleTexture();
                    button.spriteState = _lockedSprSt; // set up locked sprite state
                }
            }
        }

        /// <summary>
        /// Runs every frame so the countdown and progress bar advance without quest change events;
        /// it also forces the completed sprite on done quests.
        /// </summary>
        void Update()
        {
            if (quest != null)
            {
                questTimer.gameObject.SetActive(quest.State == "done" || quest.End > 0); // quest timer 'Completed' 
                // The call-to-action shows only for an unlocked slot with no state and no end
                // time, and the idle image follows the text.
                idleText.gameObject.SetActive(string.IsNullOrEmpty(quest.State.value) && quest.End <= 0 && !quest.Locked);
                idleImage.gameObject.SetActive(idleText.gameObject.activeInHierarchy);
                if (quest.State == "done") // done case
                {
                    progressSlider.gameObject.SetActive(false);
                    questTimer.text = Game.instance.text.GetText("completed", true);
                    button.sprite = backgroundCompleted;
                }
                else if (quest.End > 0) // at work
                {
                    progressSlider.gameObject.SetActive(true);
                    TimeSpan t = quest.LocalCompleteAt - System.DateTime.Now;
                    double tms = t.TotalMilliseconds;
                    // Treats End minus Begin as the total duration in the same milliseconds as
                    // tms: with a duration of 60000 and 15000 ms left, percent is 1 - 0.25 = 0.75.
                    // Overdue time makes tms negative and percent above 1.
                    double percent = 1 - (tms / (quest.End.value - quest.Begin.value));
                    progressSlider.value = (float)percent;
                    // Under one second, including overdue time, the timer shows "1s" instead of
                    // zero or a negative value until the state becomes done.
                    if (tms >= 1000)
                        questTimer.text = Utils.FormatTimeSpan(t);
                    else
                        questTimer.text = "1s";
                }
                else
                {
                    progressSlider.gameObject.SetActive(false);
                    progressSlider.value = 0;
                }
            }
            else
            {
                progressSlider.gameObject.SetActive(false);
            }
        }

        private void TriggerQuestSlot()
        {
            if (!Game.instance.views.IsIdle()) // full stop if busy
                return;
            // Branch order decides the action: a locked slot opens unlocking, a done quest
            // completes, a quest with a type is running and offers a skip, and only an empty slot
            // opens patron selection.
            if (quest.Locked) // Locked
            {
                PaySlotUnlockControl p = Bellanor.Control.Clone(unlockPrefab);
                p.mode = PaySlotUnlockControl.Mode.Quest;
                // Slot data is looked up by the count of unlocked quests. For example, three
                // unlocked slots ask for slot data 3.
                SlotData slotData = Game.instance.data.FindQuestSlot(Game.instance.user.Quests.Count(x => !x.Locked));
                p.data = slotData;
                p.callback = (PaySlotUnlockControl.DialogResult result) =>
                {
                    if (result == PaySlotUnlockControl.DialogResult.Gold)
                    {
                        // Paying with gold sends useGems false and a prediction of 0; the gems
                        // branch sends the slot's gem price as gemsPrediction.
                        _command.Send("command", "UnlockNextSlot", "useGems", false, "gemsPrediction", 0, "kind", User.UNLOCK_SLOT_QUEST);
                    }
                    else if (result == PaySlotUnlockControl.DialogResult.Gems)
                    {
                        _command.Send("command", "UnlockNextSlot", "useGems", true, "gemsPrediction", slotData.gems, "kind", User.UNLOCK_SLOT_QUEST);
                    }
                };
                WindowManager.instance.SetPopupWindow(p);
            }
            else if (quest.State == "done") // Complete Quest
            {
                Game.instance.playerHud.isGoldLocked = true;
                // Both handlers are registered before the command is sent, so neither reply is
                // missed. Each removes itself when it fires.
                Game.instance.serverEventDispatcher.AddListener<CompleteQuestEvent>(OnCompleteQuestEvent);
                _command.onServerResponseEvent += OnCompleteQuest;
                _command.Send("command", "CompleteQuest", "quest", quest.Index);
            }
            else if (quest.Type.value != null) // Skip
            {
                PaySpeedUpControl p = Bellanor.Control.Clone(speedUpPrefab);
                p.data = quest;
                p.callback = (PaySpeedUpControl.DialogResult result) =>
                {
                    if (result == PaySpeedUpControl.DialogResult.Instant)
                    {
                        // The client's computed gem cost is sent with the request as
                        // gemsPrediction.
                        var prediction = quest.instantGemCost;
                        _command.Send("command", "FinishQuest", "quest", quest.Index, "gemsPrediction", prediction);
                    }
                };
                WindowManager.instance.SetPopupWindow(p);
            }
            else // Select Card
            {
                ViewTavernPatron v = Game.instance.views.ViewCreate<ViewTavernPatron>();
                v.ViewShow();
                Game.instance.soundManager.PlaySound(eSoundId.eSFX_CardListOpen);
            }
        }

        private void OnCompleteQuestEvent(object sender, NetworkEventDispatcher.EventArgs args)
        {
            // Removed on first call, so it handles only one completion event.
            Game.instance.serverEventDispatcher.RemoveListener<CompleteQuestEvent>(OnCompleteQuestEvent);
            CompleteQuestEvent c = args.evt as CompleteQuestEvent;
            // Only a non-empty chest uid is kept. ShopViewQuest reads it once when the command
            // response arrives and then clears it, so the chest appears only if this event comes
            // first.
            if (!string.IsNullOrEmpty(c.chestUid))
            {
                chestUid = c.chestUid;
                if (chestUid != null)
                    Analytics.LogEvent(string.Format("Chest:Recieved:{0}", chestUid));
            }
        }

        private void OnCompleteQuest()
        {
            // Story quests start as success and any dead hero makes them a failure. Adventure
            // quests start as failure and any living hero makes them a success. For example,
            // adventure statuses dead then alive give Success, and story statuses alive then dead
            // give Failure. Other types always log Failure.
            bool success = false;
            if (quest.Type == "story")
            {
                success = true;
            }

            foreach (HeroStatus customerStatus in quest.Status)
            {
                if (quest.Type == "adventure" && customerStatus.alive)
                {
                    success = true;
                }
                else if (quest.Type == "story" && !customerStatus.alive)
                {
                    success = false;
                }
            }

            Analytics.LogEvent(string.Format("Quest:Completed:{0}:{1}:{2}", quest.Uid, quest.Floor, success ? "Success" : "Failure"));

            _command.onServerResponseEvent -= OnCompleteQuest;

            ShopViewQuest();
        }

        private void ShopViewQuest()
        {
            ViewQuest viewQuest = Game.instance.views.ViewCreate<ViewQuest>();
            viewQuest.quest = quest;
            if (!string.IsNullOrEmpty(chestUid))
            {
                viewQuest.chest = Game.instance.user.FindInventoryItemProxyByUid(chestUid);
                // Clearing the uid keeps the chest from being attached to a later quest view.
                chestUid = null;
            }
            viewQuest.ViewShow();
        }
    }
}
