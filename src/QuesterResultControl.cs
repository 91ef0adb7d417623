/*
 * Shows one hero's quest result card and animates it in stages. OnUpdateUI fills the labels,
 * reward and XP bar from the QuesterResultInfo held in data. A QuesterResultMachine, ticked
 * through the game scheduler, then plays the pop-in clips, the XP fill and any level-ups in a
 * fixed order. The machine waits in its first state until outside code sets transitionToReturn,
 * and waits again after the info clip until transitionToXp is set. The XP bar fills one level per
 * pass, starting from the hero's oldLevel and oldXp and ending at Level and Xp. The XP tween sound
 * is shared across all cards through a static reference count.
 */
using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;

namespace Bellanor
{
	public class QuesterResultControl : ObjectControl
	{
		public Transform root;
		public RectTransform rewardContent;
		public ImageLoader rewardImage;
		public TextMeshProUGUI rewardText;

		public RectTransform heroPanel;
		public TextMeshProUGUI brokenText;
		public TextMeshProUGUI xpText;
		public TextMeshProUGUI statusText;

		public Slider xpSlider;
		public Image xpSliderFill;
		public Sprite xpSliderFillCap;
		public TextMeshProUGUI xpCapText;
		public TextMeshProUGUI heroLevel;

		public Image heroShadow;
		public Sprite shadowNormal;
		public Sprite shadowInjured;

		public RectTransform storyPanel;
		public TextMeshProUGUI storyText;

		public Animation anim;
		public AnimationClip popIn;
		public AnimationClip rewardPopIn;
		public AnimationClip storyPopIn;
		public AnimationClip infoPopIn;

		public Transform levelUpFxLocation;
		public ParticleSystem levelUpFx;

		/// <summary>
		/// Created in OnUpdateUI and read by QuesterResultXp through IsTweening, so OnUpdateUI must
		/// run before the machine reaches the XP state.
		/// </summary>
		public SliderTweener xpTweener { get; set; }
		/// <summary>
		/// Stays null until the body prefab loads, so every animation helper checks it first.
		/// </summary>
		public SkeletonAnimation skeletonAnim { get; set; }

		/// <summary>
		/// Loading handle for the hero card prefab. It is created in Awake and unloaded in
		/// OnDestroy.
		/// </summary>
		LoadingReference _heroBodyRef;
		QuesterResultMachine _machine;

		/// <summary>
		/// Saved by LevelUpHero so that OnSkeletonAnimComplete can restore the animation that was
		/// playing and notify the waiting state.
		/// </summary>
		string _prevAnim;
		Action _onAnimComplete;

		public class QuesterResultInfo
		{
			public HeroStatus status;
			public Customer hero;
			public bool isStoryLeader;
			public bool isStorySuccess;

			public QuesterResultInfo(HeroStatus status, Customer hero, bool isStoryLeader, bool isStorySuccess)
			{
				this.status = status;
				this.hero = hero;
				this.isStoryLeader = isStoryLeader;
				this.isStorySuccess = isStorySuccess;
			}
		}

		/// <summary>
		/// Each of these casts data to QuesterResultInfo, so data must hold one before Start, which
		/// already reads hero.
		/// </summary>
		public HeroStatus status { get { return ((data as QuesterResultInfo).status); } }
		public Customer hero { get { return ((data as QuesterResultInfo).hero); } }
		public bool isStoryLeader { get { return ((data as QuesterResultInfo).isStoryLeader); } }
		public bool isStorySuccess { get { return ((data as QuesterResultInfo).isStorySuccess); } }

		/// <summary>
		/// Built lazily, and its constructor places it in QuesterResultWaitForReturn.
		/// </summary>
		public QuesterResultMachine machine
		{
			get
			{
				if (_machine == null)
					_machine = new QuesterResultMachine("QuesterResultMachine", this);

				return _machine;
			}
		}

		protected override void Awake()
		{
			base.Awake();

			_heroBodyRef = new LoadingReference();
			_heroBodyRef.OnAsyncResult += OnBodyLoad;
		}

