/*
 * Shows one child control per discipline of the worker set as data, and keeps a local count of
 * unspent points that goes down and up as the children add or remove points. The chosen spread is
 * sent to the server as one SetWorkerDisciplines command when the worker is swapped out or the
 * panel is destroyed. The reset button opens a gold-or-gems popup and sends
 * ResetWorkerDisciplines, then rebuilds the list once the server answers. The children, the
 * free-point counter and a single ServerCommand are shared by all of these paths.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using System.Linq;

namespace Bellanor
{
    public class DetailWorkerDisciplinesControl : ObjectControl
    {
        public DetailWorkerDisciplineControl disciplinePrefab;
        public RectTransform content;

        public ButtonController resetSkills;
        public Image resetSkillsBackground;

        public TextMeshProUGUI pointsText;
        public TextMeshProUGUI skillsPts;

        public GoldOrGemsPopupControl expenseSelectPrefab;

        public Action onUpdate { get; set; }

        private long _freeDisciplines = 0;
        /// <summary>
        /// Apply runs before base.data changes, so pending edits go out under the old worker's Uid
        /// while the old children are still listed. The change subscription then moves, so only the
        /// current worker's changes are heard.
        /// </summary>
        public override object data
        {
            get
            {
                return base.data;
            }
            set
            {
                if (worker != null)
                {
                    Apply();
                    worker.callbackContext.onChanges -= OnWorkerChange;
                }

                if(value != null)
                {
                    // When data is cleared, the counter keeps its last value.
                    _freeDisciplines = (value as Worker).free;
                }

                base.data = value;
                if (worker != null)
                {
                    worker.callbackContext.onChanges += OnWorkerChange;
                }

                UpdateResetButton();
            }
        }

        /// <summary>
        /// Between local edits and the server's reply, this may differ from worker.free.
        /// </summary>
        public long freeDisciplines
        {
            get
            {
                return _freeDisciplines;
            }
        }

        /// <summary>
        /// An empty child list yields false, so Apply then sends nothing.
        /// </summary>
        private bool hasChanges
        {
            get
            {
                foreach(var discipline in disciplineControls)
                {
                    if(discipline.currentDiscipline != discipline.startingDiscipline)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private List<DetailWorkerDisciplineControl> disciplineControls = new List<DetailWorkerDisciplineControl>();
        private Worker worker { get { return data as Worker; } }

        /// <summary>
        /// The same command object is used by Apply and by the reset flow, and OnServerResponse
        /// listens on it.
        /// </summary>
        private ServerCommand _command = new ServerCommand();
        protected override void Start()
        {
            base.Start();

            resetSkills.onClick.AddListener(ResetWorkerDisciplines);
            resetSkills.text = Game.instance.text.GetText("reset_disciplines");
            pointsText.text = Game.instance.text.GetText("points");

            UpdateResetButton();
        }

        /// <summary>
        /// Edits are sent first while the children still exist. Setting data to null later calls
        /// Apply again, but by then the list has been cleared, so hasChanges is false and nothing
        /// is sent twice.
        /// </summary>
        protected override void OnDestroy()
        {
            Apply();

            base.OnDestroy();
            UnregisterDisciplineSelectors();
            resetSkills.onClick.RemoveListener(ResetWorkerDisciplines);
            data = null;
        }

        protected override void OnUpdateUI()
        {
            // Old children are unsubscribed and dropped before their objects are destroyed, so the
            // list only ever holds the current set.
            UnregisterDisciplineSelectors();
            Utils.DestroyChildren(content);
            DetailWorkerDisciplineControl control;
            if(worker != null)
            {
                // The label shows the local counter, which already includes unsaved edits, not
                // worker.free.
                skillsPts.text = _freeDisciplines.ToString();
                foreach(var kvp in worker.Disciplines)
                {
                    control = Clone(disciplinePrefab);
                    // Each child gets a back reference to this panel, its discipline key and the
                    // worker, and reports edits through the two events.
                    control.disciplinesControl = this;
                    control.discipline = kvp.Key;
                    control.worker = worker;
                    control.onDisciplineAdd += OnDisciplineAdd;
                    control.onDisciplineRemove += OnDisciplineRemove;
                    control.SetParent(content);
                    disciplineControls.Add(control);
                }
            }
        }

        void UnregisterDisciplineSelectors()
        {
            foreach (var control in disciplineControls)
            {
                control.onDisciplineAdd -= OnDisciplineAdd;
                control.onDisciplineRemove -= OnDisciplineRemove;
            }
            disciplineControls.Clear();
        }

        /// <summary>
        /// A worker change overwrites the local counter with the worker's own value and drops any
        /// local adjustments.
        /// </summary>
        void OnWorkerChange(object sender, CallbackArgs e)
        {
            _freeDisciplines = worker.free;
            skillsPts.text = _freeDisciplines.ToString();
            if(onUpdate != null) Utils.Fire(onUpdate);
            UpdateResetButton();
        }

        /// <summary>
        /// Each added point spends one free point; for example 3 free becomes 2. Every child is
        /// refreshed, not just the sender, because the shared counter changed.
        /// </summary>
        void OnDisciplineAdd()
        {
            _freeDisciplines--;
            skillsPts.text = _freeDisciplines.ToString();
            foreach (var control in disciplineControls)
            {
                control.ForceUpdate();
            }
            if (onUpdate != null) Utils.Fire(onUpdate);
            UpdateResetButton();
        }

        /// <summary>
        /// This mirrors OnDisciplineAdd; removing a point returns it, so 2 free becomes 3.
        /// </summary>
        void OnDisciplineRemove()
        {
            _freeDisciplines++;
            skillsPts.text = _freeDisciplines.ToString();
            foreach (var control in disciplineControls)
            {
                control.ForceUpdate();
            }
            if (onUpdate != null) Utils.Fire(onUpdate);
            UpdateResetButton();
        }

        /// <summary>
        /// If the user may not reset skills, the button is hidden. Otherwise it is enabled only
        /// when the worker reports changed disciplines, and enabling clears the background
        /// material.
        /// </summary>
        void UpdateResetButton()
        {
            if (!Game.instance.user.CanResetEmployeeSkills())
            {
                resetSkills.gameObject.SetActive(false);
            }
            else
            {
                if (worker != null && worker.HasDisciplinesBeenChanged)
                {
                    resetSkills.interactable = true;
                    resetSkillsBackground.material = null;
                }
                else
                {
                    resetSkills.interactable = false;
                }
            }
        }

        // Save any unsaved changes
        public void Apply()
        {
            if (hasChanges)
            {
                // The map holds every child's current value plus 0 for any key in
                // StaticData.DISCIPLINES that has no child. For example, children A:2 and B:1 with
                // keys A, B and C give {A:2, B:1, C:0}. Two children with the same key would make
                // Add throw.
                Dictionary<string, long> disciplines = new Dictionary<string, long>();
                foreach (var discipline in disciplineControls)
                {
                    disciplines.Add(discipline.discipline, discipline.currentDiscipline);
                }
                foreach (string key in StaticData.DISCIPLINES)
                {
                    if (!disciplines.ContainsKey(key))
                        disciplines.Add(key, 0);
                }
                _command.Send("command", "SetWorkerDisciplines", "worker", worker.Uid, "disciplines", disciplines);
            }
        }

        public void ResetWorkerDisciplines()
        {
            var popup = Clone(expenseSelectPrefab);

            long gold = worker.resetCost;
            // The gem price comes from the gold reset cost run through the segmented gold curve,
            // rounded up and at least 1. For example, 2.3 becomes 3 gems and 0.2 becomes 1.
            float cost = (float)Utils.applySegmentedCurve(Game.instance.data.goldCurves, gold);
            long gems = (long)Mathf.Max(1, Mathf.Ceil(cost));

            string title = Game.instance.text.GetText("reset_worker_skill_title");
            string message = Game.instance.text.GetText("reset_worker_skill_confirmation");

            // Any result other than Gold or Gems sends nothing. Both paying branches disable the
            // button before sending and subscribe for the reply. The gems branch also passes the
            // predicted gem price.
            popup.Init(title, message, gold, gems, (result) =>
            {
                if (result == GoldOrGemsPopupControl.DialogResult.Gold)
                {
                    Analytics.LogEvent(string.Format("Worker:{0}:ResetDisciplines:Gold:Level_{1}", worker.Uid, worker.Level));
                    resetSkills.interactable = false;
                    _command.onServerResponseEvent += OnServerResponse;
                    _command.Send("command", "ResetWorkerDisciplines", "worker", worker.Uid, "useGems", false, "gemsPrediction", 0);
                }
                else if (result == GoldOrGemsPopupControl.DialogResult.Gems)
                {
                    Analytics.LogEvent(string.Format("Worker:{0}:ResetDisciplines:Gems:Level_{1}", worker.Uid, worker.Level));
                    Analytics.LogEvent(string.Format("Gems:Purchase:ResetWorkerDisciplines:{0}:{1}", worker.Uid, cost));
                    resetSkills.interactable = false;
                    _command.onServerResponseEvent += OnServerResponse;
                    _command.Send("command", "ResetWorkerDisciplines", "worker", worker.Uid, "useGems", true, "gemsPrediction", gems);
                }
            });

            WindowManager.instance.SetPopupWindow(popup, false, false);
        }

        private void OnServerResponse()
        {
            // Unsubscribing first means the handler runs once per reset request. UpdateUI then
            // rebuilds the children from the worker's new state.
            _command.onServerResponseEvent -= OnServerResponse;
            resetSkills.interactable = false;
            UpdateUI();
        }
    }
}
