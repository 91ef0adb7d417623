/*
 * Shows the PvP top-rankings list and the user's own rank, both filled from one server reply.
 * Start subscribes to the rankings event and then sends the request. OnGetRankings turns each raw
 * dictionary into a row model, writes the rank label and stores the rank on the user. Selecting a
 * row asks the server for that player's info, and the reply opens a detail view as a popup.
 */
using Bellanor;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class PvpLeaderboardControl : Control
    {
        public ListView topPlayers;

        public TextMeshProUGUI myRank;


        /// <summary>
        /// Tracks the user-info request, so selections made while isInCall is true do not send
        /// another one.
        /// </summary>
        private ServerCommand _requireUserInfoCommand = new ServerCommand();

        protected override void Start()
        {
            base.Start();
            // Subscribes before sending, so the reply has a handler when it comes back.
            Game.instance.serverEventDispatcher.AddListener<GetPvpTopRankingsEvent>(OnGetRankings, NetworkEventDispatcher.Priority.Normal);
            Game.instance.ServerSend("command", "PvpGetTopRankings");

            topPlayers.onObjectSelected += OnSelectedPlayer;
        }

        protected override void OnDestroy()
        {
            Game.instance.serverEventDispatcher.RemoveListener<GetPvpTopRankingsEvent>(OnGetRankings);
            topPlayers.onObjectSelected -= OnSelectedPlayer;
            base.OnDestroy();
        }

        private void OnGetRankings(object sender, NetworkEventDispatcher.EventArgs e)
        {
            GetPvpTopRankingsEvent evt = e.evt as GetPvpTopRankingsEvent;
            List<object> topUsersList = new List<object>();

            for (int index = 0; index < evt.topUsers.Count; index++)
            {
                // Each entry must be a string-keyed dictionary, and rank and score are unboxed as
                // long, so those numbers must arrive as boxed longs.
                Dictionary<string, object> member = evt.topUsers[index] as Dictionary<string, object>;

                // actually it doesn't mather the ID but let's keep the API intact just in case
                PvpSeasonRankingControl.TopPlayerData player = new PvpSeasonRankingControl.TopPlayerData(string.Empty, member["name"] as string, member["playername"] as string, (long)member["rank"], (long)member["score"], member["city"] as string, (index % 2) == 1);
                // isOdd alternates with the index, so zero-based rows 1, 3, 5 get the odd styling.
                topUsersList.Add(player);
            }


            topPlayers.SwapData(topUsersList);
            // A negative rank means the user is unranked and shows the "no rank" text instead of a
            // number.
            int rank = Convert.ToInt32(evt.user["rank"]);

            if (rank < 0)
            {
                this.myRank.text = Game.instance.data.GetText("no") + " " + Game.instance.data.GetText("rank");
            }
            else
            {
                this.myRank.text = string.Format(Game.instance.data.GetText("rank") + " {0}.", rank);
            }

            // The rank is stored on the user even when it is negative.
            Game.instance.user.currentPvPRank = rank;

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
            if(topPlayers.SelectedObject != null )
            {
                PvpSeasonRankingControl.TopPlayerData player = topPlayers.SelectedObject as PvpSeasonRankingControl.TopPlayerData;
                if(player != null)
                {
                    OnRequireUserInfo(player.playername);
                }
            }
        }

        #region InfoUser
        private void OnRequireUserInfo(string playername)
        {
            if (!this._requireUserInfoCommand.isInCall && !string.IsNullOrEmpty(playername))
            {
                // The listener is one-shot, because OnUserInfoEvent removes it on the first
                // GetUserInfoEvent.
                Game.instance.serverEventDispatcher.AddListener<GetUserInfoEvent>(OnUserInfoEvent);
                // The player name is sent in lower case.
                this._requireUserInfoCommand.Send("command", "GetUserInfo", "playername", playername.ToLower());
            }
        }

        private void OnUserInfoEvent(object sender, NetworkEventDispatcher.EventArgs e)
        {
            Game.instance.serverEventDispatcher.RemoveListener<GetUserInfoEvent>(OnUserInfoEvent);

            GetUserInfoEvent evt = e.evt as GetUserInfoEvent;

            // An empty id means no player came back, and no view opens.
            if (!string.IsNullOrEmpty(evt.id))
            {
                WorldMember user = new WorldMember();


                user.id = evt.id;
                user.UpdateFrom(evt.data);

                // The fetched member is put in the detail view's shopkeeper slot and shown as a
                // popup.
                var detailView = Game.instance.views.ViewCreate<ViewDetail>();
                detailView.isPopup = true;
                detailView.shopkeeper = user;
                detailView.ViewShow();
            }
        }

        #endregion  

    }
}
