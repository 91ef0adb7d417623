/*
 * Draws one card of the worker list in one of two modes, chosen by the data type. A Worker card
 * shows the body model, name, level bar, disciplines, unlock hints and hire cost, while a SlotData
 * card offers the next employee slot. The data setter moves event subscriptions from the old
 * source to the new one, so worker changes, employee changes and server employee updates all end
 * in UpdateUI. OnUpdateUI runs the Update steps in a fixed order, and later steps can overwrite
 * visibility set by earlier ones. The worker's employee is looked up lazily and cached until a
 * refresh or an employee change clears it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
    public class WorkerCardControl : CardControl
    {
        public RectTransform workerPrefabHolder;

        public TextMeshProUGUI workerName;
        public TextMeshProUGUI unknownText;
        public Material infoMat;
        public Material blueOutlineMat;

        public TextMeshProUGUI notificationText;

        public TextMeshProUGUI levelProgressCurrentLevel;
        public TextMeshProUGUI levelProgressText;
        public Slider levelProgress;
        public Image levelProgressFill;

        // Left Panel
        public RectTransform disciplinesContent;
        public GridLayoutGroup disciplinesGridLayout;
        public WorkerDisciplineControl disciplinePrefab;

        public RectTransform unavailableContent;
        public TextMeshProUGUI unavailableText;

        public RectTransform workerSlotsContent;
        public TextMeshProUGUI workerSlotsAmountText;
        public TextMeshProUGUI workerSlotsText;

        public TextMeshProUGUI goldText;

        public Image goldImage;
        public Image playerLevelShieldImage;
        public Image backgroundImage;
        public Color disabledColor;
        public Sprite normalCard;
        public Sprite hiredCard;
        public Sprite blueCard;

        /// <summary>
        /// Cached employee for the current worker; null means either not looked up yet or not
        /// employed.
        /// </summary>
        private Employee _employee;
        /// <summary>
        /// Filled from the city on first read and not reassigned afterward in this class.
        /// </summary>
        private List<string> _nextImprovementsUid;
        /// <summary>
        /// Async loader for the worker's body prefab; OnLoadBody parents the result under
        /// workerPrefabHolder.
        /// </summary>
        private LoadingReference _bodyReference;

        public override object data
        {
            get
            {
                return base.data;
            }
            set
            {
                // Clearing the employee first removes its change handler, so the old worker's
                // employee no longer redraws this card.
                employee = null;

                // Unsubscribe while data still holds the old value, since worker and
                // employeeSlotData both read data.
                if (worker != null)
                {
                    worker.callbackContext.onChanges -= OnWorkerChange;
                }

                else if (employeeSlotData != null)
                {
                    Game.instance.user.Employees.onChildChange -= OnEmployeeChange;
                }

                base.data = value;

                // The new data is subscribed by mode: worker cards listen to the worker, slot
                // cards to the employee collection.
                if (worker != null)
                {
                    worker.callbackContext.onChanges += OnWorkerChange;
                    gameObject.name = worker.Uid + "CardControl";
                }

                else if (employeeSlotData != null)
                {
                    Game.instance.user.Employees.onChildChange += OnEmployeeChange;
                }
            }
		}

		/// <summary>
		/// Null whenever data is not a Worker, as on slot cards.
		/// </summary>
		Worker worker
		{
            get
            {
                if (data != null)
                {
                    return data as Worker;
                }

                return null;
            }
		}

        Employee employee
        {
            get
            {
				// The lookup needs a worker; a null result isn't cached, so each read repeats the
				// lookup until an employee exists.
				if (_employee == null)
				{
					employee = Game.instance.user.FindEmployeeByUid(worker.Uid);
				}
				return _employee;
            }

            set
            {
                // The setter keeps one subscription at most, always on the employee currently
                // cached.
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

        SlotData employeeSlotData
        {
            get
            {
                if (data is SlotData)
                {
                    return data as SlotData;
                }

                return null;
            }
        }

        List<string> nextImprovementsUid
        {
            get
            {
                if (_nextImprovementsUid == null)
                {
                    _nextImprovementsUid = Game.instance.user.City.nextImprovementsUid;
                }

                return _nextImprovementsUid;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The body loader and the server and unlock-manager listeners are created here and
            // removed in Shutdown.
            _bodyReference = new LoadingReference();
            _bodyReference.OnAsyncResult += OnLoadBody;

            selectionButton.onClick.AddListener(OnSelection);

            // Server updates come for any employee, so OnEmployeeUpdateEvent checks the uid before
            // redrawing.
            Game.instance.serverEventDispatcher.AddListener<EmployeeUpdateEvent>(OnEmployeeUpdateEvent, NetworkEventDispatcher.Priority.Normal);

            Game.instance.recentUnlockManager.onChange += UpdateNotification;
        }

        protected override void Shutdown()
        {
            base.Shutdown();

            _bodyReference.OnAsyncResult -= OnLoadBody;
            _bodyReference.Unload();

            selectionButton.onClick.RemoveListener(OnSelection);

            Game.instance.serverEventDispatcher.RemoveListener<EmployeeUpdateEvent>(OnEmployeeUpdateEvent);

            Game.instance.recentUnlockManager.onChange -= UpdateNotification;

            // Assigning null runs the data setter, which drops the employee, worker and
            // employee-collection handlers before the children are destroyed.
            data = null;
            Utils.DestroyChildren(workerPrefabHolder, true);
            Utils.DestroyChildren(disciplinesContent, true);
        }

        private void OnWorkerChange(object sender, CallbackArgs e)
        {
            UpdateUI();
        }

        private void OnEmployeeChange(object sender, CallbackArg e)
        {
            // In slot mode the card follows the next employee to unlock: once a slot fills, the
            // card switches to the following slot's data, and the setter re-subscribes.
            Employee nextEmployee = Game.instance.user.FindNextEmployeeToUnlock();

            if (nextEmployee != null)
            {
                SlotData slotData = Game.instance.data.FindEmployeeSlot(nextEmployee.Index);
                if (slotData != null)
                {
                    data = slotData;
                }
            }
        }

        private void OnEmployeeUpdateEvent(object sender, NetworkEventDispatcher.EventArgs e)
        {
            EmployeeUpdateEvent eventData = e.evt as EmployeeUpdateEvent;
            string uid = eventData.data["uid"] as string;
            if (worker != null && uid == worker.Uid)
            {
                UpdateUI();
            }
        }

		private void OnSelection()
		{
			// Only cards the player can act on become selected: unlocked or employed workers, and
			// slot cards.
			if ((worker != null && (worker.isUnlocked || employee != null)) || employeeSlotData != null)
			{
				selected = true;
			}
		}

        private void OnEmployeChange(object sender, CallbackArgs e)
        {
            // Delete our cached employee
            employee = null;

            // The next read of employee in UpdateUI looks it up again and subscribes to whatever
            // it finds.
            UpdateUI();
        }


        void OnLoadBody(LoadResult result)
		{
			if (result == LoadResult.Success)
			{
				// The instance is parented with false, so it keeps its local transform inside the
				// holder.
				GameObject workerBody = _bodyReference.Instanciate<GameObject>();
				if (workerBody != null)
				{
                    workerBody.transform.SetParent(workerPrefabHolder.transform, false);
                    workerBody.name = _bodyReference.name;
                }
			}
		}

		private void UpdateWorker()
		{
            // The slots panel belongs to slot mode and is hidden on every worker card.
            workerSlotsContent.gameObject.SetActive(false);

            // The previous body and load are dropped before a new load, so an earlier worker's
            // model doesn't stay under the holder.
            Utils.DestroyChildren(workerPrefabHolder, true);
            _bodyReference.Unload();

            // Name and model are revealed when the worker is unlocked, employed, or has an xpScale
            // of at most 1.20, even while still locked.
            if (worker.isUnlocked || employee != null || worker.data.xpScale <= 1.20f)
            {
                unknownText.gameObject.SetActive(false);

                string bundleName = worker.Uid + "Card";
                _bodyReference.LoadAsync(bundleName, typeof(GameObject));

                workerName.text = worker.data.name;
                workerName.fontSharedMaterial = infoMat;
            }
            else if (worker.unlock == null || (worker.unlock.type == WorkerUnlockData.Type.Achievement && worker.unlock.achievementData.hidden == false)
                || (worker.unlock.type == WorkerUnlockData.Type.Improvement && !nextImprovementsUid.Contains(worker.unlock.improvementData.uid)))
            {
                // No unlock rule, a visible achievement, or an improvement not among the city's
                // next improvements: the name is blanked and the label hidden here, but
                // UpdateInfoPanel, which runs next, shows the label again for this case and dims
                // the card.
                unknownText.gameObject.SetActive(false);
                workerName.text = string.Empty;
            }
            else
            {
                // Remaining case: the unlock depends on a hidden achievement or on an improvement
                // the city can build next.
                unknownText.gameObject.SetActive(true);
                workerName.text = string.Empty;
            }
        }

		void UpdateProgressBar()
		{
            levelProgressText.gameObject.SetActive(false);

            // The level bar appears only for unlocked or employed workers.
            if (worker.isUnlocked || employee != null)
            {
                levelProgressCurrentLevel.text = worker.Level.value.ToString();

                levelProgress.gameObject.SetActive(true);

                // At max level the bar is forced full on a 0 to 1 range, with a gray fill and the
                // max-level text.
                if (worker.Level >= worker.maxLevel)
                {
                    levelProgressText.gameObject.SetActive(true);
                    levelProgressText.text = Game.instance.text.GetText("max_level", true);
                    levelProgressFill.sprite = Game.instance.assets.GetTexture("meter_gray");
                    levelProgress.minValue = 0.0f;
                    levelProgress.maxValue = 1.0f;
                    levelProgress.value = 1.0f;
                }
                else
                {
                    levelProgressFill.sprite = Game.instance.assets.GetTexture("meter_green_fill");
                    levelProgress.minValue = 0.0f;
                    // Otherwise the bar spans 0 to the XP needed for the next level; e.g. 200 XP
                    // toward 500 fills 40%.
                    levelProgress.maxValue = worker.nextLevelXp;
                    levelProgress.value = worker.Xp.value;
                }
            }
            else
            {
                levelProgress.gameObject.SetActive(false);
            }
        }

        void UpdateInfoPanel()
		{
            // Reset first, because the locked branch below tints the background and label with
            // disabledColor and cards are redrawn in place.
            backgroundImage.material = null;
			backgroundImage.color = Color.white;
            unknownText.color = Color.white;

			if (worker.isUnlocked || employee != null || worker.data.xpScale <=1.20f)
            {
                // Locked workers with a low xpScale show an unlock hint instead of disciplines,
                // naming the next improvement step and its level; the hint text only changes when
                // a next step is found.
                if (!worker.isUnlocked && worker.data.xpScale <= 1.20f)
                {
                    disciplinesContent.gameObject.SetActive(false);
                    unavailableContent.gameObject.SetActive(true);

                    ImprovementData nextStep = (worker.unlock != null && worker.unlock.type == WorkerUnlockData.Type.Improvement) ? Game.instance.user.City.GetNextStepToUnlock(worker.unlock.improvementData) : null;
                    if (nextStep != null)
                    {
                        unavailableText.text = string.Format(Game.instance.text.GetText("worker_unlock", true), Game.instance.data.FindImprovementName(nextStep), nextStep.level);
                    }
                }
                else
                {
                    disciplinesContent.gameObject.SetActive(true);
                    unavailableContent.gameObject.SetActive(false);
                }

				// Discipline badges are rebuilt from scratch on every refresh.
				Utils.DestroyChildren(disciplinesContent, true);

                int disciplineCount = 0;
				foreach (KeyValuePair<string, long> discipline in worker.Disciplines)
				{
					// Zero-valued disciplines and the mastery entry are skipped.
					if (discipline.Value > 0 && discipline.Key != "mastery")
					{
						WorkerDisciplineControl workerDisciplineControl = Clone(disciplinePrefab, true);
						workerDisciplineControl.disciplineImage.sprite = Game.instance.assets.GetTexture(discipline.Key);
                        workerDisciplineControl.disciplineLevel.text = discipline.Value.ToString();
                        // Badges are green on employed workers and normal otherwise.
                        workerDisciplineControl.background.color = employee != null ? workerDisciplineControl.green : workerDisciplineControl.normal;
                        workerDisciplineControl.SetParent(disciplinesContent);

						workerDisciplineControl.gameObject.name = worker.Uid + discipline.Key;

                        ++disciplineCount;
					}
		        }

                // More than two badges anchor at the top; one or two are centered vertically.
                if (disciplineCount > 2)
                {
                    disciplinesGridLayout.childAlignment = TextAnchor.UpperCenter;
                }
                else
                {
                    disciplinesGridLayout.childAlignment = TextAnchor.MiddleCenter;
                }
            }
            else
            {
                disciplinesContent.gameObject.SetActive(false);

                // Same test as in UpdateWorker: with nothing to reveal, only the unknown label
                // shows and the background and label are dimmed.
                if (worker.unlock == null || (worker.unlock.type == WorkerUnlockData.Type.Achievement && worker.unlock.achievementData.hidden == false)
                 || (worker.unlock.type == WorkerUnlockData.Type.Improvement && !nextImprovementsUid.Contains(worker.unlock.improvementData.uid)))
                {
                    unavailableContent.gameObject.SetActive(false);
                    unknownText.gameObject.SetActive(true);
					backgroundImage.color = disabledColor;
					unknownText.color = disabledColor;
				}
                else
                {
                    unavailableContent.gameObject.SetActive(true);

                    // Improvement unlocks name the improvement and its required level; achievement
                    // unlocks show the achievement uid.
                    if (worker.unlock.type == WorkerUnlockData.Type.Improvement)
                    {
                        unavailableText.text = string.Format(Game.instance.text.GetText("complete_improvement", true), Game.instance.data.FindImprovementName(worker.unlock.improvementData), worker.unlock.improvementData.level);
                    }
                    else if (worker.unlock.type == WorkerUnlockData.Type.Achievement)
                    {
                        unavailableText.text = string.Format(Game.instance.text.GetText("complete_achievement", true), worker.unlock.achievementData.uid);
                    }
                }
            }
        }

		private void UpdateHirePanel()
		{
            // The sprite is reset on each refresh, so a card whose worker stops being employed
            // goes back to the normal card.
            backgroundImage.sprite = normalCard;
            goldImage.gameObject.SetActive(false);

            if (worker.isUnlocked || employee != null)
            {
                // Employed workers get the hired card and no price; unlocked but unemployed
                // workers show their abbreviated pay with the gold icon.
                if (employee != null)
                {
                    goldText.text = string.Empty;

                    backgroundImage.sprite = hiredCard;
                }
                else
                {
                    goldImage.gameObject.SetActive(true);
                    goldText.text = Utils.abreviateNumber(worker.pay, 1);
                }
            }
            else
            {
                // Locked workers show no price.
                goldText.text = string.Empty;
            }
        }

        void UpdateWorkerSlots()
        {
            // Slot mode clears everything tied to a worker, including any loaded body, before
            // drawing the slot.
            gameObject.name = "WorkerSlotCard";

            Utils.DestroyChildren(workerPrefabHolder, true);
            _bodyReference.Unload();

            unknownText.gameObject.SetActive(false);

            levelProgress.gameObject.SetActive(false);

            disciplinesContent.gameObject.SetActive(false);
            unavailableContent.gameObject.SetActive(false);

            workerName.text = Game.instance.text.GetText("worker_slot", true);
            workerName.fontSharedMaterial = blueOutlineMat;

            workerSlotsContent.gameObject.SetActive(true);
            // Counts the employees whose Locked flag is false.
            workerSlotsAmountText.text = Game.instance.user.Employees.Where(x => !x.Locked).Count().ToString();
            workerSlotsText.text = Game.instance.text.GetText("max_employees", true);

            backgroundImage.sprite = blueCard;

            // With the player at or above the slot's level, the gold price shows; below it, a
            // shield shows the required level in the gold text.
            if (Game.instance.user.Level >= employeeSlotData.level)
            {
                playerLevelShieldImage.gameObject.SetActive(false);
                goldImage.gameObject.SetActive(true);
                goldText.text = Utils.abreviateNumber(employeeSlotData.gold, 1);
            }
            else
            {
                playerLevelShieldImage.gameObject.SetActive(true);
                goldImage.gameObject.SetActive(false);
                goldText.text = employeeSlotData.level.ToString();
            }
        }

        protected override void OnUpdateUI()
        {
            if (worker != null)
            {
                // The employee cache is dropped so each refresh looks it up again.
                employee = null;
                UpdateWorker();
                UpdateProgressBar();
                UpdateInfoPanel();
                UpdateHirePanel();
                UpdateNotification();
            }
            else if (employeeSlotData != null)
            {
                // Slot cards never show the new-unlock label.
                notificationText.text = string.Empty;
                UpdateWorkerSlots();
            }
        }

        void UpdateNotification()
        {
            // Shows the title-formatted "new" text with "!" while the worker has an unseen unlock,
            // else clears it; it also runs on every recentUnlockManager change.
            bool hasUnseen = worker != null && Game.instance.recentUnlockManager.workers.HasUnseen(worker.data);
            notificationText.text = hasUnseen ? Utils.FormatTitle(Game.instance.text.GetText("new", true)) + "!" : string.Empty;
        }

        private void OnInfo()
        {
            ViewDetail view = Game.instance.views.ViewCreate<ViewDetail>();
            view.worker = worker;
            view.ViewShow();
        }
    }
}