		protected override void Start()
		{
			base.Start();

			Game.instance.gameScheduler.RegisterUpdate(UpdateFsm, Scheduler.Priority.Fsm);

			hero.callbackContext.onChanges += OnHeroChange;

			// Hidden until QuesterResultReturn activates it for the pop-in.
			heroPanel.gameObject.SetActive(false);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			hero.callbackContext.onChanges -= OnHeroChange;

			_heroBodyRef.OnAsyncResult -= OnBodyLoad;
			_heroBodyRef.Unload();

			if (_xpTweenerSound != null)
				_xpTweenerSound.ActingVariation.Stop(false);

			Game.instance.gameScheduler.UnregisterUpdate(UpdateFsm);
		}

		void UpdateFsm()
		{
			if (machine.started)
				machine.Update();
		}

		/// <summary>
		/// When the hero becomes ready again, the injured look is cleared and the
		/// fistpump-then-idle sequence replays. The broken-items label follows the hero's live
		/// state here, while OnUpdateUI uses the quest status.
		/// </summary>
		void OnHeroChange(object sender, CallbackArgs e)
		{
			if (hero.IsReady)
			{
				IdleHero();
				statusText.gameObject.SetActive(false);
				heroShadow.sprite = shadowNormal;
			}

			brokenText.gameObject.SetActive(hero.HasBrokenItems);
		}

		protected override void OnUpdateUI()
		{
			xpSlider.minValue = 0;

			// With no level change, the bar spans the current level. After a level-up it spans the
			// old level's threshold, so the first tween can fill that level to its end. For
			// example, with oldLevel 3 and Level 4, max is oldNextLevelXp and the value is oldXp.
			if (hero.oldLevel == hero.Level)
			{
				xpSlider.maxValue = hero.nextLevelXp;
				xpSlider.value = (float)hero.oldXp;
			}
			else
			{
				xpSlider.maxValue = (float)hero.oldNextLevelXp;
				xpSlider.value = (float)hero.oldXp;
			}

			// Cleared once it has been read into the slider, so the fill for later levels starts
			// from empty.
			hero.oldXp = 0;

			heroLevel.text = hero.oldLevel.ToString();
			xpTweener = new SliderTweener(xpSlider, xpSlider.value);

			storyPanel.gameObject.SetActive(false);
			rewardContent.gameObject.SetActive(false);

			if (isStoryLeader && isStorySuccess)
			{
				storyPanel.gameObject.SetActive(true);
 				// Key is the hero Uid followed by the next story step, zero-padded to two digits.
 				// For example, Story.value 4 gives Uid + "05_success".
 				storyText.text = Game.instance.data.GetDialog(string.Format("{0}{1,2:00}_success", hero.Uid, hero.Story.value + 1), true);
			}
			else if (isStoryLeader && !isStorySuccess)
			{
				storyPanel.gameObject.SetActive(true);
				storyText.text = Game.instance.data.GetDialog(string.Format("{0}{1,2:00}_failure", hero.Uid, hero.Story.value + 1), true);
			}
			else if (status.alive == true && status.loot.Count > 0)
			{
				rewardContent.gameObject.SetActive(true);

				QuestReward rqr = status.loot[0];

				if (rqr.type == "item")
				{
					rewardImage.LoadAsync(rqr.rewardUid);
					rewardText.text = string.Format("x{0}", rqr.amount.ToString());
				}
			}

			brokenText.text = Game.instance.text.GetText("broken_items", true);
			brokenText.gameObject.SetActive(status.hasBrokenItems);

			xpText.text = string.Format("{0} xp", Utils.abreviateNumber(status.xp, 1)); ;
			xpText.gameObject.SetActive(status.xp > 0);

			statusText.text = Game.instance.text.GetText("injured", true);
			statusText.gameObject.SetActive(!status.alive);

			// The loaded prefab is attached by OnBodyLoad.
			_heroBodyRef.LoadAsync(hero.data.miniAsset + "Card", typeof(GameObject));

			// For a hero already at max level with no level change, the bar is shown full with the
			// cap sprite. TweenXp repeats this check.
			if (hero.oldLevel == hero.Level && hero.maxLevel == hero.Level)
			{
				xpSliderFill.sprite = xpSliderFillCap;
				xpCapText.text = Game.instance.text.GetText("max_level", true);
				xpSlider.minValue = 0;
				xpSlider.maxValue = 1;
				xpSlider.value = 1;
			}
		}

