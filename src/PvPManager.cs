/*
 * Runs the PvP screen as a state machine that the game scheduler ticks each update. Init waits for
 * the layout views, and Idle reacts to HUD input. FindOpponent asks the server for a target, and
 * DisplayOpponent waits for acceptance. Match sends the attack and waits for the result event,
 * Fight plays it back, and FightOver shows the result popup and then goes to a replay, a new
 * search or Idle. The states share the manager's views and pre-fight snapshots plus static mode,
 * speed and battle flags. A non-null _cvcInfo switches every server exchange to its CvC variant.
 * Initialize must run before anything else, and Shutdown unregisters the machine and resets the
 * static state.
 */
using System.Collections.Generic;
using System;
using DarkTonic.MasterAudio;
using UnityEngine;


namespace Bellanor {
	public class PvPManager {

		public enum Mode {
			Ranked,
			Casual
		}

		/// <summary>
		/// Each value is the playback factor that `speed` returns as a float, so x4 gives 4f. x10
		/// is set only while the Fight speed button is held.
		/// </summary>
		public enum SpeedMultiplier {
			x1 = 1,
			x2 = 2,
			x4 = 4,
      x10 = 10,
		}

		/// <summary>
		/// Fired through Utils.Fire: onSpeedChange on a real speedMult change, onDisplayStart when
		/// Idle heads to FindOpponent, and onDisplayEnd on every entry into Idle.
		/// </summary>
		public static Action onSpeedChange;
		public static Action onDisplayStart;
		public static Action onDisplayEnd;

		#region State variables

		private PvPMachine _pvpMachine;

		private ViewPvP _view;

		private ViewPvPHud _viewHud;

		/// <summary>
		/// Match captures these before sending the attack, and FightOver hands them to the result
		/// popup. Lives and streak go to the PvP popup; tier and DP go to the CvC popup.
		/// </summary>
		private long _livesBeforeFight;
		private long _streakBeforeFight;
		private long _dpBeforeFight;
		private long _tierBeforeFight;

		#endregion

		#region Static variables

		/// <summary>
		/// Idle sets this from the HUD's isCasual flag before a search or display. It selects which
		/// user target `target` returns and the isCasual argument of the find and attack commands.
		/// It is static, so it survives state changes.
		/// </summary>
		public static PvPManager.Mode mode { get; set; }

		public static PvPTarget target {
			get {
				return (mode == Mode.Ranked) ? Game.instance.user.PvPTarget : Game.instance.user.PvPTargetCasual;
			}
		}

		/// <summary>
		/// Acts only when the value actually changes. It saves the old value in _prevSpeedMult,
		/// which lets releasing the hold restore it, and then fires onSpeedChange. Assigning the
		/// current value does nothing.
		/// </summary>
		public static SpeedMultiplier speedMult {
			get { return _speedMult; }
			private set {
				if (_speedMult != value) {
					_prevSpeedMult = _speedMult;
					_speedMult = value;
					Utils.Fire(onSpeedChange);
				}
			}
		}

		private static SpeedMultiplier _prevSpeedMult = SpeedMultiplier.x1;
		private static SpeedMultiplier _speedMult = SpeedMultiplier.x1;
		public static float speed { get { return (int)_speedMult; } }
    public static bool wasLastBattleWon { get; private set; }
    public static bool isInBattle { get; private set; }
    public static bool isInReplay { get; private set; }
    /// <summary>
    /// Set through SetCvcInfo and reset to null in Shutdown. While it is non-null, find, attack,
    /// event casts and popups use the CvC variants, and DisplayOpponent accepts on its own.
    /// </summary>
    public static CvcInfo _cvcInfo { get; private set; }

    #endregion

    /// <summary>
    /// The machine starts in Init, and UpdateFsm is registered at Fsm priority so the current state
    /// is polled once per scheduler update.
    /// </summary>
    public void Initialize() {
			_pvpMachine = new PvPMachine("PvP", this);
      _pvpMachine.TransitionTo(new Init());
      Game.instance.gameScheduler.RegisterUpdate(UpdateFsm, Scheduler.Priority.Fsm);
    }

    public void SetCvcInfo(CvcInfo cvcInfo)
    {
      _cvcInfo = cvcInfo;
    }

