/*
 * Shows one city member's card: action buttons, last activity, and stats read from the member's
 * achievement stats. The data setter moves change subscriptions from the old member to the new
 * one, and both those callbacks and the city member list's change event redraw the card through
 * UpdateUI. Visit, vote and kick each send a command through one shared ServerCommand. Voting
 * disables its button until the server responds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
    public class DetailShopkeeperCityMemberControl : ObjectControl
    {
        public ButtonController kickButton;
        public ButtonToggleController voteButton;
        public ButtonController visitButton;
        public TextMeshProUGUI lastActiveTitle;
        public TextMeshProUGUI lastActive;
        public TextMeshProUGUI networthTitle;
        public TextMeshProUGUI networth;
        public TextMeshProUGUI cityInvestmentTitle;
        public TextMeshProUGUI cityInvestment;
        public TextMeshProUGUI blueprintTitle;
        public TextMeshProUGUI blueprint;
        public TextMeshProUGUI itemSoldTitle;
        public TextMeshProUGUI itemSold;
        public TextMeshProUGUI itemCraftedTitle;
        public TextMeshProUGUI itemCrafted;
        public TextMeshProUGUI appealScoreTitle;
        public TextMeshProUGUI appealScore;
        public TextMeshProUGUI voteTitle;
        public TextMeshProUGUI vote;

        /// <summary>
        /// Shared by visit, vote and kick; OnVote attaches its response handler to this same
        /// object.
        /// </summary>
        private ServerCommand _command = new ServerCommand();
        public DetailShopkeeperCityMemberControl():base()
        {

        }

        public override object data
        {
            get
            {
                return base.data;
            }
            // Detaches from the old member before the base setter replaces it, so its later
            // changes no longer redraw this card.
            set
            {
                if(cityMember != null)
                {
                    cityMember.callbackContext.onChanges -= OnCityMemberChange;
                    cityMember.achievementStats.callbackContext.onChanges -= OnCityMemberChange;
                }
                base.data = value;

                // Listens to both the member and its achievement stats, so changes to either one
                // trigger a redraw.
                if (cityMember != null)
                {
                    cityMember.callbackContext.onChanges += OnCityMemberChange;
                    cityMember.achievementStats.callbackContext.onChanges += OnCityMemberChange;
                }
            }
        }

        /// <summary>
        /// Null when data is empty or holds some other type, and OnUpdateUI then draws nothing.
        /// </summary>
        private CityMember cityMember { get { return data as CityMember; } }

        protected override void Start()
        {
            base.Start();
            kickButton.onClick.AddListener(OnKick);
            visitButton.onClick.AddListener(OnVisit);
            voteButton.onClick.AddListener(OnVote);
            // Member list changes can alter who is mayor and how votes are counted, so they also
            // trigger a redraw.
            Game.instance.user.City.members.onChange += OnCityMemberChange;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            kickButton.onClick.RemoveListener(OnKick);
            visitButton.onClick.RemoveListener(OnVisit);
            voteButton.onClick.RemoveListener(OnVote);
            Game.instance.user.City.members.onChange -= OnCityMemberChange;
            // Setting data to null goes through the setter and removes the member subscriptions.
            data = null;
        }

        void OnCityMemberChange(object sender, CallbackArgs e)
        {
            UpdateUI();
        }

        /// <summary>
        /// Overload for the member list's onChange, whose argument type is CallbackArg instead of
        /// CallbackArgs.
        /// </summary>
        void OnCityMemberChange(object sender, CallbackArg e)
        {
            UpdateUI();
        }

        protected override void OnUpdateUI()
        {
            if(cityMember != null)
            {
                string mayorId = Game.instance.user.City.mayorId;
                // Kick appears only when the local user is mayor, the card is someone else, and
                // the member is not fake.
                kickButton.gameObject.SetActive(Game.instance.user.Id == mayorId
                    && cityMember.id != Game.instance.user.Id && !cityMember.isFake);
                visitButton.gameObject.SetActive(cityMember.id != Game.instance.user.Id);
                voteButton.gameObject.SetActive(!cityMember.isFake);
                // The toggle shows the local user's current vote, compared by member id.
                voteButton.isToggled = (string)Game.instance.user.vote == cityMember.id;

                kickButton.text = Game.instance.text.GetText("kick");
                voteButton.text = Game.instance.text.GetText("vote");
                visitButton.text = Game.instance.text.GetText("visit");
                lastActiveTitle.text = Game.instance.text.GetText("last_active_title");
                networthTitle.text = Game.instance.text.GetText("networth_title");
                cityInvestmentTitle.text = Game.instance.text.GetText("city_investments_title");
                blueprintTitle.text = Game.instance.text.GetText("blueprints_title");
                itemSoldTitle.text = Game.instance.text.GetText("items_sold_title");
                itemCraftedTitle.text = Game.instance.text.GetText("items_crafted_title");
                appealScoreTitle.text = Game.instance.text.GetText("appeal_score_title");
                voteTitle.text = Game.instance.text.GetText("vote_title");

                DateTime signin = Convert.ToDateTime(cityMember.signin).ToLocalTime();
                DateTime signout = Convert.ToDateTime(cityMember.signout).ToLocalTime();
                // A sign-in newer than the last sign-out counts as online; otherwise the text
                // shows the time since sign-out.
                if (signin > signout)
                    lastActive.text = Game.instance.text.GetText("online");
                else
                    lastActive.text = string.Format(Game.instance.text.GetText("timespan_ago"), Utils.FormatTimeSpan(DateTime.Now - signout));

                networth.text = Utils.abreviateNumber(cityMember.currentAchievementStats.gold, 1);
                cityInvestment.text = Utils.abreviateNumber(cityMember.currentAchievementStats.investor, 1);
                // Shows the total across the seven blueprint categories with comma grouping, not
                // abbreviated like the other stats.
                blueprint.text = Utils.FormatNumber(
                    cityMember.currentAchievementStats.blades
                    + cityMember.currentAchievementStats.sticks
                    + cityMember.currentAchievementStats.range
                    + cityMember.currentAchievementStats.tank
                    + cityMember.currentAchievementStats.spell
                    + cityMember.currentAchievementStats.rogue
                    + cityMember.currentAchievementStats.royals, ',');
                itemSold.text = Utils.abreviateNumber(cityMember.currentAchievementStats.trader, 1);
                itemCrafted.text = Utils.abreviateNumber(cityMember.currentAchievementStats.factory, 1);
                appealScore.text = Utils.abreviateNumber(cityMember.currentAchievementStats.appealScore, 1);
                // Fake members show "?" instead of a vote count.
                vote.text = cityMember.isFake ? "?" : Utils.FormatNumber(Game.instance.user.City.VoteCount(cityMember.id), ',');
            }
        }

        void OnVisit()
        {
            // Visiting yourself does nothing, which matches the visit button being hidden for your
            // own card.
            if (Game.instance.user.Id != cityMember.id)
            {
                View view = Game.instance.views.GetView<ViewDetail>();
                if (view != null)
                {
                    // Closes the detail and neighbours views before the visit request is sent.
                    view.ViewClose();
                }
                view = Game.instance.views.GetView<ViewNeighbours>();
                if (view != null)
                {
                    view.ViewClose();
                }

                _command.Send(new object[]
                {
                    "command", "VisitUser",
                    "playername", cityMember.playername
                });
            }
        }

        void OnVote()
        {
            // Clicks are blocked until OnVoted runs, so only one response handler is attached at a
            // time.
            _command.onServerResponseEvent += OnVoted;
            voteButton.interactable = false;
            if (!voteButton.isToggled)
            {
                _command.Send(new object[]
                {
                    "command", "VoteForMayor",
                    "memberId", cityMember.id
                });
            }
            else
            {
                // Unvoting is sent as a vote for the local user's own id.
                _command.Send(new object[]
                {
                    "command", "VoteForMayor",
                    "memberId", Game.instance.user.Id
                });
            }
        }
        void OnVoted()
        {
            // Removes the handler added in OnVote, so the next response from this shared command
            // does not run it again.
            _command.onServerResponseEvent -= OnVoted;
            voteButton.interactable = true;
        }
        void OnKick()
        {
            Analytics.LogEvent("Social:Invite:Accepted");

            _command.Send(new object[]
            {
                "command", "KickCityMember",
                "memberId", cityMember.id,
                "memberName", cityMember.name
            });

            // The detail view closes right after the kick is sent, without waiting for the
            // server's response.
            View view = Game.instance.views.GetView<ViewDetail>();
            if (view != null)
            {
                view.ViewClose();
            }
        }
    }
}
