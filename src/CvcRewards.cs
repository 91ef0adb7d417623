/*
 * Window for one cvc event with three tabs: rewards, participants and leaderboards, plus alert
 * badges. SetCvcInfo must be called to bind an event. It resets the window to the rewards tab and
 * passes the event to the active tab before activating it. The badges come from the rank cached in
 * gameCookie by the leaderboards tab, the event's unclaimed rewards and the player's claimed flag.
 * The prizes button opens a popup, and confirming it sends CvcClaimLeaderboardPrizes; when the
 * response arrives, both leaderboard prize badges are hidden.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class CvcRewards : Control 
	{
		public ButtonToggleController leaderboardsTab;
		public CvcLeaderboardsTabControl leaderboardsControl;
		public Image rewardsAlert;
		public Image rewardsAlertLeaderboardPrizes;
		public Image rewardsAlertLeaderboardTab;
		public ButtonToggleController rewardsTab;
		public CvcRewardsTabControl rewardsControl;
		public ButtonToggleController participantsTab;
		public CvcParticipantsTabControl participantsControl;
		public ImageLoader buildingImage;
		public TextMeshProUGUI buildingName;

		public ButtonController prizesButton;
		public CvcLeaderboardPrizesControl leaderboardPrizesPrefab;

		private CvcInfo _cvcInfo;
		private ServerCommand _command = new ServerCommand();
		public ButtonsToggleController toggles;

		/// <summary>
		/// A static hook: every live window subscribes in Awake and unsubscribes in OnDestroy, so
		/// invoking it shows or hides rewardsAlert on all of them.
		/// </summary>
		public static System.Action<bool> OnRewardClaimed;

		protected override void Awake()
		{
			base.Awake();

			// Each subscription made here is removed again in OnDestroy.
			Game.instance.user.City.cvc.onChange += OnCvcChange;
			toggles.OnChange += OnToggleChange;

			prizesButton.onClick.AddListener(OnPrizesButton);

			OnRewardClaimed += SetRewardImage;

			// The cached rank is read again whenever any rankings response arrives.
			Game.instance.serverEventDispatcher.AddListener<GetCvcTopRankingsEvent>(OnGetCvcTopRankingsEvent, NetworkEventDispatcher.Priority.Normal);

			rewardsAlert.gameObject.SetActive(false);
			prizesButton.interactable = true;

			rewardsAlertLeaderboardPrizes.gameObject.SetActive(false);
			rewardsAlertLeaderboardTab.gameObject.SetActive(false);

			CvcControl.OnBackPressed += OnBackPressed;
		}

		private void Start()
		{
			
		}

		/// <summary>
		/// Going back through CvcControl hides all three tab controls.
		/// </summary>
		private void OnBackPressed()
		{
			leaderboardsControl.gameObject.SetActive(false);
			rewardsControl.gameObject.SetActive(false);
			participantsControl.gameObject.SetActive(false);
		}

		private void OnGetCvcTopRankingsEvent(object sender, NetworkEventDispatcher.EventArgs e)
		{
			UpdateUI();
		}

		private void OnCvcChange(object sender, CallbackArg e)
		{
			UpdateUI();
		}

		private void OnToggleChange()
		{
			// Each tab receives data before SetActive, because enabling the leaderboards tab
			// immediately reads cInfo.cvcData.uid.
			if (leaderboardsTab.isToggled)
				leaderboardsControl.data = _cvcInfo;
			leaderboardsControl.gameObject.SetActive(leaderboardsTab.isToggled);
			// The prizes button is only shown together with the leaderboards tab.
			prizesButton.gameObject.SetActive(leaderboardsTab.isToggled);
			if (rewardsTab.isToggled)
				rewardsControl.data = _cvcInfo;
			rewardsControl.gameObject.SetActive(rewardsTab.isToggled);
			if (participantsTab.isToggled)
				participantsControl.data = _cvcInfo;
			participantsControl.gameObject.SetActive(participantsTab.isToggled);
		}

		public void SetCvcInfo(CvcInfo cvcInfo)
		{
			_cvcInfo = cvcInfo;

			// The event uid serves both as the text key for the title and as the image name.
			buildingName.text = Utils.FormatTitle(Game.instance.text.GetText(_cvcInfo.cvcData.uid), false);
			buildingImage.LoadAsync(_cvcInfo.cvcData.uid);

			UpdateUI();

			// Reset selects the rewards tab, and OnToggleChange then applies that selection to the
			// tab controls.
			Reset();
			OnToggleChange();
		}
				
		private void Reset()
		{
			rewardsTab.isToggled = true;
			participantsTab.isToggled = false;
			leaderboardsTab.isToggled = false;
		}

		private void OnEnable()
		{
			
		}

		private void UpdateUI()
		{
			if (_cvcInfo == null)
			{
				return;
			}

			// Returning when the city has no matching event leaves the existing badges unchanged.
			prizesButton.interactable = true;

			CvcBuilding cvc = Game.instance.user.City.cvc.SingleOrDefault(x => x.uid == _cvcInfo.cvcData.uid);
			if (cvc == null)
			{
				return;
			}
			// member is null when the player is not in the event, and that case suppresses the
			// prize badge.
			CvcMember member = cvc.members.SingleOrDefault(x => x.id == Game.instance.user.Id);

			// This uses the same per-event key that CvcLeaderboardsTabControl writes after each
			// rankings reply.
			Dictionary<string, object> city = Game.instance.gameCookie.GetDictionary("cvcMyRank"+ _cvcInfo.cvcData.uid);

			if (city != null && city.Count > 0)
			{
				long index = (long)city["rank"];

				// The last leaderboardRewards entry gives the lowest rank that wins a prize.
				// Because && short-circuits, it is indexed only after the event has ended and the
				// player is ranked, so the list must not be empty at that point. For example, with
				// a last rank of 10, a cached rank of 7 shows the badge and 12 does not.
				bool showPrizesNotification = _cvcInfo.isEnded && index > -1
											 && index <= _cvcInfo.cvcData.leaderboardRewards[_cvcInfo.cvcData.leaderboardRewards.Count - 1].rank
											 && member != null && !member.hasClaimedLeaderboardPrizes;

				rewardsAlertLeaderboardPrizes.gameObject.SetActive(showPrizesNotification);
				// The general rewards badge follows cvc.hasUnclaimedRewards, but only while a
				// cached rank exists.
				rewardsAlert.gameObject.SetActive(cvc.hasUnclaimedRewards);

				rewardsAlertLeaderboardTab.gameObject.SetActive(showPrizesNotification);

			}
			else
			{
				// With no cached rank, all three badges are hidden.
				rewardsAlertLeaderboardPrizes.gameObject.SetActive(false);
				rewardsAlert.gameObject.SetActive(false);
				rewardsAlertLeaderboardTab.gameObject.SetActive(false);
			}

		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Game.instance.user.City.cvc.onChange -= OnCvcChange;

			toggles.OnChange -= OnToggleChange;

			OnRewardClaimed -= SetRewardImage;

			CvcControl.OnBackPressed -= OnBackPressed;

			prizesButton.onClick.RemoveListener(OnPrizesButton);

			// The response handler is only added on Confirm, so it is removed here instead of in
			// Awake's counterpart.
			_command.onServerResponseEvent -= OnRewardClaimedResponse;

			Game.instance.serverEventDispatcher.RemoveListener<GetCvcTopRankingsEvent>(OnGetCvcTopRankingsEvent);
		}

		private void OnPrizesButton()
		{
			// A new popup is cloned from the prefab on every click.
			CvcLeaderboardPrizesControl c = Control.Clone(leaderboardPrizesPrefab);
			c.CInfo = _cvcInfo;
			c.callback += (result) =>
			{
				switch(result)
				{
					case CvcLeaderboardPrizesControl.DialogResult.Confirm:
						// The claim is sent only on Confirm. The handler only hides the two prize
						// badges, so running it more than once has the same effect.
						_command.Send("command", "CvcClaimLeaderboardPrizes","uid", _cvcInfo.cvcData.uid);
						_command.onServerResponseEvent += OnRewardClaimedResponse;
						break;
				}
				// The popup is closed for every result, not only Confirm.
				WindowManager.instance.RemovePopupWindow(null);
			};

			WindowManager.instance.SetPopupWindow(c);
		}

		private void OnRewardClaimedResponse()
		{
			rewardsAlertLeaderboardPrizes.gameObject.SetActive(false);
			rewardsAlertLeaderboardTab.gameObject.SetActive(false);
		}

		public void SetRewardImage(bool enable)
		{
			rewardsAlert.gameObject.SetActive(enable);
		}
	}
}