    /// <summary>
    /// The machine is stopped first so no state is polled during the reset. The static flags are
    /// cleared here because they outlive this instance. Setting speedMult to x1 fires onSpeedChange
    /// if the speed was different.
    /// </summary>
    public void Shutdown() {
			_pvpMachine.Stop();

			// Guarded because Game.instance or its scheduler may already be null when this runs.
			if(Game.instance != null && Game.instance.gameScheduler != null) {
				Game.instance.gameScheduler.UnregisterUpdate(UpdateFsm);
			}

			isInBattle = false;
			isInReplay = false;
			speedMult = SpeedMultiplier.x1;

			if (currentMusic != null)
			{
				currentMusic.ActingVariation.Stop();
			}

			// When a CvC battle was set up, the cookie flag is stored before _cvcInfo is cleared.
			if(_cvcInfo != null)
			{
				Game.instance.gameCookie.SetInt("autoOpenCvC", 1);
			}

			_cvcInfo = null;
		}

		/// <summary>
		/// Polls the machine only after it reports started, so no state runs after Stop.
		/// </summary>
		private void UpdateFsm() {
			if(_pvpMachine.started) {
				_pvpMachine.Update();
			}
		}

		#region Aliases

		/// <summary>
		/// These read the views that Init.OnViewLoaded stores, so they are usable only once Init
		/// has moved to Idle.
		/// </summary>
		private PvPHudControl hud { get { return _viewHud.hudControl; } }
		private PvPGround ground { get { return _view.ground; } }

		#endregion

		/// <summary>
		/// Lets Idle start the preparation music only once across repeated entries. OnAccept clears
		/// it when battle music replaces that track.
		/// </summary>
		private bool _isIdleMusicPlaying { get; set; }
    
    private DarkTonic.MasterAudio.PlaySoundResult currentMusic;

    public void ActivateUI(bool activate) {
      if (hud != null) {
        hud.gameObject.SetActive(activate);
      }
    }

    public void ActicatePvPMatchButton() {
      if (hud != null) {
        hud.rankedFreeMatchButton.interactable = true;
      }
    }

    /// <summary>
    /// Subscribes to onViewLoaded on entry and unsubscribes on exit. The first loaded layout
    /// supplies both views, and the next Update moves to Idle.
    /// </summary>
    class Init : PvPState {
			private bool _hasLayoutChanged;

			protected override void TransitionIn( State previous ) {
				base.TransitionIn(previous);
				Game.instance.views.onViewLoaded += OnViewLoaded;
			}

			protected override State.Result Update() {
				if(_hasLayoutChanged) {
					return Result.TransitionTo( new Idle() );
				}
				return Result.Continue;
			}

			protected override void TransitionOut(State next) {
				base.TransitionOut(next);
				Game.instance.views.onViewLoaded -= OnViewLoaded;
			}

			void OnViewLoaded() {
				_hasLayoutChanged = true;
				manager._view = Game.instance.views.GetLayoutView<ViewPvP>();
				manager._viewHud = Game.instance.views.GetLayoutView<ViewPvPHud>();
			}
		}


		/// <summary>
		/// The HUD and ground callbacks only set flags. Update acts on them on the next tick in a
		/// fixed priority: exit, edit, search, display, then pending honor changes.
		/// </summary>
		private class Idle : PvPState {
			private bool _isEditing;
			private bool _isSearching;
			private bool _isExiting;
			private bool _isDisplaying;

      
      protected override void TransitionIn( State previous ) {
				base.TransitionIn(previous);

				Utils.Fire(onDisplayEnd);
				manager.hud.mode = PvPHudControl.Mode.Idle;
				manager.hud.onSearch += OnSearch;
				manager.hud.onBack += OnExit;
				manager.hud.onDisplay += OnDisplay;
				manager.ground.mode = PvPGround.Mode.Idle;
				manager.ground.onEdit += OnEdit;
				manager.hud.UpdateUserHonor();
        
        if (!manager._isIdleMusicPlaying)
        {
          manager.currentMusic = Game.instance.soundManager.PlayMusicWithPriority(eMusicId.eMusic_PvpBattlePreparation, eMusicPriority.high);
          manager._isIdleMusicPlaying = true;
        }
      }