		void OnBodyLoad(LoadResult result)
		{
			if (result == LoadResult.Success)
			{
				// Parented under root with worldPositionStays false, so it keeps its local layout.
				// It starts on "walking" until a state switches its animation.
				GameObject go = _heroBodyRef.Instanciate<GameObject>();
				if (go != null)
				{
					skeletonAnim = go.GetComponentInChildren<SkeletonAnimation>();
					if (skeletonAnim != null)
					{
						skeletonAnim.AnimationName = "walking";
					}
					go.transform.SetParent(root.transform, false);
				}
			}
		}

		/// <summary>
		/// Sends the first loot's sprite into the store effect, but only when that item exists in
		/// the user's inventory.
		/// </summary>
		public void SpawnParticles()
		{
			if (status.loot.Count > 0)
			{
				InventoryItem ii = Game.instance.user.FindInventoryItemByUid(status.loot[0].rewardUid);

				if (ii != null)
				{
					Game.instance.fxManager.StoreSI(ii, rewardImage.GetTargetSprite(), rewardContent.transform, status.loot[0].amount);
				}
			}
		}

		/// <summary>
		/// Does nothing when the quest gave no XP. At the same level, it either shows the cap or
		/// tweens to hero.Xp. After a level change, it fills to the current max, and the completion
		/// in TweenXpTo advances oldLevel by one.
		/// </summary>
		public void TweenXp(float duration, Action onLevelUp)
		{
			if (status.xp > 0)
			{
				if (hero.oldLevel == hero.Level)
				{
					if (hero.maxLevel == hero.Level)
					{
						xpSliderFill.sprite = xpSliderFillCap;
						xpCapText.text = Game.instance.text.GetText("max_level", true);
						xpSlider.minValue = 0;
						xpSlider.maxValue = 1;
						xpSlider.value = 1;
					}
					else
					{
						TweenToCurrentXp(duration);
					}
				}
				else
				{
					TweenXpTo(duration, xpSlider.maxValue, onLevelUp);
				}
			}
		}

		void TweenXpTo(float duration, double tweenTo, Action onLevelUp)
		{
			xpTweener.TweenTo(tweenTo, duration, TweenerEasing.Linear,
			() =>
			{
                // The tween can finish after this card is destroyed, so the callback stops before
                // touching the UI.
                if (IsDestroyed() || gameObject == null)
                    return;
				hero.oldLevel++;
				heroLevel.text = hero.oldLevel.ToString();

				if (hero.oldLevel == hero.Level && hero.maxLevel == hero.Level)
				{
					xpSliderFill.sprite = xpSliderFillCap;
					xpCapText.text = Game.instance.text.GetText("max_level", true);
					xpSlider.minValue = 0;
					xpSlider.maxValue = 1;
					xpSlider.value = 1;
				}
				else
				{
					// An intermediate level gets a range of 1, and the final level gets its real
					// threshold. Trace for oldLevel 3 to Level 5: the first pass fills to
					// oldNextLevelXp and moves to level 4 with max 1. The next pass fills to 1 and
					// moves to level 5 with max nextLevelXp. The last pass tweens to hero.Xp.
					xpSlider.maxValue = hero.oldLevel == hero.Level ? hero.nextLevelXp : 1;
					xpSlider.value = 0;
					xpTweener.Current = 0;
					// Not fired when the cap is reached in the branch above, so reaching max level
					// skips the level-up state.
					onLevelUp.Fire();
				}
			},
            0);
		}

		void TweenToCurrentXp(float duration)
		{
			xpTweener.TweenTo(hero.Xp, duration, TweenerEasing.Linear);
		}

		/// <summary>
		/// Plays "fistpump" once; OnAnimIdle then unsubscribes and switches to a looping "idle".
		/// </summary>
		public void IdleHero()
		{
			if (skeletonAnim != null)
			{
				skeletonAnim.AnimationName = "fistpump";
				skeletonAnim.Reset();
				skeletonAnim.state.Complete += OnAnimIdle;
			}
		}

