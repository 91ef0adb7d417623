/*
 * Edits one discipline of a worker as a row: it shows the worker's current level and lets the
 * player add points from the parent's free pool, or remove only the points added so far.
 * _startingDiscipline holds the committed level and _currentDiscipline holds the level including
 * pending changes. The parent learns of each change through onDisciplineAdd and
 * onDisciplineRemove. worker and discipline can be set in either order, and the row refreshes once
 * both are present. Holding the add or remove button repeats the action at _pointsPerSeconds. Any
 * change event from the worker resets the pending points.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class DetailWorkerDisciplineControl : Control
    {
        public Button addButton;
        public LongPress addLongPress;
        public Button removeButton;
        public LongPress removeLongPress;
        public Image addBackground;
        public Image removeBackground;
        public ImageLoader disciplineImage;
        public TMPro.TextMeshProUGUI disciplineLevel;
        public TMPro.TextMeshProUGUI disciplineName;

        public Material desaturate;
        /// <summary>
        /// A per-row copy of desaturate, tinted with disabledColor and created lazily in UpdateUI,
        /// so the shared material asset is never modified.
        /// </summary>
        Material _desaturate;
        public Color disabledColor;

        public Material positiveMat;
        public Material normalMat;

        public Image background;
        public Material UI_Med;
        public Material UI_Light;

        public TooltipControl tooltipPrefab;
        public Button tooltipButton;
        public Button disciplineImageTooltipButton;

        public System.Action onDisciplineAdd
        {
            get;
            set;
        }

        public System.Action onDisciplineRemove
        {
            get;
            set;
        }

        public string description
        {
            get;
            set;
        }

        Worker _worker;
        /// <summary>
        /// The row recomputes only if discipline is already set; otherwise the discipline setter
        /// performs the first refresh.
        /// </summary>
        public Worker worker
        {
            get
            {
                return _worker;
            }

            set
            {
                _worker = value;
                if (!string.IsNullOrEmpty(discipline))
                {
                    _startingDiscipline = worker.GetDiscipline(discipline);
                    _currentDiscipline = _startingDiscipline;
                    UpdateUI();
                }
            }
        }

        string _discipline;
        public string discipline
        {
            get
            {
                return _discipline;
            }

            set
            {
                _discipline = value;
                if (worker != null)
                {
                    _startingDiscipline = worker.GetDiscipline(_discipline);
                    _currentDiscipline = _startingDiscipline;
                    UpdateUI();
                }
            }
        }

        /// <summary>
        /// The committed level, taken when worker or discipline is set or when the worker changes.
        /// Removal never goes below it.
        /// </summary>
        long _startingDiscipline;
        public long startingDiscipline
        {
            get
            {
                return _startingDiscipline;
            }
        }

        /// <summary>
        /// The committed level plus pending points. Only the add and remove handlers move it, by
        /// one point each.
        /// </summary>
        long _currentDiscipline;
        public long currentDiscipline
        {
            get
            {
                return _currentDiscipline;
            }
        }

        public DetailWorkerDisciplinesControl disciplinesControl
        {
            get;
            set;
        }

        /// <summary>
        /// Reads the parent's pool, so disciplinesControl must be set before UpdateUI or any click.
        /// </summary>
        public long freeDiscipline
        {
            get
            {
                return disciplinesControl.freeDisciplines;
            }
        }

        /// <summary>
        /// Long-press timing: _timer is the total held time and _lastTimer the time already turned
        /// into points. Add and remove share both timers.
        /// </summary>
        float _timer = 0.0f;
        float _lastTimer = 0.0f;
        bool _addLongPress = false;
        bool _removeLongPress = false;
        float _pointsPerSeconds = 10.0f;

        protected override void Start()
        {
            base.Start();

            // worker must be assigned before Start, because its change event is subscribed here.
            worker.callbackContext.onChanges += OnWorkerChange;

            addButton.onClick.AddListener(OnAddDiscipline);
            addLongPress.onLongPressStart += OnAddLongPressStart;
            addLongPress.onLongPressEnd += OnAddLongPressEnd;

            removeLongPress.onLongPressStart += OnRemoveLongPressStart;
            removeLongPress.onLongPressEnd += OnRemoveLongPressEnd;
            removeButton.onClick.AddListener(OnRemoveDiscipline); 

            tooltipButton.onClick.AddListener(OnTooltip);
            disciplineImageTooltipButton.onClick.AddListener(OnTooltip);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _desaturate = null;

            worker.callbackContext.onChanges -= OnWorkerChange;

            addButton.onClick.RemoveListener(OnAddDiscipline);
            addLongPress.onLongPressStart -= OnAddLongPressStart;
            addLongPress.onLongPressEnd -= OnAddLongPressEnd;

            removeLongPress.onLongPressStart -= OnRemoveLongPressStart;
            removeLongPress.onLongPressEnd -= OnRemoveLongPressEnd;
            removeButton.onClick.RemoveListener(OnRemoveDiscipline);

            tooltipButton.onClick.RemoveListener(OnTooltip);
            disciplineImageTooltipButton.onClick.RemoveListener(OnTooltip);
        }

        public void ForceUpdate()
        {
            UpdateUI();
        }

        void UpdateUI()
        {
            // Looks up tooltip text under the key "{discipline}_tooltip"; OnTooltip shows it.
            description = Game.instance.text.GetText(discipline + "_tooltip", true);

            if (_desaturate == null)
            {
                _desaturate = UnityEngine.Object.Instantiate(desaturate) as Material;
                _desaturate.SetColor("_Color", disabledColor);
            }

            disciplineImage.LoadAsync(discipline);

            // count is the user's modifier value plus this row's pending points. For example, a
            // modifier of 3 with starting 2 and current 4 gives 5, shown as "Name (5/limit)". The
            // suffix is skipped when limit is 0 or less, and always for "mastery".
            long limit = (long)Game.instance.user.Modifier.value[discipline + "_capacity"];
            long count = (long)Game.instance.user.Modifier.value[discipline] + (currentDiscipline - _startingDiscipline);

            disciplineName.text = Utils.FormatTitle(Game.instance.data.GetText(discipline));
            if (limit > 0 && discipline != "mastery")
            {
                disciplineName.text = string.Format("{0} ({1}/{2})", disciplineName.text, count, limit);
            }

            // Only disciplines the worker already has can be raised. Otherwise the row is greyed
            // with the desaturated icon and has no buttons.
            if (startingDiscipline > 0)
            {
                background.material = UI_Med;
                disciplineLevel.text = Utils.FormatNumber(currentDiscipline, ',');
                // Uses the positive material while points are pending or when the worker reports a
                // change to this discipline.
                disciplineLevel.fontSharedMaterial = (currentDiscipline > startingDiscipline || worker.HasDisciplineBeenChanged(discipline) ? positiveMat : normalMat);

                disciplineImage.SetMaterial(null);

                // While changes are pending, the remove button takes the icon's place.
                removeButton.gameObject.SetActive(currentDiscipline != _startingDiscipline);
                disciplineImage.gameObject.SetActive(currentDiscipline == _startingDiscipline);
                addButton.gameObject.SetActive(freeDiscipline > 0);
            }
            else
            {
                background.material = UI_Light;
                disciplineLevel.text = "<#999999>-</color>";
                disciplineImage.SetMaterial(_desaturate);
                removeButton.gameObject.SetActive(false);
                addButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Adds a point only while the parent's pool has one, then notifies the parent through
        /// onDisciplineAdd. The row refreshes even when no point was added.
        /// </summary>
        void OnAddDiscipline()
        {
            if (freeDiscipline > 0)
            {
                _currentDiscipline++;
                Utils.Fire(onDisciplineAdd);
                Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericClick, null, eSoundId.eInvalidSoundId);
            }

            UpdateUI();
        }

        /// <summary>
        /// Removes only pending points, never going below the committed level.
        /// </summary>
        void OnRemoveDiscipline()
        {
            if (currentDiscipline > _startingDiscipline)
            {
                _currentDiscipline--;
                Utils.Fire(onDisciplineRemove);
                Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericClick, null, eSoundId.eInvalidSoundId);
            }

            UpdateUI();
        }

        /// <summary>
        /// Any change on the worker discards pending points and reloads the committed level.
        /// </summary>
        void OnWorkerChange(object sender, CallbackArgs e)
        {
            _startingDiscipline = worker.GetDiscipline(discipline);
            _currentDiscipline = _startingDiscipline;
            UpdateUI();
        }

        void OnTooltip()
        {
            TooltipControl tooltip = Control.Clone(tooltipPrefab);
            tooltip.Init(rectTransform, description);
        }
        /// <summary>
        /// Removing the click listener during the hold keeps the release from also counting as a
        /// tap; the end handlers restore it and reset the timers.
        /// </summary>
        void OnAddLongPressStart()
        {
            _addLongPress = true;
            addButton.onClick.RemoveListener(OnAddDiscipline);
        }

        void OnAddLongPressEnd()
        {
            _addLongPress = false;
            _timer = 0.0f;
            _lastTimer = 0.0f;
            addButton.onClick.AddListener(OnAddDiscipline);
        }

        void OnRemoveLongPressStart()
        {
            _removeLongPress = true;
            removeButton.onClick.RemoveListener(OnRemoveDiscipline);
        }

        void OnRemoveLongPressEnd()
        {
            _removeLongPress = false;
            _timer = 0.0f;
            _lastTimer = 0.0f;
            removeButton.onClick.AddListener(OnRemoveDiscipline);
        }

        /// <summary>
        /// Turns held time into points at intervals of 0.1s. For example, 0.25s held with
        /// _lastTimer 0 gives steps = Convert.ToInt64(2.5) = 2 (the conversion rounds to nearest
        /// even), and _lastTimer becomes 0.2. Because of this rounding, 0.16s already gives 2
        /// steps. Add wins if both presses are active.
        /// </summary>
        void Update()
        {
            if (_addLongPress == true)
            {
                _timer += Time.deltaTime;

                float interval = 1.0f / _pointsPerSeconds;

                long steps = Convert.ToInt64((_timer - _lastTimer) / interval);
                for (int i = 0; i < steps; ++i)
                {
                    OnAddDiscipline();
                }

                if (steps > 0)
                {
                    _lastTimer += steps * interval;
                }
            }
            else if (_removeLongPress == true)
            {
                _timer += Time.deltaTime;

                float interval = 1.0f / _pointsPerSeconds;

                long steps = Convert.ToInt64((_timer - _lastTimer) / interval);
                for (int i = 0; i < steps; ++i)
                {
                    OnRemoveDiscipline();
                }

                if (steps > 0)
                {
                    _lastTimer += steps * interval;
                }
            }
        }
    }
}