			protected override State.Result Update() {
				if(_isExiting) {
					// Returns to the game state that matches the previous layout, falls back to
					// the workshop, and stops the PvP machine with Result.Stop.
					ViewLayout last = Game.instance.views.previousLayout;
					if(last is LayoutWorkshop) {
						Game.instance.gameMachine.TransitionTo<StateWorkshop>();
					} else if(last is LayoutCity) {
						Game.instance.gameMachine.TransitionTo<StateCity>();
					} else if(last is LayoutTavern) {
						Game.instance.gameMachine.TransitionTo<StateTavern>();
          } else {
						Game.instance.gameMachine.TransitionTo<StateWorkshop>();
					}
					return Result.Stop;
				}
				if(_isEditing) {
					return Result.TransitionTo( new Edit() );
				}
				if(_isSearching) {
					Utils.Fire(onDisplayStart);
					return Result.TransitionTo( new FindOpponent() );
				}
				if(_isDisplaying) {
					Utils.Fire(onDisplayStart);
					// If a target id already exists, FindOpponent shows it without sending a new
					// request.
					return Result.TransitionTo( new FindOpponent(!string.IsNullOrEmpty(target.id)) );
				}
				// Pending honor changes are shown only when no user action is waiting this tick.
				if(Game.instance.user.PvPUnseenChanges != null) {
					return Result.TransitionTo( new UnseenHonorChanges() );
				}
				return Result.Continue;
			}

			protected override void TransitionOut(State next) {
				base.TransitionOut(next);
				manager.hud.onSearch -= OnSearch;
				manager.hud.onBack -= OnExit;
				manager.hud.onDisplay -= OnDisplay;
				manager.ground.onEdit -= OnEdit;
			}

			private void OnSearch(bool isCasual) {
				// The mode is set before the flag so that FindOpponent and `target` use the chosen
				// queue.
				mode = (isCasual ? Mode.Casual : Mode.Ranked);
				_isSearching = true;
			}

			private void OnExit() { _isExiting = true; }
			private void OnEdit() { _isEditing = true; }

			private void OnDisplay(bool isCasual) {
				mode = (isCasual ? Mode.Casual : Mode.Ranked);
				_isDisplaying = true;
			}
		}


		/// <summary>
		/// Shows the pending honor changes in a popup and stays until no UI layer is open, then
		/// returns to Idle. On exit it reports wins, losses and delta to the server and clears the
		/// pending data so Idle does not enter this state again.
		/// </summary>
		private class UnseenHonorChanges : PvPState {

			protected override void TransitionIn( State previous ) {
				base.TransitionIn(previous);

				PvpHonorChangedControl control = Control.Clone( WindowManager.instance.PopupsControls.pvpHonorChangedPrefab, false );
				control.data = Game.instance.user.PvPUnseenChanges;
				WindowManager.instance.SetPopupWindow( control, false, false );
			}

			protected override State.Result Update() {
				if(WindowManager.instance.currentLayer == WindowStacksManager.UILayer.None) {
					return Result.TransitionTo( new Idle() );
				}
				return Result.Continue;
			}

			protected override void TransitionOut(State next) {
				base.TransitionOut(next);
				// This must read the values before the next line sets them to null.
				Game.instance.ServerSend( "command", "PvpSeenChanges", "wins", Game.instance.user.PvPUnseenChanges.wins, "losses", Game.instance.user.PvPUnseenChanges.losses, "delta", Game.instance.user.PvPUnseenChanges.delta );
				Game.instance.user.PvPUnseenChanges = null;
				manager.hud.UpdateUI();
			}
		}


		/// <summary>
		/// Polls PvPGround.EDIT_TEAM every tick. Once every slot holds a uid, it copies the slots
		/// into the user's team, sends them to the server and returns to Idle. Completion is
		/// checked before cancel, so a full team takes precedence over a back press in the same
		/// tick.
		/// </summary>
		private class Edit : PvPState {
			private bool _hasCanceled;

			protected override void TransitionIn( State previous ) {
				base.TransitionIn(previous);
				manager.hud.mode = PvPHudControl.Mode.Edit;
				manager.hud.onBack += OnBack;
			}