		public void OnAnimIdle(Spine.AnimationState state, int trackIndex, int loopCount)
		{
			if (skeletonAnim != null)
			{
				skeletonAnim.state.Complete -= OnAnimIdle;
				skeletonAnim.AnimationName = "idle";
				skeletonAnim.Reset();
			}
		}

		public void InjuredHero()
		{
			if (skeletonAnim != null)
			{
				skeletonAnim.AnimationName = "injured";
			}
		}

		/// <summary>
		/// The particle effect is always spawned. onComplete is called from the skeleton's Complete
		/// event, so it fires only when a skeleton is loaded.
		/// </summary>
		public void LevelUpHero(Action onComplete)
		{
			ParticleSystem ps = Instantiate(levelUpFx) as ParticleSystem;
			ps.transform.SetParent(levelUpFxLocation, false);

			if (skeletonAnim != null)
			{
				_onAnimComplete = onComplete;
				_prevAnim = skeletonAnim.AnimationName;
				skeletonAnim.AnimationName = "levelup";
				skeletonAnim.Reset();
				skeletonAnim.state.Complete += OnSkeletonAnimComplete;
			}
		}

		void OnSkeletonAnimComplete(Spine.AnimationState state, int trackIndex, int loopCount)
		{
			skeletonAnim.state.Complete -= OnSkeletonAnimComplete;
			skeletonAnim.AnimationName = _prevAnim;
			skeletonAnim.Reset();
			_onAnimComplete.Fire();
		}

		/// <summary>
		/// Shared by all cards: the first StartTweenSound plays the sound, and the StopTweenSound
		/// that brings the count to zero stops it.
		/// </summary>
		static int _tweenSoundRef = 0;
		static PlaySoundResult _xpTweenerSound;

		public void StartTweenSound()
		{
			if (_tweenSoundRef == 0)
				_xpTweenerSound = Game.instance.soundManager.PlaySound(eSoundId.eSFX_HeroXpTweener, null);
			_tweenSoundRef++;
		}

		public void StopTweenSound()
		{
			_tweenSoundRef--;
			if (_tweenSoundRef == 0 && _xpTweenerSound != null)
			{
				_xpTweenerSound.ActingVariation.Stop(false);
				_xpTweenerSound = null;
			}
		}
	}

	public class QuesterResultState : State
	{
		new public QuesterResultMachine Machine { get { return _Machine as QuesterResultMachine; } }
	}

	public class QuesterResultMachine : Machine
	{
		QuesterResultControl _questerControl;

		public bool transitionToReturn;
		public bool transitionToXp;

		/// <summary>
		/// Clips run at a third of the base speed, and durations divided by this value grow to
		/// match. At base 1, the XP tween takes 0.2 / 0.33 ≈ 0.61 s.
		/// </summary>
		public override float animationSpeed { get { return base.animationSpeed * 0.33f; } }

		public QuesterResultMachine(string name, QuesterResultControl questerControl) : base(name)
		{
			this._questerControl = questerControl;
			// Starts idle until transitionToReturn is set.
			TransitionTo<QuesterResultWaitForReturn>();
		}

		public Animation anim { get { return (_questerControl.anim); } }
		public QuesterResultControl Context { get { return (_questerControl); } }
	}

	public class QuesterResultWaitForReturn : QuesterResultState
	{
		protected override Result Update()
		{
			if (Machine.transitionToReturn)
			{
				return Result.TransitionTo<QuesterResultReturn>();
			}

			return Result.Continue;
		}
	}

	public class QuesterResultReturn : QuesterResultState
	{
		protected override void TransitionIn(State previous)
		{
			base.TransitionIn(previous);

			// Shows the panel and plays popIn; Update waits for the clip to finish.
			Machine.Context.heroPanel.gameObject.SetActive(true);

			Machine.anim[Machine.Context.popIn.name].speed = Machine.animationSpeed;
			Machine.anim.Play(Machine.Context.popIn.name, PlayMode.StopAll);
		}

