/*
 * Shows an XP bar over an NPC and animates it when the NPC's level or XP changes. Start looks up
 * the NPC by the AI's name among workers and then customers, and records its level and fill ratio.
 * With autoUpdate it also subscribes to level and XP changes. Each change recomputes the target
 * ratio and moves a state machine through Deactivated, FadeIn, Progress, ProgressEndTime and
 * FadeOut, which Update advances every frame. In Progress the shown ratio climbs toward the target
 * and wraps once for each level gained. Particles run while the bar fades in and progresses.
 */
using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;

namespace Bellanor
{
    public class WorkerXpControl : Control
    {
        public BaseAI baseAi;
        public Image backgroundImage;
        public Image fillImage;
        public Slider slider;
		public GameObject rootLayout;

        public bool autoUpdate = true;

        /// <summary>
        /// Seconds spent fading, seconds the finished bar is held before fading out, and fill ratio
        /// gained per second.
        /// </summary>
        public float fadeTime = 0.5f;
        public float progressEndTime = 3f;
        public float progressSpeed = 2f;
        
        private ParentSorting _parentSorting;

        public enum ControlState
        {
            Deactivated,
            FadeIn,
            Progress,
            ProgressEndTime,
            FadeOut
        };

        /// <summary>
        /// Fired from the state setter on every assignment, including one to the current value.
        /// </summary>
        public Action OnStateChange { get; set; }

        private ControlState _state = ControlState.Deactivated;
        public ControlState state
        {
            get
            {
                return _state;
            }

            set
            {
                _state = value;
                if (OnStateChange != null)
                {
                    Utils.Fire(OnStateChange);
                }
            }
        }

        private BaseNpc _npc;

        /// <summary>
        /// The _current values hold the NPC's real level and ratio, and the _display values hold
        /// what the slider shows until AdvanceProgress catches up.
        /// </summary>
        private long _currentLevel = 0;
        private float _currentXpRatio = 0f;

        private long _displayLevel = 0;
        private float _displayXpRatio = 0f;

        private float _currentFade = 0f;
        
        private float _currentProgressEndTime = 0f;

        private ParticleSystem[] particles;

        protected override void Awake()
        {
            base.Awake();

            particles = gameObject.GetComponentsInChildren<ParticleSystem>();
            _parentSorting = GetComponent<ParentSorting>();
        }

        protected override void Start()
        {
            base.Start();
            _npc = Game.instance.user.FindWorkerByUid(baseAi.aiName);
            if (_npc == null)
            {
                _npc = Game.instance.user.FindCustomerByUid(baseAi.aiName);
            }

            // With no matching NPC nothing is subscribed and the initial hide and particle stop
            // are skipped.
            if (_npc == null)
            {
                return ;
            }

            _currentLevel = _npc.Level.value;
            // At maximum level the bar is drawn full instead of dividing by the next level's XP;
            // otherwise 30 XP out of 120 gives 0.25.
            if (_currentLevel < Game.instance.data.Constants.maximumHeroLevel)
            {
                _currentXpRatio = (float)_npc.Xp.value / _npc.nextLevelXp;
            }
            else
            {
                _currentXpRatio = 1f;
            }

            _displayXpRatio = _currentXpRatio;
            _displayLevel = _currentLevel;

            if (autoUpdate)
            {
                _npc.Level.onChange += OnLevelChange;
                _npc.Xp.onChange += OnXpChange;
            }

            slider.value = _displayXpRatio;

            SetControlActive(false);
            StopParticles();
        }