			protected override State.Result Update() {
				bool teamIsCorrect = true;
				// Any null or empty slot marks the team as incomplete, so a team with one "" slot
				// keeps the state waiting.
				foreach(string uid in PvPGround.EDIT_TEAM) {
					if(string.IsNullOrEmpty(uid)) {
						teamIsCorrect = false;
						break;
					}
				}
				if(teamIsCorrect) {
					for(int i = 0; i < PvPGround.EDIT_TEAM.Length; i++) {
						Game.instance.user.PvPTeam[i].uid.Set( PvPGround.EDIT_TEAM[i] );
					}
					Game.instance.ServerSend( "command", "PvpSetTeam", "team", PvPGround.EDIT_TEAM );
					return Result.TransitionTo( new Idle() );
				}

				if(_hasCanceled) {
					// Cancelling leaves PvP for the tavern state and stops this machine.
					Game.instance.gameMachine.TransitionTo<StateTavern>();
					return Result.Stop;
				}

				return Result.Continue;
			}

			protected override void TransitionOut(State next) {
				base.TransitionOut(next);
				manager.ground.mode = PvPGround.Mode.Idle;
				manager.hud.onBack -= OnBack;
			}

			private void OnBack() { _hasCanceled = true; }
		}


		/// <summary>
		/// Records the current target id on entry and compares it with the id after the server
		/// answers. An empty or unchanged id counts as no new opponent found.
		/// </summary>
		private class FindOpponent : PvPState {
			private ServerCommand _command = new ServerCommand();
			private bool _isDisplaying;
			private bool _delayFind;
			/// <summary>
			/// With delayFind, the request waits until the accumulated deltaTime reaches 1.5 s,
			/// which is about 90 frames at 60 fps.
			/// </summary>
			private float _delayFor = 1.5f; // 1.5s before find new opponant
			private float _delayedFor;
			private bool _hasReceivedResponse;
			private string _currentId;

			public FindOpponent(bool isDisplaying = false, bool delayFind = false) {
				_isDisplaying = isDisplaying;
				_delayFind = delayFind;
			}

			protected override void TransitionIn( State previous ) {
				base.TransitionIn(previous);
				_currentId = target.id;
				manager.hud.mode = PvPHudControl.Mode.Search;
				manager.ground.mode = PvPGround.Mode.Search;
				if(!_delayFind) {
					// Sends a request when searching, or when displaying while there is no target
					// to show.
					if(!_isDisplaying || string.IsNullOrEmpty(_currentId))
					{
						FindTarget();
					}
				}
			}

			protected override Result Update() {
				if(_delayFind && _delayedFor < _delayFor) {
					_delayedFor += UnityEngine.Time.deltaTime;
					if(_delayedFor >= _delayFor) {
						FindTarget();
					}
					return Result.Continue;
				}
				if(_hasReceivedResponse) {
					PvPTarget target = PvPManager.target;
					if(!_isDisplaying) {
						// On an empty or unchanged id, this shows the error, clears directToSearch
						// so FightOver will not loop back into a search, and returns to Idle.
						if( string.IsNullOrEmpty(target.id) || target.id == _currentId ) {
							Game.instance.infoPanel.PushMessage( Game.instance.text.GetText( "pvp_no_opponent_found", true, true ), InfoPanel.MessageType.Error);
							PvPGround.directToSearch = false;
              return Result.TransitionTo( new Idle() ); // no opponent found
						}
					}
					return Result.TransitionTo( new DisplayOpponent() );
				}
				// In display mode the flag is set here, so the next tick moves to DisplayOpponent
				// without waiting for a server reply.
				if(_isDisplaying) {
					_hasReceivedResponse = true;
				}
				return Result.Continue;
			}

			protected override void TransitionOut(State next) {
				base.TransitionOut(next);
			}

			/// <summary>
			/// The handler is attached before Send and detaches itself on the first response. CvC
			/// sends the cvcData uid; PvP sends a solo request with the casual flag.
			/// </summary>
			private void FindTarget() {
				_command.onServerResponseEvent += OnPvPResponse;
				if(PvPManager._cvcInfo != null)
				{
          _command.Send("command", "CvcFindTarget", "uid", _cvcInfo.cvcData.uid);
				} else
				{
					_command.Send("command", "PvpFindTarget", "type", @"solo", "isCasual", mode == Mode.Casual);
				}
			}

			private void OnPvPResponse() {
				_command.onServerResponseEvent -= OnPvPResponse;
				_hasReceivedResponse = true;
			}
		}


