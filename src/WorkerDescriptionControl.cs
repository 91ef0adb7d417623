/*
 * Shows a detail panel for one worker. Assigning the worker property fills the text fields, builds
 * one row per discipline with a positive level, and starts an async load of the worker's detail
 * card, which is placed under workerPrefabHolder once loaded. Update and AnimComplete then switch
 * the card's Spine skeleton between "idle" and "idle2" on a random timer. The exit button and
 * click catcher remove the card, hide the panel and fire onClosing, while OnDestroy unloads the
 * card reference and removes the click listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Bellanor;

namespace Bellanor
{
    public class WorkerDescriptionControl : Control
    {
        public RectTransform workerDescriptionPanel;
        public RectTransform disciplinesContent;
        public TMPro.TextMeshProUGUI workerName;
        public TMPro.TextMeshProUGUI workerProfession;
        public TMPro.TextMeshProUGUI workerDescription;
        public TMPro.TextMeshProUGUI workerDisciplines;
        public TMPro.TextMeshProUGUI workerPointsPerLevel;
        public TMPro.TextMeshProUGUI pointsPerLevel;
        public RectTransform workerPrefabHolder;
        public ButtonController exitButton;
        public ButtonController clickCatcher;
        public WorkerDisciplineControl workerDisciplinePrefab;

        private Worker _worker;
        /// <summary>
        /// Seconds of idle before the next "idle2" plays; it is compared against _idleTimerAnim in
        /// Update.
        /// </summary>
        private float _randomAnimTimerInterval;
        private readonly List<WorkerDisciplineControl> _disciplineEntries = new List<WorkerDisciplineControl>();
        private SkeletonAnimation _skeletonAnim;
        private float _idleTimerAnim;
        /// <summary>
        /// Kept so UnloadBody can unhook OnLoadBody and release the loaded card.
        /// </summary>
        private LoadingReference _bodyReference;

        /// <summary>
        /// Setting a worker rebuilds the text, replaces the discipline entries and starts loading the card.
        /// </summary>
        public Worker worker
        {
            set
            {
                // Stored first because the three update methods read it back through the getter.
                _worker = value;
                this.UpdateWorkerDescription();
                this.UpdateWorkerDisciplines();
                this.UpdateWorkerChibi();
            }
            get
            {
                return _worker;
            }
        }

        public Action onClosing;

        protected override void Start()
        {
            base.Start();
            // Int overload of Random.Range, so the first interval is a whole number from 5 to 9.
            _randomAnimTimerInterval = UnityEngine.Random.Range(5, 10);
            clickCatcher.onClick.AddListener(this.OnExit);
            exitButton.onClick.AddListener(this.OnExit);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.UnloadBody();
            clickCatcher.onClick.RemoveListener(this.OnExit);
            exitButton.onClick.RemoveListener(this.OnExit);
        }

        private void Update()
        {

            if (_skeletonAnim != null)
            {
                _idleTimerAnim += Time.deltaTime;

                // The name check stops the swap from re-arming, and AnimComplete from being
                // subscribed again, while "idle2" is still playing.
                if (_idleTimerAnim > _randomAnimTimerInterval && _skeletonAnim.AnimationName != "idle2")
                {
                    _skeletonAnim.AnimationName = "idle2";
                    _skeletonAnim.Reset();
                    _skeletonAnim.state.Complete += AnimComplete;
                    // Later intervals are whole numbers from 8 to 14.
                    _randomAnimTimerInterval = UnityEngine.Random.Range(8, 15);
                    _idleTimerAnim = 0f;
                }
            }
        }

        private void UpdateWorkerDescription()
        {
            workerName.text = worker.data.name;
            workerProfession.text = Game.instance.text.GetText("worker", true);
            // The dialog key is the worker's Uid followed by "_description".
            workerDescription.text = Game.instance.data.GetDialog(worker.Uid + "_description", true);

            workerDisciplines.text = Game.instance.text.GetText("starting_disciplines", true);
            workerPointsPerLevel.text = Game.instance.text.GetText("points_per_level", true);
            pointsPerLevel.text = worker.data.pointsPerLevel.ToString();
        }

        private void UpdateWorkerDisciplines()
        {
            // Entries left from a previous worker are destroyed first; the null check skips
            // entries Unity has already destroyed.
            foreach (var entry in _disciplineEntries)
            {
                if (entry != null)
                {
                    Destroy(entry);
                }
            }
            _disciplineEntries.Clear();
            foreach (var disciplines in worker.Disciplines)
            {
                // Only levels above zero get a row, so a discipline at 0 is not shown.
                if (disciplines.Value > 0)
                {
                    WorkerDisciplineControl disciplineIns = Clone(workerDisciplinePrefab, true);
                    _disciplineEntries.Add(disciplineIns);
                    disciplineIns.disciplineImage.sprite = Game.instance.assets.GetTexture(disciplines.Key);
                    // Fully transparent, so only the icon and level appear.
                    disciplineIns.background.color = new Color(0, 0, 0, 0);
                    disciplineIns.disciplineLevel.text = disciplines.Value.ToString();
                    disciplineIns.SetParent(disciplinesContent);
                    // For example, with Uid "w1" and key "fire" the object is named "w1fire".
                    disciplineIns.gameObject.name = worker.Uid + disciplines.Key;
                }
            }
        }

        private void UpdateWorkerChibi()
        {
            // The asset name is the Uid plus "DetailCard".
            string detailCardBundleName = worker.Uid + "DetailCard";
            _bodyReference = new LoadingReference();
            _bodyReference.OnAsyncResult += OnLoadBody;
            _bodyReference.LoadAsync(detailCardBundleName, typeof(GameObject));

        }

        /// <summary>
        /// Async callback from the LoadingReference; if the result is not Success, no card is added
        /// and _skeletonAnim keeps its previous value.
        /// </summary>
        void OnLoadBody(LoadResult result)
        {
            if (result == LoadResult.Success)
            {
                GameObject chibiBrayden = _bodyReference.Instanciate<GameObject>();
                // Cached so Update can drive the idle animations of this card.
                _skeletonAnim = chibiBrayden.GetComponentInChildren<SkeletonAnimation>();
                if (chibiBrayden != null)
                {
                    chibiBrayden.transform.SetParent(workerPrefabHolder.transform, false);
                    chibiBrayden.name = _bodyReference.name;
                }
            }
        }

        /// <summary>
        /// Runs when "idle2" completes, returns the skeleton to "idle" and unsubscribes itself, so
        /// each swap in Update gets exactly one callback.
        /// </summary>
        void AnimComplete(Spine.AnimationState state, int trackIndex, int loopCount)
        {
            _skeletonAnim.AnimationName = "idle";
            _skeletonAnim.Reset();
            state.Complete -= AnimComplete;
        }

        private void UnloadBody()
        {
            // Clearing the field afterwards makes a second call do nothing.
            if (_bodyReference != null)
            {
                _bodyReference.OnAsyncResult -= OnLoadBody;
                _bodyReference.Unload();
                _bodyReference = null;
            }
        }

        /// <summary>
        /// Removes the instantiated card and clears _skeletonAnim so Update stops timing
        /// animations; the loaded reference itself is only released in OnDestroy.
        /// </summary>
        private void OnExit()
        {
            Utils.DestroyChildren(workerPrefabHolder, true);
            _skeletonAnim = null;
            this.workerDescriptionPanel.gameObject.SetActive(false);
            Utils.Fire(onClosing);
        }
    }
}