		protected override Result Update()
		{
			if (Machine.anim.isPlaying == true)
				return Result.Continue;

			return Result.TransitionTo<QuesterResultStatus>();
		}
	}

	public class QuesterResultStatus : QuesterResultState
	{
		protected override void TransitionIn(State previous)
		{
			base.TransitionIn(previous);

			Machine.Context.anim[Machine.Context.rewardPopIn.name].speed = Machine.animationSpeed;
			Machine.Context.anim.Play(Machine.Context.rewardPopIn.name, PlayMode.StopAll);

 			// A surviving hero gets fistpump then idle with the normal shadow. An injured hero
 			// gets the injured animation and shadow sprite, and its shadow colour is set to white.
 			if (Machine.Context.status.alive == true)
			{
				Machine.Context.IdleHero();
				Machine.Context.heroShadow.sprite = Machine.Context.shadowNormal;
			}
			else
			{
				Machine.Context.InjuredHero();
				Machine.Context.heroShadow.sprite = Machine.Context.shadowInjured;
				Machine.Context.heroShadow.color = Color.white;
			}
		}

		protected override Result Update()
		{
			if (Machine.Context.anim.isPlaying == true)
				return Result.Continue;

			return Result.TransitionTo<QuesterResultInfo>();
		}
	}

	/// <summary>
	/// Plays infoPopIn, then waits in QuesterResultWaitForXp for transitionToXp.
	/// </summary>
	public class QuesterResultInfo : QuesterResultState
	{
		protected override void TransitionIn(State previous)
		{
			base.TransitionIn(previous);

			Machine.Context.anim[Machine.Context.infoPopIn.name].speed = Machine.animationSpeed;
			Machine.Context.anim.Play(Machine.Context.infoPopIn.name, PlayMode.StopAll);
		}

		protected override Result Update()
		{
			if (Machine.Context.anim.isPlaying == true)
				return Result.Continue;

			return Result.TransitionTo<QuesterResultWaitForXp>();
		}
	}

	public class QuesterResultWaitForXp : QuesterResultState
	{
		protected override Result Update()
		{
			if (Machine.transitionToXp)
			{
				return Result.TransitionTo<QuesterResultXp>();
			}

			return Result.Continue;
		}
	}

	public class QuesterResultXp : QuesterResultState
	{
		/// <summary>
		/// Set by TweenXp's level-up callback. Once the tween stops, it routes to
		/// QuesterResultLevelUp instead of QuesterResultIdle.
		/// </summary>
		bool _levelUp;

		protected override void TransitionIn(State previous)
		{
			base.TransitionIn(previous);

			// Every entry starts the sound and every exit stops it in TransitionOut, so repeated
			// level-up passes keep the shared count balanced.
			Machine.Context.StartTweenSound();
			Machine.Context.TweenXp(0.2f / Machine.animationSpeed, () => { _levelUp = true; });
		}

		protected override Result Update()
		{
			if (Machine.Context.xpTweener.IsTweening == false)
			{
				if (_levelUp)
				{
					return Result.TransitionTo<QuesterResultLevelUp>();
				}

				return Result.TransitionTo<QuesterResultIdle>();
			}

			return Result.Continue;
		}

		protected override void TransitionOut(State next)
		{
			base.TransitionOut(next);

			Machine.Context.StopTweenSound();
		}
	}

	/// <summary>
	/// Waits for LevelUpHero's animation callback, then re-enters QuesterResultXp to fill the next
	/// level.
	/// </summary>
	public class QuesterResultLevelUp : QuesterResultState
	{
		bool _animFinished = false;

		protected override void TransitionIn(State previous)
		{
			base.TransitionIn(previous);

            Machine.Context.LevelUpHero(() => { _animFinished = true; });
 		}

		protected override Result Update()
		{
			if (_animFinished == true)
			{
				return Result.TransitionTo<QuesterResultXp>();
			}

			return Result.Continue;
		}
	}

	/// <summary>
	/// Final state, which keeps the machine running with nothing left to do.
	/// </summary>
	public class QuesterResultIdle : QuesterResultState
	{
   		protected override Result Update()
		{
			return Result.Continue;
		}
	}
}
