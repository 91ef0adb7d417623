/*
 * Drives the screen where the player prepares a quest or an adventure before it starts. Start
 * wraps whichever data was assigned in one QuestInfo. It clones the questers panel, the detail
 * panel and either the reward panel or the floor panel, and gives each that same object, so all of
 * them read one party and one floor. Floor and quester changes call back here to refresh the
 * reward label and the ready button. Ready either starts the run through ViewQuest or opens a
 * slot-unlock popup, and in adventure mode the arrow buttons cycle the shared QuestInfo through
 * the user's available adventures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;

namespace Bellanor
{
    public class QuestControl : Control
    {
        #region Public Variables
        public UnityEngine.RectTransform questDetailContent;
        public QuestDetailControl questDetailPrefab;

        public UnityEngine.RectTransform questersContent;
        public QuestersControl questersPrefab;

        public ButtonController exitButton;
        public UnityEngine.UI.Button exitPanelButton;
        public ButtonController actionButton;
        public ButtonController nextAdventureButton;
        public ButtonController prevAdventureButton;

        public UnityEngine.RectTransform questContent;
        public QuestRewardControl questRewardPrefab;

        public UnityEngine.RectTransform adventureFloorsContent;
        public AdventureFloorsControl adventureFloorsPrefab;

        public PaySlotUnlockControl unlockPrefab;

        public ImageLoader questImage;
        public TextMeshProUGUI questNameText;
        public TextMeshProUGUI questLeaderText;

        public TextMeshProUGUI topLeftText;
        public TextMeshProUGUI topMiddleText;

        public TextMeshProUGUI specialItemsAmount;
        public UnityEngine.UI.Image inventoryChestImage;

        public UnityEngine.Material desaturate;

        /// <summary>
        /// Copy of the user's available adventures, taken once in Start; the arrow handlers index
        /// into this array, so adventures added later are not included while the screen stays open.
        /// </summary>
        private AdventureData[] _adventuresList;
        /// <summary>
        /// Position of the shown adventure in _adventuresList; Array.IndexOf gives -1 when the
        /// starting adventure is not found in it.
        /// </summary>
        private int _currentAdventureIndex;

        private QuestersControl _questersControl;
        private AdventureFloorsControl _adventureFloors;
        private QuestDetailControl _qdControl;
        /// <summary>
        /// A per-screen copy of the desaturate material, made once in Start with Object.Instantiate
        /// so the asset itself is not altered.
        /// </summary>
        private UnityEngine.Material _desaturate;

        #endregion

        #region Private Variables

        /// <summary>
        /// Shared state for the whole screen: the selected quest or adventure, the chosen floor and
        /// the quester list; every child control receives this same instance.
        /// </summary>
        private QuestInfo _questInfo;

        /// <summary>
        /// Sends the slot-unlock command from the popup callback in OnReady; it is created at the
        /// end of Start.
        /// </summary>
        private ServerCommand _command;

        #endregion

        #region Properties
        /// <summary>
        /// Assigned by whoever opens the screen, before Start; used only when adventureData is
        /// null.
        /// </summary>
        public QuestData questData
        {
            get;
            set;
        }

        /// <summary>
        /// Takes precedence over questData in Start, and the arrow handlers keep it equal to the
        /// adventure currently shown.
        /// </summary>
        public AdventureData adventureData
        {
            get;
            set;
        }

        public Quest quest
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Needs questData or adventureData assigned beforehand, because it builds _questInfo from
        /// them and at once subscribes to that object's floor and quester fields.
        /// </summary>
        protected override void Start ()
        {
            base.Start();

            // grab Quest Info from either quest or adventure
            if(adventureData != null)
            {
                // When both are set, the adventure is used.
                _questInfo = new QuestInfo(this.adventureData);
            }
            else if (questData != null)
            {
                _questInfo = new QuestInfo(this.questData);
            }

            _questInfo.floor.onChange += OnFloorChange;
            _questInfo.questers.onChange += OnQuesterChange;
            _questInfo.questers.onChildChange += OnQuestersChildChange;

            if(_desaturate == null)
            {
                _desaturate = UnityEngine.Object.Instantiate(this.desaturate) as UnityEngine.Material;
            }

            // Stays disabled until UpdateUI finds a valid party, which first happens on a quester
            // change.
            actionButton.interactable = false;

            exitButton.gameObject.SetActive(true);
            actionButton.onClick.AddListener(OnReady);
			actionButton.text = Game.instance.text.GetText("quest_preparation_ready");

            exitButton.onClick.AddListener(OnExit);
            exitPanelButton.onClick.AddListener(OnExit);

            nextAdventureButton.onClick.AddListener(NextAdventure);
            prevAdventureButton.onClick.AddListener(PrevAdventure);


            //Initiate prefabs
            _questersControl = Control.Clone<QuestersControl>(this.questersPrefab);
            _questersControl.SetParent(this.questersContent);
            _questersControl.questInfo = _questInfo;

            // Determine if Quest or Adventure before loading in UI components
            if (_questInfo.questData != null)
            {
                // load quest reward and story text
                QuestRewardControl reward = Control.Clone<QuestRewardControl>(this.questRewardPrefab);
                // Quest mode adds the reward panel and blanks or hides the widgets that only
                // adventures use: the floor reward name, the item count, the chest image and the
                // arrow buttons.
                reward.SetParent(this.questContent);
                reward.questInfo = _questInfo;

                topLeftText.text = Game.instance.text.GetText("quest_story_top_text");
                topMiddleText.text = string.Empty;
                nextAdventureButton.gameObject.SetActive(false);
                prevAdventureButton.gameObject.SetActive(false);
                inventoryChestImage.gameObject.SetActive(false);
                specialItemsAmount.text = string.Empty;
            }
            else
            {
                //Initiate adventure specific prefabs
                _adventureFloors = Control.Clone<AdventureFloorsControl>(this.adventureFloorsPrefab);
                // Adventure mode adds the floor picker and shows the adventure's image and name,
                // with no leader line.
                _adventureFloors.SetParent(this.adventureFloorsContent);
                _adventureFloors.questInfo = _questInfo;

                questImage.LoadAsync(_questInfo.adventureData.uid);
                questNameText.text = _questInfo.adventureData.name;
                questLeaderText.text = string.Empty;

                // Finds the reward for this adventure at the current floor, which is 1 after
                // QuestInfo is built, then the user's inventory entry for that item; with no entry
                // the count shows 0.
                ItemData item = Game.instance.data.FindItem(Game.instance.data.FindAdventureRewardData(_questInfo.adventureData.uid, _questInfo.floor).uid);

                InventoryItemProxy inv_item = Game.instance.user.FindInventoryItemProxyByUid(item.uid, 0);

                topLeftText.text = Game.instance.text.GetText("quest_adventure_top_left_text");
                topMiddleText.text = Utils.FormatTitle(item.name);
                specialItemsAmount.text = inv_item != null ? inv_item.Quantity.ToString() : "0";

                // Populate the adventures list
                _adventuresList = Game.instance.user.availableAdventures.ToArray();
                _currentAdventureIndex = Array.IndexOf(_adventuresList, this.adventureData);


                // The arrows appear only with two or more adventures, since with one the
                // wrap-around would reload the same entry.
                nextAdventureButton.gameObject.SetActive(_adventuresList.Length > 1);
                prevAdventureButton.gameObject.SetActive(_adventuresList.Length > 1);


           }

            // The detail panel is created in both modes, after the mode-specific panels.
            _qdControl = Control.Clone<QuestDetailControl>(this.questDetailPrefab);
            _qdControl.SetParent(this.questDetailContent);
            _qdControl.questInfo = _questInfo;

            _command = new ServerCommand();
		}

        /// <summary>
        /// Unhooks from the shared QuestInfo so its fields stop calling into this control once it
        /// is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            _questInfo.floor.onChange -= OnFloorChange;
            _questInfo.questers.onChange -= OnQuesterChange;
            _questInfo.questers.onChildChange -= OnQuestersChildChange;
            actionButton.onClick.RemoveListener(OnReady);
            exitButton.onClick.RemoveListener(OnExit);
            _desaturate = null;
        }

        /// <summary>
        /// Refreshes the reward item name and owned count for the newly chosen floor; in quest mode
        /// there is no floor reward, so nothing happens.
        /// </summary>
        private void OnFloorChange(object sender, CallbackArg e)
        {
            if(_questInfo.adventureData != null)
            {
                ItemData item = Game.instance.data.FindItem(Game.instance.data.FindAdventureRewardData(_questInfo.adventureData.uid, _questInfo.floor).uid);

                InventoryItemProxy inv_item = Game.instance.user.FindInventoryItemProxyByUid(item.uid, 0);

                topLeftText.text = Game.instance.text.GetText("quest_adventure_top_left_text");
                topMiddleText.text = Utils.FormatTitle(item.name);
                specialItemsAmount.text = inv_item != null ? inv_item.Quantity.ToString() : "0";
            }
        }

        /// <summary>
        /// A change to the list and a change to one of its members both lead to the same full
        /// refresh.
        /// </summary>
        private void OnQuestersChildChange(object sender, CallbackArg e)
        {
            UpdateUI();
        }

        private void OnQuesterChange(object sender, CallbackArg e)
        {
            UpdateUI();
        }

        /// <summary>
        /// Recomputes the ready button and the header texts from _questInfo. In adventure mode any
        /// non-empty party can start. In quest mode the party must also pass the per-quester checks
        /// below.
        /// </summary>
        private void UpdateUI()
        {
            if (_questInfo.adventureData != null)
            {
                actionButton.interactable = _questInfo.questers.Count > 0;

                questNameText.text = _questInfo.adventureData.name;

                ItemData item = Game.instance.data.FindItem(Game.instance.data.FindAdventureRewardData(_questInfo.adventureData.uid, _questInfo.floor).uid);

                InventoryItemProxy inv_item = Game.instance.user.FindInventoryItemProxyByUid(item.uid, 0);

                topMiddleText.text = Utils.FormatTitle(item.name);
                specialItemsAmount.text = inv_item != null ? inv_item.Quantity.ToString() : "0";

                questLeaderText.text = string.Empty;

            }
            else if (this.questData != null)
            {

                bool canQuest = _questInfo.questers.Count > 0;
                // Reads questers[0] as the leader only when the list holds at least one quester.
                if (canQuest)
                    questImage.LoadAsync(_questInfo.questers[0].headTextureName);
                questNameText.text = Game.instance.text.GetQuestsText(this.questData);
                if (canQuest)
                    questLeaderText.text = string.Format(Game.instance.text.GetText("quest_leader"),Utils.FormatTitle(_questInfo.questers[0].data.name),Utils.FormatToRoman(_questInfo.questers[0].availableQuestData.index+1));

                // Every quester must be ready and must hold the item pair returned by
                // GetRequiredItem for this quest; one failure disables the button. With an empty
                // party the loop does not run and canQuest is already false.
                for (int i = 0 ; i < _questInfo.questers.Count; i++)
                {
                    var quester = _questInfo.questers[i];

                    KeyValuePair<string, long> requiredInventoryItem = quester.GetRequiredItem(this.questData);

                    if (!quester.IsReady || !quester.HasRequiredItem(requiredInventoryItem.Key, requiredInventoryItem.Value))
                    {
                        canQuest = false;
                    }
                }

                actionButton.interactable = canQuest;
            }
        }

        /// <summary>
        /// Closes the whole quest view, not only this panel; the exit button and the exit panel
        /// button both use it.
        /// </summary>
        private void OnExit()
        {
            Game.instance.views.GetView<ViewQuest>().ViewClose();
        }

        /// <summary>
        /// A non-null result from FindFreeQuest means a quest slot is open and the run can start;
        /// otherwise the player is offered a slot unlock instead.
        /// </summary>
        private void OnReady()
        {
            if (Game.instance.user.FindFreeQuest() != null)
            {
                // local temp variables

                List<Dictionary<string, object>> questers = new List<Dictionary<string, object>>();

                // Each non-null quester becomes a one-entry dictionary holding its Uid, which is
                // the list form that StartAdventure and StartQuest receive.
                foreach (var quester in _questInfo.questers)
                {
                    if(quester != null)
                    {
                        Dictionary<string, object> customerID = new Dictionary<string, object>();
                        customerID.Add("uid", quester.Uid);

                        questers.Add(customerID);
                    }

                }
                
                if (_questInfo.adventureData != null)
                {
                    // Reads this.adventureData, which the arrow handlers keep equal to
                    // _questInfo.adventureData, so the adventure shown is the one started.
                    Game.instance.views.GetView<ViewQuest>().StartAdventure(this.adventureData, _questInfo.floor, questers);

                    // LOGEVENT
                    Analytics.LogEvent(string.Format("{0}:{1}:{2}", "Quest:Adventure:Started", this.adventureData.uid, _questInfo.floor));
                }
                else
                {
                    Game.instance.views.GetView<ViewQuest>().StartQuest(this.questData, questers);

                    // LOGEVENT
                    Analytics.LogEvent(string.Format("{0}:{1}:{2}", "Quest:Quest:Started", this.questData.uid, this.questData.level));
                }
                Game.instance.soundManager.PlayMusicWithPriority(eMusicId.eMusic_StartQuest, eMusicPriority.high);
            }
            else
            {
                PaySlotUnlockControl clone = Control.Clone<PaySlotUnlockControl>(this.unlockPrefab);
                clone.mode = PaySlotUnlockControl.Mode.Quest;

                // Chooses the slot to offer by the number of unlocked quests; with two unlocked,
                // FindQuestSlot(2) is called.
                SlotData slotData =Game.instance.data.FindQuestSlot(Game.instance.user.Quests.Count(x => !x.Locked));

                clone.data = slotData;

                // Gold sends useGems false with a gemsPrediction of 0, and Gems sends useGems true
                // with the slot's gem price as the prediction; any other result sends nothing.
                clone.callback = delegate (PaySlotUnlockControl.DialogResult result) {
                    if (result == PaySlotUnlockControl.DialogResult.Gold)
                    {
                        _command.Send(
                            "command", "UnlockNextSlot",
                            "useGems", false,
                            "gemsPrediction", 0,
                            "kind", User.UNLOCK_SLOT_QUEST
                        );
                    }
                    else if (result == PaySlotUnlockControl.DialogResult.Gems)
                    {
                        _command.Send(
                            "command", "UnlockNextSlot",
                            "useGems", true,
                            "gemsPrediction", slotData.gems,
                            "kind", User.UNLOCK_SLOT_QUEST
                        );
                    }
                };


                WindowManager.instance.SetPopupWindow(clone);
            }
        }

        /// <summary>
        /// Moves one entry forward in _adventuresList and wraps around; with three adventures,
        /// index 2 becomes 0.
        /// </summary>
        private void PrevAdventure()
        {
            _currentAdventureIndex++;


           if(_currentAdventureIndex >= _adventuresList.Length)
            {
                _currentAdventureIndex = 0;
            }

            // Replacing data switches the shared QuestInfo to the new adventure, while its floor
            // and questers stay as they were.
            _questInfo.data = _adventuresList[_currentAdventureIndex];


            // The kept floor may be above the new adventure's limit, read from the user's modifier
            // under the adventure uid plus _max_floor; for example, floor 5 with a limit of 3 is
            // set to 3.
            if (_questInfo.floor > (long)Game.instance.user.Modifier.value[_questInfo.adventureData.uid + "_max_floor"])
            {
                _questInfo.floor.value = (long)Game.instance.user.Modifier.value[_questInfo.adventureData.uid + "_max_floor"];

                int floorChecker = (int)_questInfo.floor - 1;

                // Floor buttons are stored from index 0 for floor 1, so floor 3 toggles floors[2];
                // firing onToggled lets its listeners react as they would to a click.
                _adventureFloors.floors[floorChecker].floorButton.isToggled = true;

                _adventureFloors.floors[floorChecker].floorButton.onToggled.Fire();

            }

            // Assigns the same QuestInfo again so the child setters refresh; QuestDetailControl's
            // setter runs its UpdateUI.
            _questersControl.questInfo = _questInfo;
            _adventureFloors.questInfo = _questInfo;
            _qdControl.questInfo = _questInfo;

            // Keeps adventureData in step so that OnReady starts the adventure now on screen.
            this.adventureData = _questInfo.adventureData;

            questImage.LoadAsync(_questInfo.adventureData.uid);

            UpdateUI();

        }

        /// <summary>
        /// Moves one entry back in _adventuresList and wraps around; with three adventures, index 0
        /// becomes 2.
        /// </summary>
        private void NextAdventure()
        {
            _currentAdventureIndex--;

            if (_currentAdventureIndex < 0)
            {
                _currentAdventureIndex = _adventuresList.Length - 1;
            }

            _questInfo.data = _adventuresList[_currentAdventureIndex];

            // Same floor clamp and child refresh as in PrevAdventure.
            if (_questInfo.floor > (long)Game.instance.user.Modifier.value[_questInfo.adventureData.uid + "_max_floor"])
            {
                _questInfo.floor.value = (long)Game.instance.user.Modifier.value[_questInfo.adventureData.uid + "_max_floor"];

                int floorChecker = (int)_questInfo.floor - 1;

                _adventureFloors.floors[floorChecker].floorButton.isToggled = true;

                _adventureFloors.floors[floorChecker].floorButton.onToggled.Fire();

            }

            _questersControl.questInfo = _questInfo;
            _adventureFloors.questInfo = _questInfo;
            _qdControl.questInfo = _questInfo;

            this.adventureData = _questInfo.adventureData;

            questImage.LoadAsync(_questInfo.adventureData.uid);

            UpdateUI();
        }

    }
}
