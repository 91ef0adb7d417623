/*
 * Controls a recruitable hero standing in the tavern with a coin bubble; clicking it after arrival
 * opens the hero's description. OnStart subscribes to the hero's Locked change, so hero must be
 * set before the AI starts, and OnDestroy unsubscribes. When that change leaves the hero no longer
 * recruitable, the character walks out and clicks stop.
 */
using UnityEngine;

namespace Bellanor
{
	public class HeroRecruitAI : BaseAI
	{
		public eFloorId targetId;
		public Customer hero { get; set; }

		bool _canClick;
		bool _goOutAfterArrived;

		protected override void OnStart()
		{
			hero.Locked.onChange += OnRecruitedHero;

			_bubble.UpdateInnerImage("icon_coin", false);
			_bubble.UpdateInnerImageScale(new Vector3(1.4f, 1.4f, 1));
			_bubble.OnClick += OnInputMouseUpAsButton;

			// Characters not flagged to be destroyed on arrival count as arrived immediately.
			if (!_destroyWhenOnTarget) {
				OnArrivedAtTarget();
			}

			PlayAnimation(IDLE_ANIM, true);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if(_bubble != null)
			{
				_bubble.OnClick -= OnInputMouseUpAsButton;
			}
			if (hero != null)
			{
				hero.Locked.onChange -= OnRecruitedHero;
			}
		}

		protected override eFloorId GetDefaultFloor()
		{
			return eFloorId.eTavern;
		}

		protected override void OnInputMouseUpAsButton()
		{
			if (!_canClick) {
				return;
			}

			ViewHeroDescription heroDescription = Game.instance.views.ViewCreate<ViewHeroDescription>();
			heroDescription.hero = hero;
			heroDescription.ViewShow();

			Game.instance.soundManager.PlaySound(eSoundId.eSFX_CardListOpen);
		}

		void OnRecruitedHero(object sender, CallbackArg e)
		{
			if (!hero.isRecruitable) {
				GoOutAndDestroy();
				_canClick = false;
			}
		}

		protected override void OnArrivedAtTarget()
		{
			base.OnArrivedAtTarget();

			if (_goOutAfterArrived) {
				GoOutAndDestroy();
				return;
			}

			_canClick = true;

			// A character that is already loaded pops the bubble in; otherwise the bubble scales
			// in with sound.
			if (_loaded)
			{
				_bubble.PopIn();
			} else {
				_bubble.ScaleIn(true);
			}
		}

		protected override bool CanClick()
		{
			return _canClick;
		}
	}
}
