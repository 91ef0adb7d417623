using System;
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// One fighter on the PvP ground: a hero of the player's team (Ally) or of the opponent's
	/// (Enemy), with its power as the fight replay changes it and its Spine view.
	/// </summary>
	public class PvPHero : InputBehaviour
	{
		public enum HeroType
		{
			Ally,
			Enemy
		}

		public HeroType heroType;
		public event Action<PvPHero> onTap;
		public int index;
		public long power;
		public bool defeated;

		Customer _hero;
		PvPHeroView _view;

		public Customer hero
		{
			get { return _hero; }
			set
			{
				_hero = value;
				power = 0;
				defeated = false;
				if (view != null)
				{
					view.Load(this);
				}
			}
		}

		/// <summary>
		/// The hero's data record (name, class...).
		/// </summary>
		public CustomerData data
		{
			get { return _hero != null ? _hero.data : null; }
		}

		protected override void OnInputMouseUpAsButton()
		{
			if (onTap != null)
			{
				onTap(this);
			}
		}

		public PvPHeroView view
		{
			get
			{
				if (_view == null)
				{
					_view = GetComponent<PvPHeroView>();
				}
				return _view;
			}
		}
	}
}
