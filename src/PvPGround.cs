using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// The PvP arena scene. It stands the player's team (allies) against the opponent's
	/// (enemies), lets the player swap a hero of the team (a tap on an ally while idle), and
	/// replays a fight from the server's result events, one event at a time at the PvP speed,
	/// reporting each move (onMove), phase (onPhase) and keeping the battle log for the result
	/// popup.
	///
	/// A fight is the list of events {event, data}; a fighter is named by "team" (0 ally, 1
	/// enemy) and "hero" (its uid):
	/// PhaseEvent {phase}; AttackEvent {ally, enemy, attPower, defPower, winner (0 ally, 1
	/// enemy)}, the loser falls; SkillEvent {team, hero, skill}; InterruptEvent {team, hero,
	/// cancelledSkill}; BuffEvent / DebuffEvent {team, hero, oldPower, newPower}; BreakEvent
	/// {team, hero, item}; EndEvent {winner, currentStreak}, last.
	/// </summary>
	public class PvPGround : MonoBehaviour
	{
		public enum Mode
		{
			Idle,
			Edit,
			Search,
			WaitAck,
			Fight
		}

		public const float EVENT_DURATION = 1.2f;
		public const int DEFAULT_TEAM_SIZE = 3;
		public const float SLOT_SPACING = 6f;
		public const float TEAM_DISTANCE = 4f;

		/// <summary>
		/// The team being edited, one hero uid per slot; an empty slot waits for a pick.
		/// </summary>
		public static string[] EDIT_TEAM = new string[DEFAULT_TEAM_SIZE];

		/// <summary>
		/// After a fight, search the next opponent at once instead of going back to idle.
		/// </summary>
		public static bool directToSearch;

		public PvPCamera pvpCamera;

		public event Action onEdit;
		public event Action<PvPHero, PvPHeroView.FightStance, object> onMove;
		public event Action<int> onPhase;

		Mode _mode = Mode.Idle;
		List<PvPHero> _allies = new List<PvPHero>();
		List<PvPHero> _enemies = new List<PvPHero>();
		List<object> _fightData;
		List<PvPLogControl.PvPLogData> _logDataList = new List<PvPLogControl.PvPLogData>();
		int _eventIndex;
		float _eventTimer;
		bool _replaying;
		bool _ending;
		int _editSlot = -1;

		public List<PvPLogControl.PvPLogData> logDataList
		{
			get { return _logDataList; }
		}

		public Mode mode
		{
			get { return _mode; }
			set
			{
				if (_mode == Mode.Fight && value != Mode.Fight)
				{
					// Leaving a fight (a skip) plays out the rest of it at once, so the log is
					// whole.
					Flush();
				}
				_mode = value;
				switch (_mode)
				{
					case Mode.Idle:
						ShowTeam(_allies, AllyTeam());
						ShowTeam(_enemies, null);
						SetCamera(PvPCamera.Mode.Setup);
						break;
					case Mode.Edit:
						SetCamera(PvPCamera.Mode.Setup);
						break;
					case Mode.Search:
						ShowTeam(_enemies, null);
						SetCamera(PvPCamera.Mode.Searching);
						break;
					case Mode.WaitAck:
						ShowTeam(_allies, AllyTeam());
						ShowTeam(_enemies, EnemyTeam());
						SetCamera(PvPCamera.Mode.Searching);
						break;
					case Mode.Fight:
						ShowTeam(_allies, AllyTeam());
						ShowTeam(_enemies, EnemyTeam());
						SetCamera(PvPCamera.Mode.Battle);
						break;
				}
			}
		}

		/// <summary>
		/// The fight to replay; set in Fight mode, it starts the replay.
		/// </summary>
		public List<object> fightData
		{
			get { return _fightData; }
			set
			{
				_fightData = value ?? new List<object>();
				_logDataList = new List<PvPLogControl.PvPLogData>();
				_eventIndex = 0;
				_eventTimer = 0f;
				_ending = false;
				foreach (PvPHero hero in _allies)
				{
					ResetHero(hero);
				}
				foreach (PvPHero hero in _enemies)
				{
					ResetHero(hero);
				}
				_replaying = _mode == Mode.Fight;
			}
		}

		private void Awake()
		{
			int size = DEFAULT_TEAM_SIZE;
			if (Game.instance != null && Game.instance.user != null && Game.instance.user.PvPTeam != null && Game.instance.user.PvPTeam.Count > 0)
			{
				size = Game.instance.user.PvPTeam.Count;
			}
			if (EDIT_TEAM == null || EDIT_TEAM.Length != size)
			{
				EDIT_TEAM = new string[size];
			}
			for (int i = 0; i < size; i++)
			{
				_allies.Add(CreateHero(PvPHero.HeroType.Ally, i));
				_enemies.Add(CreateHero(PvPHero.HeroType.Enemy, i));
			}
			FillEditTeamFromUser();
		}

		PvPHero CreateHero(PvPHero.HeroType type, int index)
		{
			string slotName = (type == PvPHero.HeroType.Ally ? "Ally" : "Enemy") + index;
			Transform slot = transform.Find(slotName);
			GameObject heroObject = new GameObject(slotName + "Hero");
			heroObject.transform.SetParent(slot != null ? slot : transform, false);
			if (slot == null)
			{
				float x = (index - (EDIT_TEAM.Length - 1) * 0.5f) * SLOT_SPACING;
				heroObject.transform.localPosition = new Vector3(x, type == PvPHero.HeroType.Ally ? -TEAM_DISTANCE : TEAM_DISTANCE, 0f);
			}
			heroObject.AddComponent<BoxCollider2D>();
			heroObject.AddComponent<PvPHeroView>();
			PvPHero hero = heroObject.AddComponent<PvPHero>();
			hero.heroType = type;
			hero.index = index;
			if (type == PvPHero.HeroType.Ally)
			{
				hero.onTap += OnAllyTap;
			}
			heroObject.SetActive(false);
			return hero;
		}

		List<Customer> AllyTeam()
		{
			List<Customer> team = new List<Customer>();
			User user = Game.instance != null ? Game.instance.user : null;
			if (user == null || user.PvPTeam == null)
			{
				return team;
			}
			foreach (PvPTeamMember member in user.PvPTeam)
			{
				team.Add(member.hero);
			}
			return team;
		}

		List<Customer> EnemyTeam()
		{
			List<Customer> team = new List<Customer>();
			PvPTarget target = PvPManager.target;
			if (target == null || target.pvpTeam == null)
			{
				return team;
			}
			foreach (Customer customer in target.pvpTeam)
			{
				team.Add(customer);
			}
			return team;
		}

		/// <summary>
		/// Stands the heroes of the team in the slots; a null team empties the side.
		/// </summary>
		void ShowTeam(List<PvPHero> side, List<Customer> team)
		{
			for (int i = 0; i < side.Count; i++)
			{
				Customer customer = team != null && i < team.Count ? team[i] : null;
				PvPHero hero = side[i];
				hero.gameObject.SetActive(customer != null);
				if (customer != null && hero.hero != customer)
				{
					hero.hero = customer;
				}
			}
		}

		void ResetHero(PvPHero hero)
		{
			hero.defeated = false;
			hero.power = 0;
			if (hero.view != null)
			{
				hero.view.ResetStance();
			}
		}

		void SetCamera(PvPCamera.Mode cameraMode)
		{
			if (pvpCamera != null)
			{
				pvpCamera.mode = cameraMode;
			}
		}

		#region Edit

		void FillEditTeamFromUser()
		{
			List<Customer> team = AllyTeam();
			for (int i = 0; i < EDIT_TEAM.Length; i++)
			{
				EDIT_TEAM[i] = i < team.Count && team[i] != null ? (string)team[i].Uid : string.Empty;
			}
		}

		/// <summary>
		/// A tap on an ally while idle swaps that hero: the slot empties and a hero is picked
		/// among the others.
		/// </summary>
		void OnAllyTap(PvPHero hero)
		{
			if (_mode != Mode.Idle)
			{
				return;
			}
			FillEditTeamFromUser();
			_editSlot = hero.index;
			EDIT_TEAM[_editSlot] = string.Empty;
			mode = Mode.Edit;
			if (onEdit != null)
			{
				onEdit();
			}

			ViewHeroes picker = Game.instance.views.ViewCreate<ViewHeroes>();
			List<string> excluded = new List<string>();
			foreach (string uid in EDIT_TEAM)
			{
				if (!string.IsNullOrEmpty(uid))
				{
					excluded.Add(uid);
				}
			}
			picker.excludedHeroes = excluded;
			picker.onHeroSelected += OnHeroPicked;
			picker.ViewShow();
		}

		void OnHeroPicked(HeroCardControl.CardInfo cardInfo)
		{
			ViewHeroes picker = Game.instance.views.GetView<ViewHeroes>();
			if (picker != null)
			{
				picker.onHeroSelected -= OnHeroPicked;
			}
			Customer picked = cardInfo != null ? cardInfo.data as Customer : null;
			if (picked != null && _editSlot >= 0 && _editSlot < EDIT_TEAM.Length)
			{
				EDIT_TEAM[_editSlot] = (string)picked.Uid;
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_TavernHeroSelect);
			}
			_editSlot = -1;
			if (picker != null)
			{
				picker.ViewClose();
			}
		}

		#endregion

		#region Replay

		/// <summary>
		/// Ends the fight replay at once.
		/// </summary>
		public void OnSkip()
		{
			Flush();
		}

		void Flush()
		{
			if (_fightData == null)
			{
				_replaying = false;
				return;
			}
			while (_eventIndex < _fightData.Count)
			{
				PlayEvent(_fightData[_eventIndex++] as Dictionary<string, object>, false);
			}
			_replaying = false;
		}

		private void Update()
		{
			if (!_replaying || _mode != Mode.Fight)
			{
				return;
			}
			_eventTimer -= Time.deltaTime * PvPManager.speed;
			if (_eventTimer > 0f)
			{
				return;
			}
			_eventTimer = EVENT_DURATION;

			if (_eventIndex < _fightData.Count)
			{
				PlayEvent(_fightData[_eventIndex++] as Dictionary<string, object>, true);
				return;
			}
			if (!_ending)
			{
				// One more beat for the winners' cheer.
				_ending = true;
				return;
			}
			_replaying = false;
			mode = directToSearch ? Mode.Search : Mode.Idle;
		}

		static long ToLong(Dictionary<string, object> data, string key)
		{
			object value;
			if (data == null || !data.TryGetValue(key, out value) || value == null)
			{
				return 0;
			}
			try
			{
				return Convert.ToInt64(value);
			}
			catch (FormatException)
			{
				return 0;
			}
			catch (InvalidCastException)
			{
				return 0;
			}
		}

		PvPHero FindHero(long team, string uid)
		{
			List<PvPHero> side = team == 0 ? _allies : _enemies;
			foreach (PvPHero hero in side)
			{
				if (hero.hero != null && (string)hero.hero.Uid == uid)
				{
					return hero;
				}
			}
			return null;
		}

		PvPHero FindHero(Dictionary<string, object> data)
		{
			string uid = data.ContainsKey("hero") ? data["hero"] as string : null;
			if (data.ContainsKey("team"))
			{
				return FindHero(ToLong(data, "team"), uid);
			}
			PvPHero hero = FindHero(0, uid);
			return hero != null ? hero : FindHero(1, uid);
		}

		/// <summary>
		/// Applies one fight event: the fighters' stances and powers, the log entry, and, when
		/// animated, the move and phase reports.
		/// </summary>
		void PlayEvent(Dictionary<string, object> evt, bool animate)
		{
			if (evt == null)
			{
				return;
			}
			string name = evt.ContainsKey("event") ? evt["event"] as string : null;
			Dictionary<string, object> data = evt.ContainsKey("data") ? evt["data"] as Dictionary<string, object> : null;
			if (name == null || data == null)
			{
				return;
			}

			switch (name)
			{
				case "PhaseEvent":
					if (animate && onPhase != null)
					{
						onPhase((int)ToLong(data, "phase"));
					}
					break;
				case "AttackEvent":
					{
						PvPHero ally = FindHero(0, data.ContainsKey("ally") ? data["ally"] as string : null);
						PvPHero enemy = FindHero(1, data.ContainsKey("enemy") ? data["enemy"] as string : null);
						if (ally == null || enemy == null)
						{
							break;
						}
						ally.power = ToLong(data, "attPower");
						enemy.power = ToLong(data, "defPower");
						bool allyWins = ToLong(data, "winner") == 0;
						PvPHero winner = allyWins ? ally : enemy;
						PvPHero loser = allyWins ? enemy : ally;
						loser.defeated = true;
						if (animate)
						{
							Stance(winner, PvPHeroView.FightStance.Attack);
							Stance(loser, PvPHeroView.FightStance.Die);
						}
						Report(loser, PvPHeroView.FightStance.Die, data, animate, winner);
					}
					break;
				case "SkillEvent":
					Move(data, PvPHeroView.FightStance.Skill, animate);
					break;
				case "InterruptEvent":
					Move(data, PvPHeroView.FightStance.Interrupt, animate);
					break;
				case "BuffEvent":
					Move(data, PvPHeroView.FightStance.Buff, animate);
					break;
				case "DebuffEvent":
					Move(data, PvPHeroView.FightStance.Debuff, animate);
					break;
				case "BreakEvent":
					Move(data, PvPHeroView.FightStance.Break, animate);
					break;
				case "EndEvent":
					if (animate)
					{
						List<PvPHero> winners = ToLong(data, "winner") == 0 ? _allies : _enemies;
						foreach (PvPHero hero in winners)
						{
							if (hero.gameObject.activeSelf && !hero.defeated)
							{
								Stance(hero, PvPHeroView.FightStance.Victory);
							}
						}
					}
					break;
			}
		}

		void Move(Dictionary<string, object> data, PvPHeroView.FightStance stance, bool animate)
		{
			PvPHero hero = FindHero(data);
			if (hero == null)
			{
				return;
			}
			if (data.ContainsKey("newPower"))
			{
				hero.power = ToLong(data, "newPower");
			}
			if (animate)
			{
				Stance(hero, stance);
			}
			Report(hero, stance, data, animate, null);
		}

		void Stance(PvPHero hero, PvPHeroView.FightStance stance)
		{
			if (hero.view != null)
			{
				hero.view.Play(stance, EVENT_DURATION);
			}
		}

		void Report(PvPHero hero, PvPHeroView.FightStance stance, Dictionary<string, object> data, bool animate, PvPHero victoryTarget)
		{
			_logDataList.Add(new PvPLogControl.PvPLogData(hero, PvPLogControl.Type.Result, stance, data, false, null, victoryTarget));
			if (animate && onMove != null)
			{
				onMove(hero, stance, data);
			}
		}

		#endregion
	}
}
