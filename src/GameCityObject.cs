using System;
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// A building on the city map. While its construction is boosted (almost complete) it plays
	/// its boost animation; StopBoostAnim returns it to rest. A tap on it is reported to the map.
	/// </summary>
	public class GameCityObject : InputBehaviour
	{
		public const string BOOST_ANIM = "building_boost";
		public const string IDLE_ANIM = "building_idle";

		public Animation anim;

		public event Action<GameCityObject> onClick;

		bool _boosting;

		/// <summary>
		/// The improvement (or city customization) family the building stands for.
		/// </summary>
		public string family { get; set; }

		public bool boosting
		{
			get { return _boosting; }
		}

		private void Awake()
		{
			if (anim == null)
			{
				anim = GetComponent<Animation>();
			}
		}

		public void StartBoostAnim()
		{
			_boosting = true;
			if (anim != null)
			{
				anim[BOOST_ANIM].wrapMode = WrapMode.Loop;
				anim.Play(BOOST_ANIM);
			}
		}

		public void StopBoostAnim()
		{
			_boosting = false;
			if (anim != null)
			{
				anim.Stop(BOOST_ANIM);
				anim.Play(IDLE_ANIM);
			}
		}

		protected override void OnInputMouseUpAsButton()
		{
			if (onClick != null)
			{
				onClick(this);
			}
		}
	}
}