        protected override void OnDestroy()
        {
            if (_npc != null && autoUpdate)
            {
                _npc.Level.onChange -= OnLevelChange;
                _npc.Xp.onChange -= OnXpChange;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Re-parents the control under the given AI, points its canvas at that floor's camera and
        /// makes the control and its particles sort with the AI's object. It relies on the fields
        /// set in Awake.
        /// </summary>
        public void InitWorkerAi(BaseAI workerAi)
        {
            this.baseAi = workerAi;
            this.transform.SetParent(this.baseAi.transform);
            GetComponent<Canvas>().worldCamera = this.baseAi.floor._camera;
            GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
            GetComponent<RectTransform>().localScale = Vector3.one;
            _parentSorting.sortingParent = this.baseAi.gameObject;
            foreach (ParticleSystem ps in particles)
            {
                ParentSorting sorting = ps.GetComponent<ParentSorting>();
                if (sorting != null)
                {
                    sorting.sortingParent = this.baseAi.gameObject;
                }
            }
        }

        private bool AdvanceProgress()
        {
            // At 60 frames per second and progressSpeed 2, the ratio grows by about 0.033 per
            // frame, so a full bar takes half a second.
            _displayXpRatio += Time.deltaTime * progressSpeed;
            if (_displayLevel == _currentLevel)
            {
                if (_displayXpRatio > _currentXpRatio)
                {
                    _displayXpRatio = _currentXpRatio;
                }
                slider.value = _displayXpRatio;
                // Returns true only once the display reaches the target on the same level, which
                // ends Progress.
                return _displayXpRatio == _currentXpRatio;
            }
            else if (_displayXpRatio > 1f)
            {
                _displayXpRatio = 0f;
                _displayLevel++;
                baseAi.PlayLevelupAnim();
            }
            slider.value = _displayXpRatio;
            return false;
        }

        void OnLevelChange(object sender, CallbackArg e)
        {
            UpdateCurrentXpAndLevel();            
        }

        void OnXpChange(object sender, CallbackArg e)
        {
            UpdateCurrentXpAndLevel();
        }

        public void UpdateCurrentXpAndLevel()
		{
			_currentLevel = _npc.Level.value;
			if (_currentLevel < Game.instance.data.Constants.maximumHeroLevel)
			{
				_currentXpRatio = (float)_npc.Xp.value / _npc.nextLevelXp;
			}
			else
			{
				_currentXpRatio = 1f;
			}

			// FadeIn and Progress keep their state and simply get a new target. FadeOut turns back
			// into FadeIn and keeps _currentFade, so the fade resumes from its current alpha.
			if (state == ControlState.Deactivated)
			{
				state = ControlState.FadeIn;
				_currentFade = 0f;
			}
			else if (state == ControlState.ProgressEndTime)
			{
				state = ControlState.Progress;
			}
			else if (state == ControlState.FadeOut)
			{
				state = ControlState.FadeIn;
			}
		}

        private void SetControlActive(bool active)
        {
            // Toggles only on a real change, so Update can call it every frame.
            if (rootLayout.activeInHierarchy != active)
            {
                rootLayout.SetActive(active);
                _parentSorting.enabled = active;
            }
        }

        void Update()
        {
            switch (state)
            {
                case ControlState.Deactivated:
                    SetControlActive(false);
                    break;
                case ControlState.FadeIn:
                    StartParticles();
                    SetControlActive(true);
                    _currentFade += Time.deltaTime;
                    if (_currentFade > fadeTime)
                    {
                        _currentFade = fadeTime;
                        state = ControlState.Progress;
                    }
                    // Alpha is the fade progress from 0 to 1; 0.25 s into a 0.5 s fade gives 0.5.
                    SetFadeAlpha(_currentFade / fadeTime);
                    break;
                case ControlState.Progress:
                    StartParticles();
                    if (AdvanceProgress())
                    {
                        _currentProgressEndTime = 0f;
                        state = ControlState.ProgressEndTime;
                    }
                    break;
                case ControlState.ProgressEndTime:
                    StopParticles();
                    _currentProgressEndTime += Time.deltaTime;
                    if (_currentProgressEndTime > progressEndTime)
                    {
                        state = ControlState.FadeOut;
                    }
                    break;
                case ControlState.FadeOut:
                    StopParticles();
                    // The same timer runs backwards, so alpha drops from 1 to 0 over fadeTime.
                    _currentFade -= Time.deltaTime;
                    if (_currentFade < 0f)
                    {
                        _currentFade = 0f;
                        state = ControlState.Deactivated;
                    }
                    SetFadeAlpha(_currentFade / fadeTime);
                    break;
                default: 
                    break;
            }
        }

        /// <summary>
        /// Only the background and fill images fade; the slider's other children keep their alpha.
        /// </summary>
        private void SetFadeAlpha(float alpha)
        {
            Color c = backgroundImage.color;
            c.a = alpha;
            backgroundImage.color = c;
            c = fillImage.color;
            c.a = alpha;
            fillImage.color = c;
        }

        private void StartParticles()
        {
            foreach (ParticleSystem p in particles)
            {
                // The isPlaying checks keep running systems from being restarted every frame.
                if (!p.isPlaying)
                {
                    p.Play();
                }
            }
        }

        private void StopParticles()
        {
            foreach (ParticleSystem p in particles)
            {
                if (p.isPlaying)
                {
                    p.Stop();
                }
            }
        }
    }
}