		/// <summary>
		/// Checks the flags in this order: accept leads to Match, next leads to a delayed new
		/// search, and back leads to Idle. In CvC it accepts on its own once _time has accumulated
		/// 2 s of deltaTime.
		/// </summary>
		private class DisplayOpponent : PvPState {
			private bool _accept;
			private bool _next;
			private bool _cancel;
			private float _cvcBattleDelay = 2f;
			private float _time;

			protected override void TransitionIn( State previous ) {
				base.TransitionIn(previous);
				manager.hud.mode = PvPHudControl.Mode.WaitAck;
				manager.ground.mode = PvPGround.Mode.WaitAck;

				manager.hud.onSearch += OnSearch;
				manager.hud.onAccept += OnAccept;
				manager.hud.onBack += OnCancel;
			}

			protected override Result Update() {
				if(_accept) {
					return Result.TransitionTo( new Match() );
				}
				if(_next) {
					return Result.TransitionTo( new FindOpponent(delayFind: true) );
				}
				if(_cancel) {
					return Result.TransitionTo( new Idle() );
				}

				//If battling on a Cvc, it is an auto Battle, so no Accept prompt shoud be displayed
				if(PvPManager._cvcInfo != null) {
					if(_time >= _cvcBattleDelay) {
						// This sets _accept, so the transition to Match happens on the following
						// tick.
						OnAccept();
					} else {
						_time += Time.deltaTime;
					}
				}

				return Result.Continue;
			}

			protected override void TransitionOut(State next) {
				base.TransitionOut(next);
				manager.hud.onSearch -= OnSearch;
				manager.hud.onAccept -= OnAccept;
				manager.hud.onBack -= OnCancel;
			}

			/// <summary>
			/// "Next" restarts FindOpponent with delayFind, so the new request waits 1.5 s.
			/// </summary>
			private void OnSearch(bool c) { _next = true; }
			private void OnCancel() { _cancel = true; }

      private void OnAccept()
      {
        _accept = true;
        Game.instance.soundManager.PlaySound(eSoundId.eSFX_BattleReady);
        // Battle music replaces the preparation track. Clearing the flag makes the next Idle or
        // search restart the preparation music.
        manager.currentMusic = Game.instance.soundManager.PlayMusicWithPriority(eMusicId.eMusic_PvpBattle, eMusicPriority.high);
        manager._isIdleMusicPlaying = false;
      }
    }


		/// <summary>
		/// Base of Match. It listens for both CvC and PvP attack result events, stores the payload
		/// of whichever arrives, and Update hands it to a new Fight. The listeners are removed on
		/// exit.
		/// </summary>
		private abstract class FetchAttack : PvPState {
      protected object _evt = null;

			protected override void TransitionIn( State previous ) {
				base.TransitionIn(previous);
				Game.instance.serverEventDispatcher.AddListener<CvcAttackResultEvent>( OnPvPResult );
				Game.instance.serverEventDispatcher.AddListener<PvpAttackResultEvent>( OnPvPResult );
			}

			protected override Result Update() {
				if(_evt != null) {
					return Result.TransitionTo( new Fight(_evt) );
				}
				return Result.Continue;
			}

			protected override void TransitionOut(State next) {
				base.TransitionOut(next);
				Game.instance.serverEventDispatcher.RemoveListener<CvcAttackResultEvent>( OnPvPResult );
				Game.instance.serverEventDispatcher.RemoveListener<PvpAttackResultEvent>( OnPvPResult );
			}

			private void OnPvPResult(object sender, NetworkEventDispatcher.EventArgs e) {
        _evt = e.evt;
			}

		}

		/// <summary>
		/// Snapshots lives and streak, plus tier and DP in CvC, before the attack command goes out,
		/// so FightOver can compare them with the results. It then clears the target id so no
		/// opponent is current after the fight until the server supplies one.
		/// </summary>
		private class Match : FetchAttack {
			protected override void TransitionIn( State previous ) {
				base.TransitionIn(previous);
				manager._livesBeforeFight = Game.instance.user.PvPLives;
				manager._streakBeforeFight = Game.instance.user.PvPStreak;

				if(_cvcInfo != null)
				{
					manager._tierBeforeFight = _cvcInfo.currentTier;
					manager._dpBeforeFight = _cvcInfo.totalCityDp;
					Game.instance.ServerSend("command", "CvcAttackTarget", "uid", _cvcInfo.cvcData.uid);
				} else
				{
					Game.instance.ServerSend("command", "PvpAttackTarget", "isCasual", (mode == Mode.Casual));
				}

				if (mode == Mode.Ranked)
				{
					Game.instance.user.PvPSearch.Set(0L);
				}

        target.id = string.Empty;
			}
		}


