using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// The Spine body of a PvP fighter. Allies show their back skeleton, enemies their front one,
	/// facing each other. Each fight stance plays its animation once and returns to idle; a
	/// defeated fighter stays down, greyed.
	/// </summary>
	public class PvPHeroView : MonoBehaviour
	{
		public enum FightStance
		{
			Idle,
			Attack,
			Hit,
			Skill,
			Interrupt,
			Buff,
			Debuff,
			Break,
			Die,
			Victory
		}

		public const string FALLBACK_ASSET = "thief";

		LoadingReference _skeletonReference;
		SkeletonAnimation _animation;
		GameObject _body;
		PvPHero _hero;
		FightStance _stance = FightStance.Idle;
		float _stanceTime;

		public FightStance stance
		{
			get { return _stance; }
		}

		public static string AnimationOf(FightStance stance)
		{
			switch (stance)
			{
				case FightStance.Attack: return "attack";
				case FightStance.Hit: return "hit";
				case FightStance.Skill: return "skill";
				case FightStance.Interrupt: return "interrupt";
				case FightStance.Buff: return "levelup";
				case FightStance.Debuff: return "hit";
				case FightStance.Break: return "hit";
				case FightStance.Die: return BaseAI.INJURED_ANIM;
				case FightStance.Victory: return BaseAI.FISTPUMP_ANIM;
				default: return BaseAI.IDLE_ANIM;
			}
		}

		/// <summary>
		/// Loads the skeleton of the hero (the back one for allies, the front one for enemies).
		/// </summary>
		public void Load(PvPHero hero)
		{
			_hero = hero;
			Unload();
			if (hero.hero == null)
			{
				return;
			}

			string asset = (string)hero.hero.Uid + (hero.heroType == PvPHero.HeroType.Ally ? "_back" : "_front");
			if (LoadingManager.instance == null || !LoadingManager.instance.AssetExist(asset, typeof(GameObject)))
			{
				asset = FALLBACK_ASSET + (hero.heroType == PvPHero.HeroType.Ally ? "_back" : "_front");
			}
			_skeletonReference = new LoadingReference();
			_skeletonReference.OnAsyncResult += OnSkeletonLoaded;
			_skeletonReference.LoadAsync(asset, typeof(GameObject));
		}

		void OnSkeletonLoaded(LoadResult result)
		{
			_skeletonReference.OnAsyncResult -= OnSkeletonLoaded;
			if (result != LoadResult.Success || this == null)
			{
				return;
			}
			_body = _skeletonReference.Instanciate<GameObject>();
			if (_body == null)
			{
				return;
			}
			_body.transform.SetParent(transform, false);
			_animation = _body.GetComponent<SkeletonAnimation>();
			Play(_stance);
			if (_hero != null && _hero.defeated)
			{
				Grey(true);
			}
		}

		void Unload()
		{
			if (_skeletonReference != null)
			{
				_skeletonReference.OnAsyncResult -= OnSkeletonLoaded;
				_skeletonReference.Unload();
				_skeletonReference = null;
			}
			if (_body != null)
			{
				Destroy(_body);
				_body = null;
			}
			_animation = null;
		}

		/// <summary>
		/// Plays the stance; every stance but Die and Idle returns to idle after duration
		/// seconds.
		/// </summary>
		public void Play(FightStance newStance, float duration = 1f)
		{
			_stance = newStance;
			_stanceTime = duration;
			if (_animation == null)
			{
				return;
			}
			string animationName = AnimationOf(newStance);
			if (_animation.state.Data.SkeletonData.FindAnimation(animationName) == null)
			{
				animationName = BaseAI.IDLE_ANIM;
				if (_animation.state.Data.SkeletonData.FindAnimation(animationName) == null)
				{
					return;
				}
			}
			_animation.loop = newStance == FightStance.Idle || newStance == FightStance.Die;
			_animation.AnimationName = animationName;
			if (newStance == FightStance.Die)
			{
				Grey(true);
			}
		}

		/// <summary>
		/// Back to idle at once (a new fight or a skip).
		/// </summary>
		public void ResetStance()
		{
			Grey(false);
			Play(FightStance.Idle);
		}

		void Grey(bool grey)
		{
			if (_body == null)
			{
				return;
			}
			MeshRenderer meshRenderer = _body.GetComponent<MeshRenderer>();
			if (meshRenderer == null)
			{
				return;
			}
			SpineSaturateMaterialChanger changer = meshRenderer.GetComponent<SpineSaturateMaterialChanger>();
			if (grey && changer == null)
			{
				meshRenderer.gameObject.AddComponent<SpineSaturateMaterialChanger>();
			}
			else if (!grey && changer != null)
			{
				Destroy(changer);
			}
		}

		void Update()
		{
			if (_stance == FightStance.Idle || _stance == FightStance.Die)
			{
				return;
			}
			_stanceTime -= Time.deltaTime * PvPManager.speed;
			if (_stanceTime <= 0f)
			{
				Play(FightStance.Idle);
			}
		}

		void OnDestroy()
		{
			Unload();
		}
	}
}
