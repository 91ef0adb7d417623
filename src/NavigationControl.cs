/*
 * Drives a navigation bar whose buttons depend on the current game state: workshop, city or
 * tavern. Start subscribes to tutorial, level, layout, mayor, invitation, trade, quest and unlock
 * changes, and OnDestroy removes the same handlers. Each of these events funnels into
 * UpdateVisibility, which recomputes from live game data which buttons are active, which are
 * interactable and which notification badges show. Clicks open views through Game.instance.views,
 * clone a prefab into a full-screen or HUD window, or move the game machine to another state. The
 * collapse toggle's state is static, so it is shared across instances and carries over when the
 * bar is rebuilt.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class NavigationControl : Control
	{
		public GridLayoutGroup gridLayout;

		public ButtonController toggle;

		public Animation anim;
		public AnimationClip showClip;
		public AnimationClip hideClip;

		public ButtonController workers;
		public Image workersNotification;

		public ButtonController heroes;
		public Image heroesNotification;

		public ButtonController modules;
		public Image modulesNotification;

		public ButtonController tradeHouse;
		public Image tradeNotification;

		public ButtonController cityFinder;
		public ButtonController cityMembers;

		public ButtonController chests;
		public Image chestImage;

		public ButtonController mayor;

		public ButtonController invites;
		public Image invitesNotification;

		public ButtonController chat;
		public ChatControl chatPrefab;
		public ChatControl chatControl { get; set; }

		public CityFinderControl finderPrefab;
		public TradeControl tradePrefab;
		public MayorCityControl cityPrefab;
		public CityInvitesControl invitesPrefab;

		/// <summary>
		/// Groups game states by the button set they show. When the state is none of the three
		/// listed, type stays None, and the trade house is the only button UpdateVisibility
		/// activates.
		/// </summary>
		private enum Type
		{
			None,
			Shop,
			City,
			Tavern
		}

		/// <summary>
		/// Static, so every NavigationControl instance reads the same value. A newly created bar
		/// comes up collapsed if one before it was collapsed.
		/// </summary>
		private static bool isHidden = false;

		protected override void Start ()
		{
			base.Start ();

			// Level changes reuse the tutorial handler because both only trigger a refresh.
			Game.instance.user.Tutorials.Flag1.onChange += OnTutorialChanges;
			Game.instance.user.Level.onChange += OnTutorialChanges;
			Game.instance.views.onLayoutCreated += OnLayoutChange;
			Game.instance.user.City.onMayorChange += OnMayorChange;
			Game.instance.user.invitations.onChange += OnInvitationsChange;
			Game.instance.user.Trades.onChildChange += OnTradesChanges;
			Game.instance.serverEventDispatcher.AddListener<CompleteQuestEvent> (OnCompleteQuestEvent);
			Game.instance.recentUnlockManager.onChange += UpdateVisibility;

			toggle.onClick.AddListener (OnToggle);
			workers.onClick.AddListener (OnWorkers);
			heroes.onClick.AddListener (OnHeroes);
			modules.onClick.AddListener (OnModules);
			tradeHouse.onClick.AddListener (OnTradeHouse);
			cityFinder.onClick.AddListener (OnCityFinder);
			cityMembers.onClick.AddListener (OnCityMembers);
			chests.onClick.AddListener (OnChests);
			mayor.onClick.AddListener (OnMayor);
			invites.onClick.AddListener (OnInvites);
			chat.onClick.AddListener (OnChat);

			// Applies the initial layout once all handlers are attached, instead of waiting for
			// the first event.
			UpdateVisibility ();
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			Game.instance.user.Tutorials.Flag1.onChange -= OnTutorialChanges;
			Game.instance.user.Level.onChange -= OnTutorialChanges;
			Game.instance.views.onLayoutCreated -= OnLayoutChange;
			Game.instance.user.City.onMayorChange -= OnMayorChange;
			Game.instance.user.invitations.onChange -= OnInvitationsChange;
			Game.instance.user.Trades.onChildChange -= OnTradesChanges;
			Game.instance.serverEventDispatcher.RemoveListener<CompleteQuestEvent> (OnCompleteQuestEvent);
			Game.instance.recentUnlockManager.onChange -= UpdateVisibility;

			toggle.onClick.RemoveListener (OnToggle);
			workers.onClick.RemoveListener (OnWorkers);
			heroes.onClick.RemoveListener (OnHeroes);
			modules.onClick.RemoveListener (OnModules);
			tradeHouse.onClick.RemoveListener (OnTradeHouse);
			cityFinder.onClick.RemoveListener (OnCityFinder);
			cityMembers.onClick.RemoveListener (OnCityMembers);
			mayor.onClick.RemoveListener (OnMayor);
			invites.onClick.RemoveListener (OnInvites);
			chat.onClick.RemoveListener (OnChat);

			// chatControl is only set by OnChat, so this destroys a chat window the bar opened
			// itself.
			if (chatControl != null)
				Destroy (chatControl);
			chatControl = null;
		}

		void OnCompleteQuestEvent (object sender, NetworkEventDispatcher.EventArgs args)
		{
			// The handler unsubscribes itself on the first quest completion it receives, so it
			// reacts to one event per Start.
			Game.instance.serverEventDispatcher.RemoveListener<CompleteQuestEvent>(OnCompleteQuestEvent);
			CompleteQuestEvent event_ = args.evt as CompleteQuestEvent;

			// Only a quest that awards a chest changes the bar, since chest availability feeds the
			// chests button.
			if (!string.IsNullOrEmpty (event_.chestUid)) {
				UpdateVisibility ();
			}
		}

		private void OnTutorialChanges (object sender, CallbackArg e)
		{
			UpdateVisibility ();
		}

		private void OnLayoutChange (object sender, ViewManager.LayoutEvent e)
		{
			UpdateVisibility ();
		}

		private void OnPlayerLevelChange (object sender, ViewManager.LayoutEvent e)
		{
			UpdateVisibility ();
		}

		private void OnMayorChange ()
		{
			UpdateVisibility ();
		}

		private void OnInvitationsChange (object sender, CallbackArg e)
		{
			UpdateVisibility ();
		}

		private void OnTradesChanges (object sender, CallbackArg e)
		{
			UpdateVisibility ();
		}

		/// <summary>
		/// Stateless and safe to call repeatedly: every value is rebuilt from the current state, so
		/// the order of the triggering events does not matter. For example, in StateTavern the
		/// heroes, chests and trade house buttons are active, and workers, modules and all city
		/// buttons are hidden.
		/// </summary>
		public void UpdateVisibility ()
		{
			State gameState = Game.instance.gameMachine.state;
			Type type = Type.None;

			if (gameState is StateWorkshop)
				type = Type.Shop;
			else if (gameState is StateCity)
				type = Type.City;
			else if (gameState is StateTavern)
				type = Type.Tavern;

			workers.gameObject.SetActive(type == Type.Shop);
			// Being active and being interactable are set separately, so a button can be shown but
			// disabled. Each badge also requires interactable, so a locked feature never shows a
			// notification.
			workers.interactable = Game.instance.user.CanViewWorkers();
			workersNotification.gameObject.SetActive (workers.interactable && Game.instance.recentUnlockManager.hasUnseenWorkers);

			heroes.gameObject.SetActive(type == Type.Shop || type == Type.Tavern);
			heroes.interactable = Game.instance.user.CanViewHeroes();
			heroesNotification.gameObject.SetActive (heroes.interactable && Game.instance.recentUnlockManager.hasUnseenCustomers);

			modules.gameObject.SetActive (type == Type.Shop);
			modules.interactable = Game.instance.user.CanViewUpgradeShop ();
			modulesNotification.gameObject.SetActive (modules.interactable && Game.instance.recentUnlockManager.hasUnseenModules);

			tradeHouse.gameObject.SetActive (type != Type.City);
			tradeHouse.interactable = Game.instance.user.CanGoInTradeHouse ();
			// activeInHierarchy also accounts for disabled parents. The badge lights when at least
			// one trade has a positive Incoming count.
			tradeNotification.gameObject.SetActive (tradeHouse.gameObject.activeInHierarchy && Game.instance.user.Trades.Count (x => x.Incoming > 0) > 0);

			cityFinder.gameObject.SetActive (type == Type.City);
			cityFinder.interactable = Game.instance.user.CanJoinCity ();
			cityMembers.gameObject.SetActive (type == Type.City);

			chests.gameObject.SetActive (type == Type.Tavern);
			chests.interactable = Game.instance.user.CanOpenChest () && Game.instance.user.HasChest ();
			// The icon is only refreshed when a chest can be opened; otherwise the previous sprite
			// stays.
			if (chests.interactable)
				chestImage.sprite = Game.instance.assets.GetTexture (FindBestChest () + "_icon");

			// Only the user whose Id matches the city's mayorId sees the mayor button.
			mayor.gameObject.SetActive (type == Type.City && Game.instance.user.Id == Game.instance.user.City.mayorId);
			invites.gameObject.SetActive (type == Type.City);
			invitesNotification.gameObject.SetActive(type == Type.City && Game.instance.user.invitations.Count > 0);

			chat.interactable = Game.instance.user.CanChat() && Game.instance.chat != null && Game.instance.chat.isConnected;

			// When the mayor button adds one more entry in the city, the grid spacing drops from 2
			// to 0.
			gridLayout.spacing = new Vector2 (0, type == Type.City && Game.instance.user.Id == Game.instance.user.City.mayorId ? 0 : 2);
			// Re-applies the hidden or shown pose instantly, so a refresh never plays the slide
			// animation.
			PlayInstantAnim();
		}

		private void PlayInstantAnim()
		{
			// Setting normalizedTime to 1 before Play starts the clip at its last frame, which
			// snaps straight to the end pose.
			var clipName = isHidden ? hideClip.name : showClip.name;
			anim[clipName].normalizedTime = 1f;
			anim.Play (clipName);
		}

		private void OnToggle ()
		{
			// The flip happens before the clip is chosen, so a bar that was shown now plays the
			// hide clip.
			isHidden = !isHidden;


			anim.Stop ();

			var clipName = isHidden ? hideClip.name : showClip.name;
			// Unlike PlayInstantAnim, this starts from 0 so the transition is visible. The Stop
			// call first cancels any clip still running.
			anim[clipName].normalizedTime = 0f;
			anim.Play (clipName);
		}

		private void OnWorkers()
		{
			// Opening is gated by CanHireWorker, while the button's interactable state comes from
			// CanViewWorkers.
			if (Game.instance.user.CanHireWorker ()) {
				Game.instance.views.ViewCreate<ViewWorkers> ().ViewShow ();
			}
		}

		private void OnHeroes()
		{
			if (Game.instance.user.CanViewHeroes ()) {
				Game.instance.views.ViewCreate<ViewHeroes> ().ViewShow ();
			}
		}

		private void OnModules()
		{
			if (Game.instance.user.CanBuyModules ()) {
				Game.instance.views.ViewCreate<ViewModules> ().ViewShow ();
			}
		}

		private void OnTradeHouse()
		{
			// The window opens only when the view manager reports it is idle.
			if (Game.instance.user.CanGoInTradeHouse () && Game.instance.views.IsIdle ()) {
				TradeControl control = Clone<TradeControl> (tradePrefab);
				WindowManager.instance.SetFullScreenWindow (control);
			}
		}

		private void OnCityFinder()
		{
			CityFinderControl control = Clone<CityFinderControl> (finderPrefab);
			WindowManager.instance.SetFullScreenWindow (control);
		}

		private void OnCityMembers()
		{
			Game.instance.views.ViewCreate<ViewNeighbours>().ViewShow();
		}

		private void OnChests()
		{
			Analytics.LogEvent (string.Format ("Chest:ViewOpen:TavernButton"));
			// The chest screen is a game-state transition, not a window, so this bar's visibility
			// is recomputed from the new state.
			Game.instance.gameMachine.TransitionTo<StateChest> ();
		}

		private void OnMayor()
		{
			MayorCityControl control = Clone<MayorCityControl> (cityPrefab);
			WindowManager.instance.SetFullScreenWindow (control);
		}

		private void OnInvites()
		{
			CityInvitesControl control = Clone<CityInvitesControl> (invitesPrefab);
			WindowManager.instance.SetFullScreenWindow (control);
		}

		public void OnChat()
		{
			// Uses the same test as chat.interactable in UpdateVisibility. The result is kept in
			// chatControl so OnDestroy can remove it.
			if (Game.instance.user.CanChat () && Game.instance.chat != null && Game.instance.chat.isConnected) {
				chatControl = Clone<ChatControl> (chatPrefab);
				WindowManager.instance.AddUIHudControl (chatControl);
			}
			else
				Game.instance.infoPanel.PushMessage (Game.instance.text.GetText ("warning_chat_unavailable"), InfoPanel.MessageType.Error);
		}

		/// <summary>
		/// Returns the uid of the owned chest found first when scanning from the end of the chest
		/// list down to index 1, skipping uids that start with "key". Index 0 is the fallback.
		/// Example: with chests [a, b, c] where the user owns only b, i=2 fails, i=1 matches, and
		/// the result is "b". The caller appends "_icon" to get the sprite name.
		/// </summary>
		private string FindBestChest ()
		{
			string chestName = Game.instance.data.Chests[0].uid;

			for (int i = Game.instance.data.Chests.Count - 1; i > 0; i--)
            {
                var chest = Game.instance.user.FindInventoryItemByUid(Game.instance.data.Chests[i].uid);
				if (chest != null && !Game.instance.data.Chests[i].uid.StartsWith ("key")) {
					chestName = Game.instance.data.Chests [i].uid;
                    break;
				}
			}

			return chestName;
		}
	}
}
