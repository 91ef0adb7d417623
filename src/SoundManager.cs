/*
 * Wraps MasterAudio: it maps game sound and music ids to MasterAudio group names and looks up the
 * configured buses. It also starts sounds, music and ambiance, and mutes or sets volume per bus
 * group. Start fills the banks and buses, but every public play, mute and volume call does nothing
 * until InitSoundManager sets the initialized flag, or when disableAll is set. Each frame, Update
 * keeps an ambiance loop matched to the current view layout. On a timer it also alternates
 * navigation music, which PlayMusicWithPriority plays against the priority of the music already
 * playing.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Bellanor
{
	/// <summary>
	/// Sound manager handling MasterAudio
	/// </summary>
	public class SoundManager : MonoBehaviour
	{
#region Member Variables

		/// <summary>
		/// The values double as array indices in InitBuses. eMusicBus is 0 and eAmbianceBus is 1,
		/// so _musicBuses[0] is the "musicBus" bus.
		/// </summary>
		private enum eMusicBusId
		{
			eMusicBus,              // Main music bus
			eAmbianceBus,           // Ambiance music bus
		}

		/// <summary>
		/// Values 0 to 2 index _soundBuses in the same order as soundBus1 to soundBus3.
		/// </summary>
		private enum eSoundBusId
		{
			eSoundBus1,             // Main sound bus
			eSoundBus2,             // Secondary sound bus
			eSoundBus3,             // Third sound bus
		}

		/// <summary>
		/// When set, Start mutes the whole MasterAudio mixer and every public play, mute and volume
		/// call returns at once.
		/// </summary>
		public bool disableAll;

        private Dictionary<SoundManager.eSoundBusId, string> _SoundBusBank = new Dictionary<SoundManager.eSoundBusId, string>();
        private Dictionary<SoundManager.eMusicBusId, string> _MusicBusBank = new Dictionary<SoundManager.eMusicBusId, string>();

		/// <summary>
		/// Maps sound ids to MasterAudio group names. Several ids share one group, such as
		/// eSFX_CompleteQuest and eSFX_CraftingComplete.
		/// </summary>
		private Dictionary<eSoundId, string> _soundBanks = new Dictionary<eSoundId, string>();
		/// <summary>
		/// Holds both ambiance loops and music cues; PlayAmbiance, PlayMusicWithPriority and
		/// PlayMusicUntilFinished all look names up here.
		/// </summary>
		private Dictionary<eMusicId, string> _ambianceMusicBanks = new Dictionary<eMusicId, string>();

		public bool isSoundOff		{ get { return _isSoundOff; } }
		private bool _isSoundOff	= false;

		public bool isMusicOff		{ get { return _isMusicOff; } }
		private bool _isMusicOff	= false;

		public float soundVolume	{ get { return _soundVolume; } }	
		private float _soundVolume;

		public float musicVolume	{ get { return _musicVolume; } }
		private float _musicVolume;

		private GroupBus[] _soundBuses;
		private GroupBus[] _musicBuses;

		/// <summary>
		/// Seconds left before the next navigation-music toggle; UpdateRandomAmbiance counts it
		/// down each frame.
		/// </summary>
		private float randomTimer;
		/// <summary>
		/// Flips on each timer expiry; navigation music plays only on the expiries that set it to
		/// true.
		/// </summary>
		private bool alterned;
		/// <summary>
		/// Priority of currentMusic, compared by the enum's integer value in PlayMusicWithPriority.
		/// </summary>
		private eMusicPriority currentPriority;
		private PlaySoundResult currentMusic;

		private ViewLayout currentView;
		private ViewLayout previousView;
		private PlaySoundResult currentAmbiance;
		/// <summary>
		/// False until InitSoundManager is called. Start still builds the banks and buses without
		/// it.
		/// </summary>
		private bool initialized;

#endregion
#region Functions
	
		public void InitSoundManager()
		{
			initialized = true;
		}
		
		private void Start()
		{
			// The banks must be filled first, because InitBuses sizes its arrays from the bus
			// dictionaries.
			InitBanks();
			InitBuses();

			// The first toggle comes after about two seconds; later intervals are picked at each
			// expiry.
			randomTimer = 2.0f;
			alterned = false;
			currentView = Game.instance.views.layout;
			currentPriority = eMusicPriority.low;

			if ( disableAll )
			{
				MasterAudio.MixerMuted = true;
			}
		}

		private void InitBanks()
		{
			// Sound banks
			_soundBanks[eSoundId.eSFX_CardListOpen]             = "SFX_HUD_CardList_Open";
			_soundBanks[eSoundId.eSFX_CardListClose]            = "SFX_HUD_CardList_Close";
			_soundBanks[eSoundId.eSFX_CraftingStart]            = "SFX_HUD_Crafting_Start";		
			_soundBanks[eSoundId.eSFX_CraftingComplete]	        = "SFX_HUD_Crafting_Complete";
			_soundBanks[eSoundId.eSFX_ModuleStart]				= "SFX_Gameplay_Shop_Upgrade_Module_Start";
			_soundBanks[eSoundId.eSFX_ModuleComplete]	        = "SFX_Gameplay_Shop_Upgrade_Module_Done";
			_soundBanks[eSoundId.eSFX_MenuOpen]                 = "SFX_HUD_Menu_Open";
			_soundBanks[eSoundId.eSFX_MenuClose]                = "SFX_HUD_Menu_Close";
			_soundBanks[eSoundId.eSFX_Bubble]                   = "SFX_Gameplay_Character_ItemBubble_01";
			_soundBanks[eSoundId.eSFX_InvalidOperation]         = "SFX_HUD_InvalidOperation";
			_soundBanks[eSoundId.eSFX_TavernHeroSelect]         = "SFX_Gameplay_Tavern_HeroesSelect";
			_soundBanks[eSoundId.eSFX_GenericItemSelect]        = "SFX_Shop_GenericItemSelect";	
			_soundBanks[eSoundId.eSFX_GenericItemRelease]       = "SFX_Shop_GenericItemRelease";
            _soundBanks[eSoundId.eSFX_MissionLocations]         = "SFX_Mission_Locations";
            _soundBanks[eSoundId.eSFX_ShopSelections]           = "SFX_Shop_Selections";
            _soundBanks[eSoundId.eSFX_ResourceCollect]          = "SFX_Shop_Resource_Collect";
			_soundBanks[eSoundId.eSFX_BuildingLevelup]			= "SFX_Gameplay_Building_Levelup";
			_soundBanks[eSoundId.eSFX_GenericClick]				= "SFX_Menu_Select_Main_01";
			_soundBanks[eSoundId.eSFX_CharacterLevelup]			= "SFX_Gameplay_LevelUp";
			_soundBanks[eSoundId.eSFX_StartQuest]				= "SFX_Gameplay_Start_Quest";
			_soundBanks[eSoundId.eSFX_CompleteQuest]			= "SFX_HUD_Crafting_Complete";
			_soundBanks[eSoundId.eSFX_CollectQuestReward]		= "SFX_Gameplay_WorldMap_BuyUpgrades_Coins";
			_soundBanks[eSoundId.eSFX_FireWorker]				= "SFX_Shop_FireWorker";
			_soundBanks[eSoundId.eSFX_HireWorker]				= "SFX_Shop_HireWorker";
			_soundBanks[eSoundId.eSFX_HeroXpTweener]			= "SFX_HUD_XPGained_Lp";
			_soundBanks[eSoundId.eSFX_AchievementUnlock]		= "SFX_HUD_Achievement_Unlock";
			_soundBanks[eSoundId.eSFX_ChatNotification]			= "SFX_HUD_ChatNotification";
			_soundBanks[eSoundId.eSFX_SaleNotification]			= "SFX_HUD_SaleNotification";
			_soundBanks[eSoundId.eSFX_CharacterEquip]			= "SFX_HUD_Character_Equip";
			_soundBanks[eSoundId.eSFX_CollectCoins]				= "SFX_Gameplay_WorldMap_BuyUpgrades_Coins";
			_soundBanks[eSoundId.eSFX_CollectGems]				= "SFX_Gameplay_WorldMap_BuyUpgrades_Gems";
			_soundBanks[eSoundId.eSFX_ChestOpen]				= "SFX_HUD_Chest_Open";
			_soundBanks[eSoundId.eSFX_Compliment]				= "SFX_Compliment";
			_soundBanks[eSoundId.eSFX_DialogTransaction]		= "SFX_Gameplay_Shop_Transaction";
			_soundBanks[eSoundId.eSFX_DialogDiscount]			= "SFX_Gameplay_Shop_Discount";
			_soundBanks[eSoundId.eSFX_DialogSuggest]			= "SFX_Gameplay_Shop_Suggest";
			_soundBanks[eSoundId.eSFX_DialogSurcharge]			= "SFX_Gameplay_Shop_Surcharge";
			_soundBanks[eSoundId.eSFX_TutorialComplete]			= "SFX_Tutorial_Complete";
			_soundBanks[eSoundId.eSFX_GoCity]					= "SFX_HUD_CityMapIcon";
			_soundBanks[eSoundId.eSFX_GoTavern]					= "SFX_HUD_TavernIcon";
			_soundBanks[eSoundId.eSFX_GoTrade]					= "SFX_HUD_BalanceIcon";
			_soundBanks[eSoundId.eSFX_GoShop]					= "SFX_HUD_ShopIcon";
			_soundBanks[eSoundId.eSFX_RouletteTick]				= "SFX_HUD_Roulette_Tick";
			_soundBanks[eSoundId.eSFX_BattleReady]				= "SFX_Gameplay_PvP_BattleReady";
			_soundBanks[eSoundId.eSFX_PvpVictory]				= "SFX_Gameplay_PvP_Victory";
			_soundBanks[eSoundId.eSFX_PvpFailure]				= "SFX_Gameplay_PvP_Failure";
			_soundBanks[eSoundId.eSFX_PveOpen]					= "SFX_HUD_Pve_Open";

			// Music banks
            _ambianceMusicBanks[eMusicId.eMusic_City]               = "SFX_Ambiance_WorldMap_LP";
            _ambianceMusicBanks[eMusicId.eMusic_Tavern]             = "SFX_Ambiance_Tavern_LP";
			_ambianceMusicBanks[eMusicId.eMusic_ChestAmbiance]		= "SFX_Ambiance_Cavern_Torch";
			_ambianceMusicBanks[eMusicId.eMusic_Navigation]			= "MU_Gameplay_Navigation";
			_ambianceMusicBanks[eMusicId.eMusic_QuestSuccess]		= "MU_Gameplay_Feedback_BackFromQuest_Success";
			_ambianceMusicBanks[eMusicId.eMusic_QuestFailure]		= "MU_Gameplay_Feedback_BackFromQuest_Failure";
			_ambianceMusicBanks[eMusicId.eMusic_StartQuest]			= "MU_Gameplay_Feedback_SendToQuest";
			_ambianceMusicBanks[eMusicId.eMusic_PvpBattlePreparation]	= "MU_Gameplay_PvP_Preparation";
			_ambianceMusicBanks[eMusicId.eMusic_PvpBattle]			= "MU_Gameplay_PvP_Battle";

            _SoundBusBank[SoundManager.eSoundBusId.eSoundBus1] = "soundBus1";
            _SoundBusBank[SoundManager.eSoundBusId.eSoundBus2] = "soundBus2";
            _SoundBusBank[SoundManager.eSoundBusId.eSoundBus3] = "soundBus3";

            _MusicBusBank[SoundManager.eMusicBusId.eAmbianceBus] = "ambianceBus";
            _MusicBusBank[SoundManager.eMusicBusId.eMusicBus] = "musicBus";
        }

		private void InitBuses()
		{
            _soundBuses = new GroupBus[_SoundBusBank.Count];
            _musicBuses = new GroupBus[_MusicBusBank.Count];

            for (int i = 0; i < _SoundBusBank.Count; i++)
            {
                // The loop index is cast to the enum, so this relies on the enum values being 0 to
                // Count-1 and each being a key in the dictionary.
                _soundBuses[i] = MasterAudio.GrabBusByName(_SoundBusBank[(eSoundBusId)i]);
            }

			for (int i = 0; i < _MusicBusBank.Count; i++)
			{
                _musicBuses[i] = MasterAudio.GrabBusByName(_MusicBusBank[(eMusicBusId)i]);
			}
		}

        /// <summary>
        /// Returns null when audio is disabled or not initialized. For an id missing from the bank,
        /// a given fallback is played without the variation. For a known id, a null result from
        /// MasterAudio is retried with the fallback if one is given.
        /// </summary>
        public PlaySoundResult PlaySound(eSoundId id, string variation = null, eSoundId fallbackSound = eSoundId.eInvalidSoundId, float volume = 1.0f, float pitch = 1.0f)
        {
            if (disableAll || !initialized)
            {
                return null;
            }

            if (!_soundBanks.ContainsKey(id))
            {
                if (fallbackSound == eSoundId.eInvalidSoundId)
                {
                    Debug.Assert(false, "Sound not found : {0}", id);
                }
                else
                {
                    Debug.Assert(_soundBanks.ContainsKey(fallbackSound), "Fallback sound not valid " + fallbackSound);
                    PlaySoundResult result1 = MasterAudio.PlaySound(_soundBanks[fallbackSound], volume, pitch);
                    return result1;
                }
            }
          
            PlaySoundResult result = MasterAudio.PlaySound(_soundBanks[id], volume, pitch,0.0f, variation);
            if (result == null && fallbackSound != eSoundId.eInvalidSoundId)
            {
                result = MasterAudio.PlaySound(_soundBanks[fallbackSound], volume, pitch);
            }
            return result;
        }

		public void PlayMusicUntilFinished(eMusicId id, int priority)
		{
			if ( disableAll || !initialized)
			{
				return;
			}

            // Passes MasterAudio's wait-until-finished enumerator to PlayWithCallback; the
            // callback given here does nothing.
            StartCoroutine(PlayWithCallback(MasterAudio.PlaySoundAndWaitUntilFinished(_ambianceMusicBanks[id]), () => { return; }));
		}


		public void PlayAmbiance(eMusicId id)
		{
			if ( disableAll || !initialized)
			{
				return;
			}

			if ( _ambianceMusicBanks.ContainsKey(id) )
			{
				// The result is kept so UpdateRandomAmbiance can stop it on a view change or
				// replay it once it stops. An id missing from the bank, such as eInvalidMusicId,
				// plays nothing.
				currentAmbiance = MasterAudio.PlaySound(_ambianceMusicBanks[id], 1, null, 0, null, false, false);
			}
			else
			{
				Debug.Assert(!_ambianceMusicBanks.ContainsKey(id), "ambiance id not valid : " + id );
			}
			
		}

		/// <summary>
		/// Returns the started music (null when audio is off), so the caller can stop it.
		/// </summary>
		public PlaySoundResult PlayMusicWithPriority(eMusicId id, eMusicPriority priority)
		{
			if ( disableAll || !initialized)
			{
				return null;
			}

			// Music that is still playing is stopped only when the new priority is at least as
			// high by integer value; otherwise the new music starts beside it. Either way,
			// currentMusic and currentPriority take the new values.
			if ( currentMusic != null && currentMusic.ActingVariation.IsPlaying && (int) currentPriority <= (int) priority)
			{
				currentMusic.ActingVariation.Stop ();
				currentMusic = MasterAudio.PlaySound(_ambianceMusicBanks[id], 1, null, 0, null, false, false);
				currentPriority = priority;
			}
			else
			{
				currentMusic = MasterAudio.PlaySound(_ambianceMusicBanks[id], 1, null, 0, null, false, false);
				currentPriority = priority;
			}

			return currentMusic;
		}
        private IEnumerator PlayWithCallback(IEnumerator soundToPlay, Action onComplete)
        {
            // this code just waits until the sound fully finishes and then fires off the callback
            while (soundToPlay.MoveNext()) { yield return null; }

            onComplete();
        }


		public void MuteUnmuteSoundBuses(bool toggle)
		{
			if ( disableAll || !initialized)
			{
				return;
			}

			// A toggle of true mutes every sound bus and false unmutes them; isSoundOff then
			// mirrors toggle.
			foreach( GroupBus bus in _soundBuses )
			{
				if ( toggle )
				{
					MasterAudio.MuteBus(bus.busName);
				}
				else
				{
					MasterAudio.UnmuteBus(bus.busName);
				}
			}

			_isSoundOff = toggle;
		}

		public void MuteUnmuteMusicBuses(bool toggle)
		{
			if ( disableAll || !initialized)
			{
				return;
			}

			// Same as the sound buses, for the music and ambiance buses; isMusicOff mirrors
			// toggle.
			foreach( GroupBus bus in _musicBuses )
			{
				if ( toggle )
				{
					MasterAudio.MuteBus(bus.busName);
				}
				else
				{
					MasterAudio.UnmuteBus(bus.busName);
				}
			}

			_isMusicOff = toggle;
		}

		public void UpdateSoundVolume(float volume)
		{
			if ( disableAll || !initialized)
			{
				return;
			}

			foreach( GroupBus bus in _soundBuses )
			{
				// Every sound bus gets the same volume; the value is stored for the soundVolume
				// getter.
				MasterAudio.SetBusVolumeByName(bus.busName, volume);
			}
			
			_soundVolume = volume;
		}

		public void UpdateMusicVolume(float volume)
		{
			if ( disableAll || !initialized)
			{
				return;
			}

			foreach( GroupBus bus in _musicBuses )
			{
				MasterAudio.SetBusVolumeByName(bus.busName, volume);
			}
			
			_musicVolume = volume;
		}

		void Update()
		{
			UpdateRandomAmbiance();
		}

		/// <summary>
		/// Restarts the ambiance for the current view when the view changes, when the old ambiance
		/// has stopped playing, or when none was started. It also alternates navigation music each
		/// time the timer expires.
		/// </summary>
		void UpdateRandomAmbiance()
		{
            // Waits until the game and its user exist. Before InitSoundManager, PlayAmbiance
            // returns early, so currentAmbiance stays null and the ambiance is retried every
            // frame.
            if (Game.instance == null || Game.instance.user == null)
            {
                return;
            }

			randomTimer -= Time.deltaTime;
			currentView = Game.instance.views.layout;

			// On a view change the old ambiance is stopped before the new view is mapped. On the
			// first frame previousView is null, so any non-null view counts as a change.
			if (currentView != previousView)
			{
				if (currentAmbiance != null)
				{
					currentAmbiance.ActingVariation.Stop();
				}
				PlayAmbiance(findMusicIdFromView(currentView));
			}
			else if (currentView != null && currentAmbiance != null && currentAmbiance.ActingVariation.IsPlaying == false)
			{
				PlayAmbiance(findMusicIdFromView(currentView));				
			}
			else if (currentView != null && currentAmbiance == null)
			{
				PlayAmbiance(findMusicIdFromView(currentView));				
			}

			if (randomTimer < 0.0f)
			{
				alterned = !alterned;
				// Unity's integer Range excludes its maximum, so the next interval is 60 to 119
				// whole seconds.
				randomTimer = UnityEngine.Random.Range (60, 120);

				// Every second expiry plays navigation music at medium priority, except in the
				// tavern view.
				if (alterned == true && !(currentView is LayoutTavern))
				{
					PlayMusicWithPriority(eMusicId.eMusic_Navigation, eMusicPriority.medium);
				}
			}
			// Stored for the next frame's comparison with currentView.
			previousView = Game.instance.views.layout;
		}

		/// <summary>
		/// Workshop, city and visit views share the city ambiance. Any other view, or null, gives
		/// eInvalidMusicId, for which PlayAmbiance plays nothing.
		/// </summary>
		eMusicId findMusicIdFromView(ViewLayout view)
		{
			eMusicId currentMusicId = eMusicId.eInvalidMusicId;
			if (view != null)
			{      
				if (view is LayoutWorkshop)
				{
					currentMusicId = eMusicId.eMusic_City;
				}
				else if (view is LayoutCity)
				{
					currentMusicId = eMusicId.eMusic_City;
				}
				else if (view is LayoutTavern)
				{
					currentMusicId = eMusicId.eMusic_Tavern;
				}
				else if (view is LayoutChest)
				{
					currentMusicId = eMusicId.eMusic_ChestAmbiance;
				}
				else if (view is LayoutVisit)
				{
					currentMusicId = eMusicId.eMusic_City;
				}
				
			}
			return currentMusicId;
		}

#endregion
	}
}
