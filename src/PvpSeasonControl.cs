/*
 * Season popup that shows the season prizes, a live countdown to the season end and a list of top
 * players. Start wires the buttons, sets the end time to the start of next month in UTC and fills
 * the static texts. It then subscribes to the ranks event and requests the ranks from the server.
 * Each reply rebuilds the list rows, and Update rewrites the countdown every frame. Selecting a
 * row fetches that player's details into a popup detail view, and OnDestroy removes the button,
 * server and list subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Bellanor;
using UnityEngine.Events;


namespace Bellanor
{
    using TMPro;

	public class PvpSeasonControl : Control
	{
        public TextMeshProUGUI title;
		public TextMeshProUGUI seasonDescription;
		public TextMeshProUGUI prizesDescription;
		public TextMeshProUGUI gemsPrize;
		public TextMeshProUGUI iconPrize;
		public TextMeshProUGUI gemsAmount;
		public TextMeshProUGUI seasonEndText;
		public TextMeshProUGUI topPlayersText;

		public ButtonController rewardsButton;
        public ButtonController okButton;
        public ButtonController exitButton;

        public ListView topPlayers;


        public PvpSeasonRankingControl seasonRankingPrefab;
        private DateTime _nextReset;
        private string _endFormat;

	    /// <summary>
	    /// Tracks the user-info request, so selections made while isInCall is true do not send
	    /// another one.
	    /// </summary>
	    private ServerCommand _requireUserInfoCommand = new ServerCommand();

        protected override void Start()
        {
            base.Start();

            this.rewardsButton.onClick.AddListener(OnInfo);
            this.okButton.onClick.AddListener(OnExit);
            this.exitButton.onClick.AddListener(OnExit);
            // AddMonths rolls the year over, e.g. any day in December gives 1 January 00:00 UTC of
            // the next year.
            this._nextReset = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(1);
            // The outer Format fills the localized sentence, and the inner {0} stays in the string
            // for Update to fill with the remaining time.
            this._endFormat = string.Format(Game.instance.text.GetText("season_end_time"), "<sprite=0> <font=\"Trans800 SDF\" material=Trans800 Gold Outline Black Underlay>{0}</font>");

            // The static texts are set before the request, so the popup is filled while the list
            // is still loading.
            this.UpdateUI();

            // Subscribes before sending, so the reply has a handler when it comes back.
            Game.instance.serverEventDispatcher.AddListener<GetPvPRanksEvent>(OnGetRankings, NetworkEventDispatcher.Priority.Normal);
            Game.instance.ServerSend("command", "GetPvPRanks");

            this.topPlayers.onObjectSelected += OnSelectedPlayer;
        }

        protected override void OnDestroy()
        {
            this.rewardsButton.onClick.RemoveListener(OnInfo);
            this.okButton.onClick.RemoveListener(OnExit);
            this.exitButton.onClick.RemoveListener(OnExit);
            Game.instance.serverEventDispatcher.RemoveListener<GetPvPRanksEvent>(OnGetRankings);
            this.topPlayers.onObjectSelected -= OnSelectedPlayer;
            base.OnDestroy();
        }


		private void OnGetRankings(object sender, NetworkEventDispatcher.EventArgs e)
		{
			GetPvPRanksEvent evt = e.evt as GetPvPRanksEvent;	

			List<object> usersList = new List<object>();

			for (int index = 0; index < evt.users.Count; index++)
			{
				Dictionary<string, object> member = evt.users[index] as Dictionary<string, object>;

                // The rank is the position in the reply plus one rather than a server value, and
                // the level field fills the honor slot of the row model; level must arrive as a
                // boxed long.
                PvpSeasonRankingControl.TopPlayerData player = new PvpSeasonRankingControl.TopPlayerData(member["id"] as string, member["name"] as string, member["playername"] as string, index + 1, (long)member["level"], member["city"] as string, (index % 2) == 1);
                usersList.Add(player);
            }
            this.topPlayers.SwapData(usersList);        

		}


		private void Update()
		{
			// Recomputes the remaining time every frame from the end time fixed in Start.
			this.seasonEndText.text = string.Format(this._endFormat, Utils.FormatTimeSpan(this._nextReset - DateTime.UtcNow));
		}

		private void UpdateUI()
		{
            this.title.text = Game.instance.text.GetText("new_season_title");
			this.seasonDescription.text = Game.instance.text.GetText("new_season_description");
            this.prizesDescription.text = string.Format(Game.instance.text.GetText("season_top_rewards"), Game.instance.data.Constants.pvpTotalRewardedRanks);
			// The grand prize text and the gem amount below both read the gems of entry 1 in the
			// season rewards table.
			this.gemsPrize.text = string.Format(Game.instance.text.GetText("season_grand_prize"), Utils.abreviateNumber(Game.instance.data.pvPSeasonRewards2[1].gems));
			this.iconPrize.text = Game.instance.text.GetText("season_prize_badges");
			this.topPlayersText.text = Game.instance.text.GetText("season_last_top");
			this.gemsAmount.text = string.Format("x{0}", Utils.abreviateNumber(Game.instance.data.pvPSeasonRewards2[1].gems));


            this.rewardsButton.text = Game.instance.text.GetText("bulk_rewards");
            this.okButton.text = Game.instance.text.GetText("got_it");
		}

		

        private void OnExit()
        {
            WindowManager.instance.RemovePopupWindow(this);
        }

        private void OnInfo()
		{
			var rewards = Clone<PvpSeasonRewardsControl>(WindowManager.instance.PopupsControls.pvpSeasonRewardsPrefab);
			WindowManager.instance.SetPopupWindow(rewards);
		}

        // Display other player info if clicked on top list
        private void OnSelectedPlayer()
        {
            if(this.topPlayers.SelectedObject != null )
            {
                PvpSeasonRankingControl.TopPlayerData player = this.topPlayers.SelectedObject as PvpSeasonRankingControl.TopPlayerData;
                if(player != null)
                {
                    OnRequireUserInfo(player.playername);
                }
            }
        }

        #region InfoUser
        private void OnRequireUserInfo(string playername)
        {
            // Ignores selections while a request is in flight or when the name is empty.
            if (!this._requireUserInfoCommand.isInCall && !string.IsNullOrEmpty(playername))
            {
                // The listener is one-shot, because OnUserInfoEvent removes it on the first reply.
                Game.instance.serverEventDispatcher.AddListener<GetUserInfoEvent>(OnUserInfoEvent);
                this._requireUserInfoCommand.Send("command", "GetUserInfo", "playername", playername.ToLower());
            }
        }

        private void OnUserInfoEvent(object sender, NetworkEventDispatcher.EventArgs e)
        {
            Game.instance.serverEventDispatcher.RemoveListener<GetUserInfoEvent>(OnUserInfoEvent);

            GetUserInfoEvent evt = e.evt as GetUserInfoEvent;

            // An empty id means no player came back, and nothing opens.
            if (!string.IsNullOrEmpty(evt.id))
            {
                WorldMember user = new WorldMember();


                user.id = evt.id;
                user.UpdateFrom(evt.data);

                var detailView = Game.instance.views.ViewCreate<ViewDetail>();

                detailView.isPopup = true;
                // The fetched member goes in the view's shopkeeper slot before the view is shown.
                detailView.shopkeeper = user;

                detailView.ViewShow();
            }
        }

        #endregion  
    }
}
