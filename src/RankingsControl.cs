/*
 * Full-screen leaderboard that pages through one of three server rankings, ten rows at a time.
 * Start clones ten RankingControl rows and requests the richest ranking. Each request sends the
 * ranking key, the current rank and the nearby flag, and OnRankingsEvent fills the rows from the
 * reply and sets the paging buttons. Clicking a row requests that player's info through a one-shot
 * listener and opens a detail view. The static isCurrentlyActive flag is true while an instance is
 * alive.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Bellanor
{
	public class RankingsControl : Control
	{
		public static bool isCurrentlyActive;

		public ButtonController exitButton;
		public ButtonController prevButton;
		public ButtonController nextButton;
		public ButtonToggleController goldButton;
		public ButtonToggleController itemsButton;
		public ButtonToggleController cityButton;
		public ButtonController topButton;
		public TMPro.TextMeshProUGUI topTitle;
		public TMPro.TextMeshProUGUI topTitleDescription;

		public RankingControl rankingCtrlPrefab;
		public RectTransform content;

		List<RankingControl> _rankingControls;
		/// <summary>
		/// Rank sent with the next request. It is 0 right after a ranking is chosen, then taken
		/// from the first row of each reply.
		/// </summary>
		long _currentRank;

		ServerCommand _requireUserInfoCommand = new ServerCommand();
		string _currentRanking = "Rankings:Users:Richest";

		/// <summary>
		/// Serves as both the row count and the page size. OnRankingsEvent reads row index 9, which
		/// matches a value of 10.
		/// </summary>
		static int STEP = 10;

		protected override void Start()
		{
			base.Start();

			topTitle.text = Game.instance.text.GetText("rankings", true);

			isCurrentlyActive = true;

			Game.instance.serverEventDispatcher.AddListener<GetRankingsEvent>(OnRankingsEvent, NetworkEventDispatcher.Priority.Normal);

			exitButton.onClick.AddListener(OnExit);
			prevButton.onClick.AddListener(OnPrev);
			nextButton.onClick.AddListener(OnNext);
			topButton.onClick.AddListener(OnTop);
			goldButton.onClick.AddListener(OnRichest);
			itemsButton.onClick.AddListener(OnTrader);
			cityButton.onClick.AddListener(OnNetworth);

			_rankingControls = new List<RankingControl>();
			for (int i = 0; i < STEP; ++i)
			{
				RankingControl rc = Clone<RankingControl>(rankingCtrlPrefab);
				rc.SetParent(content);
				rc.requireUserInfo += OnRequireUserInfo;
				_rankingControls.Add(rc);
			}

			OnRichest();

			Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen, null);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			isCurrentlyActive = false;

			Game.instance.serverEventDispatcher.RemoveListener<GetRankingsEvent>(OnRankingsEvent);

			foreach (RankingControl rc in _rankingControls)
			{
				rc.requireUserInfo -= OnRequireUserInfo;
			}

			exitButton.onClick.RemoveListener(OnExit);
			prevButton.onClick.RemoveListener(OnPrev);
			nextButton.onClick.RemoveListener(OnNext);
			topButton.onClick.RemoveListener(OnTop);
			goldButton.onClick.RemoveListener(OnRichest);
			itemsButton.onClick.RemoveListener(OnTrader);
			cityButton.onClick.RemoveListener(OnNetworth);
		}

		void OnRankingsEvent(object sender, NetworkEventDispatcher.EventArgs e)
		{
			GetRankingsEvent rankingsEvent = e.evt as GetRankingsEvent;

			if (rankingsEvent.ranks != null)
			{
				for (int i = 0; i < _rankingControls.Count; ++i)
				{
					RankingControl rc = _rankingControls[i];

					// Rows beyond the returned list are blanked with rank 0.
					if (rankingsEvent.ranks.Count > i)
					{
						Dictionary<string, object> data = rankingsEvent.ranks[i] as Dictionary<string, object>;
						// Names are treated as cities only for the networth ranking.
						rc.Refresh((long)data["rank"], (string)data["name"], (long)data["score"], _currentRanking == "Rankings:Cities:Networth");

						if (i == 0)
						{
							_currentRank = (long)data["rank"];
						}
					}
					else
					{
						rc.Refresh(0, string.Empty, 0, false);
					}
				}

				// Previous and top are disabled on the page starting at rank 1. Next is enabled
				// only when the last row is filled, that is, when a full page came back.
				prevButton.interactable = _currentRank != 1;
				topButton.interactable = _currentRank != 1;
				nextButton.interactable = !string.IsNullOrEmpty(_rankingControls[9].fullname);
 			}
		}

		void OnUserInfoEvent(object sender, NetworkEventDispatcher.EventArgs e)
		{
			// Removed on the first reply, so each request is handled once. The paging buttons are
			// re-enabled whatever the result.
			Game.instance.serverEventDispatcher.RemoveListener<GetUserInfoEvent>(OnUserInfoEvent);

			prevButton.interactable = true;
			nextButton.interactable = true;
			topButton.interactable = true;

			GetUserInfoEvent evt = e.evt as GetUserInfoEvent;

			// An empty id opens nothing. Otherwise a CityMember marked isFake is built from the
			// reply and shown in a ViewDetail.
			if (string.IsNullOrEmpty(evt.id) == false)
			{
				CityMember cm = new CityMember();
				cm.isFake = true;
				cm.UpdateFrom(evt.data);

				ViewDetail detailView = Game.instance.views.ViewCreate<ViewDetail>();

				detailView.shopkeeper = cm;
				detailView.ViewShow();
			}
		}

		void Refresh()
		{
			// Paging stays disabled until OnRankingsEvent handles the reply.
			prevButton.interactable = false;
			nextButton.interactable = false;
			topButton.interactable = false;

			Game.instance.ServerSend("command", "GetRankings",
				"ranking", _currentRanking,
				"rank", _currentRank,
				"nearby", true);
		}

		void OnRequireUserInfo(string playername)
		{
			// Ignored while a call is pending, for an empty name, or when the lowercased name
			// equals the stored player name.
			if (_requireUserInfoCommand.isInCall == false && 
				string.IsNullOrEmpty(playername) == false && 
				Game.instance.user.PlayerName.value != playername.ToLower())
			{
				prevButton.interactable = false;
				nextButton.interactable = false;
				topButton.interactable = false;

				Game.instance.serverEventDispatcher.AddListener<GetUserInfoEvent>(OnUserInfoEvent, NetworkEventDispatcher.Priority.Normal);
				_requireUserInfoCommand.Send("command", "GetUserInfo",
					"playername", playername.ToLower());
			}
		}

		void OnExit()
		{
			WindowManager.instance.RemoveCurrentFullScreenWindow();
		}

		void OnPrev()
		{
			// Clamped at 1 through a float Max. For example, rank 5 gives Max(-5, 1) = 1.
			_currentRank = (long)UnityEngine.Mathf.Max(_currentRank - STEP, 1);
			Refresh();
		}

		void OnNext()
		{
			_currentRank += STEP;
			Refresh();
		}

		public void OnTop()
		{
			_currentRank = 1;
			Refresh();
		}

		public void OnRichest()
		{
            topTitleDescription.text = Game.instance.text.GetText("ranking_richest", true);
			// Resetting to 0 makes the first request for a newly chosen ranking carry no page
			// position from the previous ranking.
			_currentRank = 0;
			_currentRanking = "Rankings:Users:Richest";
			Refresh();
		}

		public void OnTrader()
		{
            topTitleDescription.text = Game.instance.text.GetText("ranking_trader", true);
			_currentRank = 0;
			_currentRanking = "Rankings:Users:Trader";
			Refresh();
		}

		public void OnNetworth()
		{
            topTitleDescription.text = Game.instance.text.GetText("ranking_networth", true);
			_currentRank = 0;
			_currentRanking = "Rankings:Cities:Networth";

			Refresh();
		}
	}
}