		/// <summary>
		/// Resets speed to x1, marks isInBattle, wires the HUD to the ground and gives the ground
		/// the event list. It ends when the ground returns to Idle (finished or skipped) or enters
		/// Search with directToSearch, then passes the same event to FightOver.
		/// </summary>
		private class Fight : PvPState {
      private object _evt;
			public Fight(object evt) {
				_evt = evt;
			}

      protected override void TransitionIn( State previous ) {
				base.TransitionIn(previous);

				speedMult = SpeedMultiplier.x1;
				isInBattle = true;

				manager.hud.mode = PvPHudControl.Mode.Fight;
				manager.hud.onBack += OnSkip;
				// Back runs this state's OnSkip and then the ground's OnSkip, in subscription
				// order.
				manager.hud.onBack += manager.ground.OnSkip;
				manager.hud.onSpeed += OnSpeed;
				manager.hud.speedHold.onHoldChange += OnSpeedPhase;
				manager.ground.mode = PvPGround.Mode.Fight;

        if (_cvcInfo != null)
        {
          // The event type follows _cvcInfo, so the stored event must be the matching type or this
          // cast throws.
          manager.ground.fightData = ((CvcAttackResultEvent)_evt).events;
        }
        else
        {
          manager.ground.fightData = ((PvpAttackResultEvent)_evt).events;
        }

				manager.ground.onMove += OnMove;
				manager.ground.onPhase += OnPhase;
        if (isInReplay)
        {
          manager.hud.UpdateForReplay();
        }
      }

			protected override State.Result Update() {
				if(manager.ground.mode == PvPGround.Mode.Idle || (manager.ground.mode == PvPGround.Mode.Search && PvPGround.directToSearch)) {
					if(_cvcInfo != null)
					{
            // `as` yields null instead of throwing if the event type does not match.
            return Result.TransitionTo(new FightOver(_evt as CvcAttackResultEvent));
          }
          else
          {
            return Result.TransitionTo(new FightOver(_evt as PvpAttackResultEvent));
          }
				}
				return Result.Continue;
			}

			protected override void TransitionOut(State next) {
				manager.hud.onBack -= OnSkip;
				manager.hud.onBack -= manager.ground.OnSkip;
				manager.hud.onSpeed -= OnSpeed;
				manager.hud.speedHold.onHoldChange -= OnSpeedPhase;
				manager.ground.onMove -= OnMove;
				manager.ground.onPhase -= OnPhase;

				// Resetting speed and isInBattle on exit also covers a fight left early.
				speedMult = SpeedMultiplier.x1;
				isInBattle = false;

				base.TransitionOut(next);
			}

			private void OnMove(PvPHero hero, PvPHeroView.FightStance stance, object move) {
				manager.hud.LogMove(hero, stance, move);
			}

			private void OnSkip() {
				isInReplay = false;
				manager.ground.mode = PvPGround.Mode.Idle;
			}

			private void OnPhase(int phase) {
				manager.hud.PlayBattle(phase);
			}

			private void OnSpeed() {
				// Cycles x1 → x2 → x4 → x1. At x10 no case matches, so a press leaves the speed
				// unchanged.
				switch(_speedMult) {
				case SpeedMultiplier.x1: speedMult = SpeedMultiplier.x2; break;
				case SpeedMultiplier.x2: speedMult = SpeedMultiplier.x4; break;
				case SpeedMultiplier.x4: speedMult = SpeedMultiplier.x1; break;
				}
			}

			/// <summary>
			/// Holding forces x10, and releasing restores the value the setter saved before the
			/// hold. For example, at x2 a hold stores x2 and plays at x10, and the release returns
			/// to x2. If the saved value is x10, the speed stays at x10.
			/// </summary>
			private void OnSpeedPhase(bool isHolding) {
				if(isHolding) {
					speedMult = SpeedMultiplier.x10;
				} else {
					if(_prevSpeedMult != SpeedMultiplier.x10) {
						speedMult = _prevSpeedMult;
					}
				}
			}
		}
		
