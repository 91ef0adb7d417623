/*
 * Drives the detail screen for one worker: it shows the worker's title, level, XP progress and
 * disciplines, loads the worker's detail card, and offers hire, fire and next/previous browsing.
 * Setting data clears the cached employee, and the employee getter then finds the employee again
 * by the worker's Uid. The employee's onChanges event is subscribed so that server-side changes
 * refresh the screen through UpdateUI. Hire and fire first pass through popups and then go through
 * the shared ServerCommand, whose response handler removes itself, re-enables the buttons and
 * refreshes the screen. Destroying the screen unloads the card, removes every listener and closes
 * the owning view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Bellanor
{
    public class DetailWorkerControl : ObjectControl
    {
        public TMPro.TextMeshProUGUI topTitle = null;
        public ButtonController exitButton = null;

        public Transform hdRoot = null;
        public Slider workerProgress = null;

        public TMPro.TextMeshProUGUI progressText = null;
        public TMPro.TextMeshProUGUI workerLevelText = null;
        public TMPro.TextMeshProUGUI nextLevelText = null;
        public TMPro.TextMeshProUGUI nextLevel = null;
        public TMPro.TextMeshProUGUI skillPointsText = null;

        public ButtonController hireButton = null;
        public ButtonController fireButton = null;
        public TMPro.TextMeshProUGUI hireText = null;

        public DetailWorkerDisciplinesControl disciplinesSelectors = null;

        public PayGoldPopupControl payPopupPrefab = null;
        public ConfirmPopupControl confirmPrefab = null;
        public PaySlotUnlockControl unlockPrefab = null;

        public ButtonController nextWorker = null;
        public ButtonController prevWorker = null;

        public RectTransform workerDetailPanel = null;
        public RectTransform workerDescriptionContent = null;
        public WorkerDescriptionControl workerDescriptionPrefab = null;
        private WorkerDescriptionControl _workerDescriptionControl;

        /// <summary>
        /// Shared by hire, fire and slot-unlock requests. OnServerResponse is attached once per
        /// hire or fire request, and detached when the response arrives or when the screen is
        /// destroyed.
        /// </summary>
        ServerCommand _command = new ServerCommand();
        /// <summary>
        /// Holds the instantiated card under hdRoot. NextWorker and PreviousWorker clear hdRoot's
        /// children before switching workers.
        /// </summary>
        GameObject _workerBody;
        /// <summary>
        /// Handle for the pending or loaded card asset. OnUpdateUI compares its name with
        /// "{Uid}DetailCard" to decide whether the card must be reloaded for a different worker.
        /// </summary>
        LoadingReference _workerBodyRef;

        Employee _employee;

        public ViewDetail view 
        {
            get;
            set;
        }

        /// <summary>
        /// Null whenever data is not a Worker.
        /// </summary>
        Worker worker { get { return data as Worker; } }

        public override object data
        {
            set
            {
                // Clearing the employee first removes the old employee's onChanges handler, so the
                // getter looks up the new worker's employee on its next access.
                employee = null;
                base.data = value;
            }

            get
            {
                return base.data;
            }
        }

        /// <summary>
        /// Null means the shown worker is not hired; the hire and fire buttons rely on this. While
        /// it is null, each access repeats the FindEmployeeByUid lookup. The setter moves the
        /// onChanges subscription from the old employee to the new one.
        /// </summary>
        Employee employee
        {
            get
            {
                if (_employee == null)
                {
                    employee = Game.instance.user.FindEmployeeByUid((string)worker.Uid);
                }
                return _employee;
            }

            set
            {
                if (_employee != null)
                {
                    _employee.callbackContext.onChanges -= OnEmployeChange;
                }

                _employee = value;

                if (_employee != null)
                {
                    _employee.callbackContext.onChanges += OnEmployeChange;
                }
            }
        }

        /// <summary>
        /// Drops the cached employee, which also unsubscribes it, so the refresh reads current data
        /// through a fresh lookup.
        /// </summary>
        void OnEmployeChange(object sender, CallbackArgs e)
        {
            employee = null;
            UpdateUI();
        }

        /// <summary>
        /// Reads worker.Uid, so data must already be set when Start runs. The next and previous
        /// arrows are shown only when the user can hire all workers.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            hireButton.onClick.AddListener(OnHireClick);
            fireButton.onClick.AddListener(OnFireClick);
            nextWorker.onClick.AddListener(NextWorker);
            prevWorker.onClick.AddListener(PreviousWorker);
            exitButton.onClick.AddListener(OnExit);

            hireButton.gameObject.name = (string)worker.Uid + "HireButton";

            nextWorker.gameObject.SetActive(Game.instance.user.CanHireAllWorkers());
            prevWorker.gameObject.SetActive(Game.instance.user.CanHireAllWorkers());
            
            hireText.text = Game.instance.data.GetText("hire_employee");
            fireButton.text = Game.instance.data.GetText("fire_employee");

            skillPointsText.text = Game.instance.text.GetText("skill_points", true);

            Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen, null, eSoundId.eInvalidSoundId);
        }

        /// <summary>
        /// Mirrors Start. Clearing employee removes its onChanges handler, and removing
        /// OnServerResponse covers a request still in flight. The view is flagged as destroyed
        /// before ViewClose is called.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            UnloadBody();

            hireButton.onClick.RemoveListener(OnHireClick);
            fireButton.onClick.RemoveListener(OnFireClick);
            nextWorker.onClick.RemoveListener(NextWorker);
            prevWorker.onClick.RemoveListener(PreviousWorker);
            exitButton.onClick.RemoveListener(OnExit);

            employee = null;

            if (_command != null)
            {
                _command.onServerResponseEvent -= OnServerResponse;
            }

			if (view != null) 
			{
				view.hasBeenDestroyed = true;
				view.ViewClose();
			}
        }

        /// <summary>
        /// Cycles through hired workers if the current worker is hired, otherwise through unlocked
        /// unhired workers. The last entry wraps to the first, e.g. index 2 of 3 goes to index 0. A
        /// worker not in the list (index -1) goes to index 0.
        /// </summary>
        void NextWorker()
        {
			List<Worker> worker_list = employee != null ? Game.instance.user.Workers.Where(x => Game.instance.user.FindEmployeeByUid((string)x.Uid) != null).ToList() :
			                                       Game.instance.user.Workers.Where(x => Game.instance.user.FindEmployeeByUid((string)x.Uid) == null &&
			                                                                                       x.isUnlocked).ToList();
			
			int workerIndex = worker_list.IndexOf(worker);

			Worker next = workerIndex == worker_list.Count - 1 ? worker_list.First() : worker_list.ElementAt(workerIndex + 1);

			// The screen switches only on a real change. Clearing hdRoot removes the old card, and
			// assigning data resets the cached employee.
			if (data != next)
			{
				Utils.DestroyChildren(hdRoot);
				data = next;
			}
        }

        /// <summary>
        /// An index of 0 or below (first entry, or current worker not in the list) wraps to the
        /// last entry. For example, index 0 of 4 goes to index 3.
        /// </summary>
        void PreviousWorker()
        {
			List<Worker> worker_list = employee != null ? Game.instance.user.Workers.Where(x => Game.instance.user.FindEmployeeByUid((string)x.Uid) != null).ToList() :
				Game.instance.user.Workers.Where(x => Game.instance.user.FindEmployeeByUid((string)x.Uid) == null &&
			          		                              x.isUnlocked).ToList();
			
			int workerIndex = worker_list.IndexOf(worker);

			Worker next = workerIndex <= 0 ? worker_list.Last() : worker_list.ElementAt(workerIndex - 1);

			if (data != next)
			{
				Utils.DestroyChildren(hdRoot);
				data = next;
			}
        }

        protected override void OnUpdateUI()
        {
            if (worker != null)
            {
                topTitle.text = Utils.FormatTitle(worker.data.name);

                hireButton.interactable = employee == null;
                hireButton.text = Utils.abreviateNumber(worker.pay);

                fireButton.interactable = employee != null;
                fireButton.gameObject.SetActive(Game.instance.user.CanFireEmployee());

                workerLevelText.text = worker.Level.ToString();
                nextLevelText.text = Game.instance.text.GetText("next_level", true);

                // At max level the slider is pinned full at 1/1, and the next-level number and
                // progress text are blanked.
                if (worker.Level >= worker.maxLevel)
                {
                    nextLevelText.text = Game.instance.text.GetText("max_level", true);
                    nextLevel.text = string.Empty;
                    workerProgress.minValue = 0;
                    workerProgress.maxValue = 1;
                    workerProgress.value = 1;
                    progressText.text = string.Empty;
                }
                else
                {
                    nextLevelText.text = Game.instance.text.GetText("next_level", true);
                    nextLevel.text = (worker.Level + 1).ToString();
                    workerProgress.minValue = 0;
                    // The slider range is 0..nextLevelXp, and the text shows "value / max" with
                    // the max part tinted #DDDDDD.
                    workerProgress.maxValue = worker.nextLevelXp;
                    workerProgress.value = worker.Xp.value;
                    progressText.text = string.Format("{0} <color=#DDDDDD>/ {1}", Utils.FormatNumber(workerProgress.value, ','), Utils.FormatNumber(workerProgress.maxValue, ','));
                }

                disciplinesSelectors.data = worker;

                // A card that belongs to another worker is unloaded first. A new load then starts
                // only when no handle exists, so repeated refreshes for the same worker do not
                // reload the card.
                string bodyName = (string)worker.Uid + "DetailCard";
                if (_workerBodyRef != null && bodyName != _workerBodyRef.name)
                {
                    UnloadBody();
                }

                if (_workerBodyRef == null)
                {
                    _workerBodyRef = new LoadingReference();
                    _workerBodyRef.OnAsyncResult += OnBodyLoad;
                    _workerBodyRef.LoadAsync(bodyName, typeof(GameObject));
                }

                // Runs only on the worker's first view, while its flag is unset. It clears the
                // recent-unlock marker, then sets the flag locally and on the server, so later
                // refreshes skip this block.
                if (!Game.instance.user.Flags.HasFlag(worker.data.flag))
                {
                    if(Game.instance.recentUnlockManager.workers.HasUnseen(worker.data))
                    {
                        Game.instance.recentUnlockManager.workers.SetSeen(worker.data);
                    }

                    Game.instance.user.Flags.SetFlag(worker.data.flag);
                    Game.instance.ServerSend("command", "SetFlag", "flag", worker.data.flag, "value", true);
                }
            }
        }

        /// <summary>
        /// Detaches the callback before Unload so a late result cannot reach OnBodyLoad. Nulling
        /// the handle lets the next OnUpdateUI start a fresh load.
        /// </summary>
        void UnloadBody()
        {
            if (_workerBodyRef != null)
            {
                _workerBodyRef.OnAsyncResult -= OnBodyLoad;
                _workerBodyRef.Unload();
                _workerBodyRef = null;
            }
        }

        /// <summary>
        /// One-shot handler. On success it instantiates the asset, restores the asset's name in
        /// place of Unity's "(Clone)" suffix, and parents the card to hdRoot while keeping its
        /// local layout (worldPositionStays false).
        /// </summary>
        void OnBodyLoad(Bellanor.LoadResult result)
        {
            _workerBodyRef.OnAsyncResult -= OnBodyLoad;

            if (result == Bellanor.LoadResult.Success)
            {
                GameObject body = _workerBodyRef.GetAsset<GameObject>();
                _workerBody = UnityEngine.Object.Instantiate(body) as GameObject;
                _workerBody.name = body.name;
                _workerBody.transform.SetParent(hdRoot, false);
            }
        }
        
        /// <summary>
        /// Subscribes before sending so the response refreshes the screen and re-enables the
        /// buttons.
        /// </summary>
        void HireWorkerInternal(string workerUid)
        {
            _command.onServerResponseEvent += OnServerResponse;

            _command.Send("command", "HireWorker", "worker", workerUid);

            Game.instance.soundManager.PlaySound(eSoundId.eSFX_HireWorker, null, eSoundId.eInvalidSoundId);
        }
        
        /// <summary>
        /// Acts only for an unlocked worker who is not hired. With a free employee slot, the worker
        /// is hired at once, or after a gold confirmation popup when the user can hire all workers.
        /// With no free slot, a popup offers to unlock the next employee slot for gems or gold.
        /// </summary>
        void OnHireClick()
        {
            if (employee == null && worker.isUnlocked)
            {
                if (Game.instance.user.FindFreeEmployee() != null)
                {
                    if (!Game.instance.user.CanHireAllWorkers())
                    {
                        HireWorkerInternal((string)worker.Uid);
                    }
                    else
                    {
                        PayGoldPopupControl payWin = Control.Clone(payPopupPrefab);

                        long payment = worker.pay;
                        string title = string.Format(Game.instance.text.GetText("hire_employee", true) + " {0} ?", worker.data.name);
                        string body = string.Format("{0}\n{1}", Game.instance.text.GetText("hire_worker_confirmation1", true),
                                                                (string.Format(Game.instance.text.GetText("hire_worker_confirmation2", true), 
                                                                               worker.data.name,
                                                                               Utils.FormatNumber(payment, ','))));

                        payWin.Init(title, body, payment, (PayGoldPopupControl.DialogResult result) =>
                                                          {
                            if (result == PayGoldPopupControl.DialogResult.Gold)
                            {
                                // Blocks repeat taps while the request is pending;
                                // OnServerResponse re-enables the button.
                                hireButton.interactable = false;
                                HireWorkerInternal((string)worker.Uid);
                            }
                                                          });

                        WindowManager.instance.SetPopupWindow(payWin);
                    }
                }
                else
                {
                    Employee next = Game.instance.user.FindNextEmployeeToUnlock();
                    if (next != null)
                    {
                        SlotData employeeSlotData = Game.instance.data.FindEmployeeSlot(next.Index);

                        PaySlotUnlockControl payWin = Control.Clone(unlockPrefab);
                        payWin.mode = PaySlotUnlockControl.Mode.Employee;
                        payWin.data = employeeSlotData;
                        payWin.callback = (PaySlotUnlockControl.DialogResult result) =>
                        {
                            if (result == PaySlotUnlockControl.DialogResult.Gems)
                            {
                                // The gem path sends the slot's gem cost as gemsPrediction, and
                                // the gold path sends 0. Neither send attaches OnServerResponse.
                                _command.Send("command", "UnlockNextSlot", "useGems", true, "gemsPrediction", employeeSlotData.gems,
                                              "kind", Bellanor.User.UNLOCK_SLOT_EMPLOYEE);
                            }
                            else if (result == PaySlotUnlockControl.DialogResult.Gold)
                            {
                                _command.Send("command", "UnlockNextSlot", "useGems", false, "gemsPrediction", 0,
                                              "kind", Bellanor.User.UNLOCK_SLOT_EMPLOYEE);
                            }
                        };

                        WindowManager.instance.SetPopupWindow(payWin);
                    }
                }
            }
        }

        /// <summary>
        /// Dereferences employee, so it relies on the fire button being interactable only while the
        /// worker is hired. The popup text uses the employee's worker name and pay.
        /// </summary>
        void OnFireClick()
        {
            ConfirmPopupControl confirmWin = Control.Clone(confirmPrefab);

            string title = string.Format(Game.instance.text.GetText("fire_employee", true) + " {0} ?", employee.Worker.data.name);
            string body = string.Format("{0}\n{1}\n{2}", Game.instance.text.GetText("fire_worker_confirmation1", true),
                                                        (string.Format(Game.instance.text.GetText("fire_worker_confirmation2", true), 
                                                                       employee.Worker.data.name)),
                                                        (string.Format(Game.instance.text.GetText("fire_worker_confirmation3", true), 
                                                                       Utils.FormatNumber(employee.Worker.pay, ','))));

            confirmWin.Init(title, body, Game.instance.text.GetText("fire_employee", true), (ConfirmPopupControl.DialogResult result) =>
                                                                                 {
                if (result == ConfirmPopupControl.DialogResult.Confirm)
                {
                    // Blocks repeat confirmations until OnServerResponse re-enables the button.
                    fireButton.interactable = false;

                    _command.onServerResponseEvent += OnServerResponse;

                    _command.Send("command", "FireEmployee", "worker", employee.Uid);

                    Game.instance.soundManager.PlaySound(eSoundId.eSFX_FireWorker, null, eSoundId.eInvalidSoundId);
                }
                                                                                 });

            WindowManager.instance.SetPopupWindow(confirmWin);
        }

        /// <summary>
        /// One-shot: it detaches itself so the next hire or fire request can attach it again
        /// without duplicates.
        /// </summary>
        void OnServerResponse()
        {
            _command.onServerResponseEvent -= OnServerResponse;
            hireButton.interactable = true;
            fireButton.interactable = true;

            UpdateUI();
        }

        void OnClosing()
        {
            // Shows the detail panel again and detaches this handler from the description control.
            workerDetailPanel.gameObject.SetActive(true);
            _workerDescriptionControl.onClosing -= OnClosing;
        }

        /// <summary>
        /// Closes through the owning view; with no view, the button does nothing.
        /// </summary>
        void OnExit()
        {
			if (view != null)
            {
				view.ViewClose();
            }
        }
    }
}