		/// <summary>
		/// Reads the outcome from the "data" of the last event entry and builds the popup for the
		/// current mode with the pre-fight snapshots and the ground's battle log. Once no UI layer
		/// is open, it goes to a replayed Fight with the same event, to FindOpponent with
		/// preparation music when directToSearch is set, or to Idle.
		/// </summary>
		private class FightOver : PvPState {
      private object _evt;
			private PvPResultPopupControl _resultPopup;
      private CvCDomResultPopupControl _cvcResultPopup;
			private bool _replayBattle;

			public FightOver(object evt) {
				_evt = evt;
			}
			protected override void TransitionIn( State previous ) {
				base.TransitionIn(previous);

        Dictionary<string, object> recievedValues;
         if (_cvcInfo != null)
        {
          recievedValues = (((CvcAttackResultEvent)_evt).events[((CvcAttackResultEvent)_evt).events.Count - 1] as Dictionary<string, object>)["data"] as Dictionary<string, object>;
        }
        else
        {
          recievedValues = (((PvpAttackResultEvent)_evt).events[((PvpAttackResultEvent)_evt).events.Count - 1] as Dictionary<string, object>)["data"] as Dictionary<string, object>; 
        }
				
				// A winner of 0 means the user won, and any other value, such as 1, is a loss. The
				// value must be a boxed long for the cast to succeed.
				wasLastBattleWon = ( (long)recievedValues["winner"] == 0L );

        if (_cvcInfo != null)
        {
          _cvcResultPopup = Control.Clone(WindowManager.instance.PopupsControls.cvcDomResultPopupPrefab, false);
          _cvcResultPopup.UpdateHeroVictories(_evt as CvcAttackResultEvent, manager._tierBeforeFight, manager._dpBeforeFight);
          _cvcResultPopup.SetBattleLog(manager.ground.logDataList);

          _cvcResultPopup.onReplay += OnReplay;
          WindowManager.instance.SetPopupWindow(_cvcResultPopup, false, false);
        }
        else {
          _resultPopup = Control.Clone( WindowManager.instance.PopupsControls.pvpResultPopupPrefab, false );
          _resultPopup.UpdateHeroVictories(_evt as PvpAttackResultEvent, manager._livesBeforeFight, manager._streakBeforeFight);
          _resultPopup.SetBattleLog(manager.ground.logDataList);
        
          _resultPopup.onReplay += OnReplay;
          WindowManager.instance.SetPopupWindow( _resultPopup, false, false );
        }
				// Cleared after the popup is shown. OnReplay sets it again so that the replayed
				// Fight calls hud.UpdateForReplay.
				isInReplay = false;

			}

			protected override State.Result Update() {
				if(WindowManager.instance.currentLayer == WindowStacksManager.UILayer.None) {
					if(_replayBattle) {
						return Result.TransitionTo( new Fight(_evt) );
					}
					if(PvPGround.directToSearch) {
            manager.currentMusic = Game.instance.soundManager.PlayMusicWithPriority(eMusicId.eMusic_PvpBattlePreparation, eMusicPriority.high);
            manager._isIdleMusicPlaying = true;
            return Result.TransitionTo( new FindOpponent(
							isDisplaying: !string.IsNullOrEmpty( target.id )
						) );
					}
					return Result.TransitionTo( new Idle() );
				}
				return Result.Continue;
			}

			/// <summary>
			/// Detaches from whichever popup exists, so a popup triggers at most one replay.
			/// </summary>
			private void OnReplay() {
        if (_resultPopup != null)
        {
          _resultPopup.onReplay -= OnReplay;

        }
        if (_cvcResultPopup != null)
        {
          _cvcResultPopup.onReplay -= OnReplay;
        }
				_replayBattle = true;
				isInReplay = true;
			}
		}
	}

  /// <summary>
  /// A Machine that holds the owning manager so that its states can reach shared data.
  /// </summary>
  public class PvPMachine : Machine {
    public PvPMachine( string name, PvPManager manager ) : base( name ) {
      this.manager = manager;
    }
    public PvPManager manager { get; private set; }
  }

  public class PvPState : State {
    public PvPState() { }

    /// <summary>
    /// Casts Machine to PvPMachine, so a PvPState is usable only while it runs inside a PvPMachine.
    /// </summary>
    public PvPManager manager { get { return ( (PvPMachine)Machine ).manager; } }
  }
}
