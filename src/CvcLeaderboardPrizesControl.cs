/*
 * Shows the leaderboard prize tiers for one cvc entry, plus the player's own rank and prizes, and
 * reports the player's choice through callback. Setting CInfo to a different value rebuilds the
 * view. The cvc change event registered in Start also rebuilds it, so CInfo must be assigned
 * before either can run. The player's rank is read from a game cookie, while the claim button also
 * checks the building's member entry for an earlier claim. Close, claim and destruction each
 * answer through callback with Confirm or Cancel.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace Bellanor
{
    public class CvcLeaderboardPrizesControl : Control
    {
        #region public members
        public enum DialogResult { Confirm, Cancel }
        public Action<DialogResult> callback { get; set; }
        #endregion

        #region editor members
        public TextMeshProUGUI topTitle;
        public TextMeshProUGUI myRank;
        public TextMeshProUGUI rankText;
        public ButtonController claimButton;
        public ButtonController closeButton;
        public ListView listView;
        public RectTransform control;
        public CvcPrizesRewardItemControl prizePrefab;
        #endregion

        #region private members
        private CvcInfo _cInfo;
        #endregion

        #region public properties
        /// <summary>
        /// The setter skips UpdateUI when the same instance is assigned again.
        /// </summary>
        public CvcInfo CInfo { get { return _cInfo; } set { if (_cInfo != value) { _cInfo = value; UpdateUI(); } } }
        #endregion

        #region MonoBehavior callbacks

        protected override void Start()
        {
            base.Start();

            Game.instance.user.City.cvc.onChange += OnCvcChange;
            claimButton.onClick.AddListener(OnClaim);
            closeButton.onClick.AddListener(OnClose);
        }

        #endregion

        #region jobs

        private void OnCvcChange(object sender, CallbackArg e)
        {
            UpdateUI();
        }

        private void UpdateUI()
        {
            listView.DeleteAll();

            // Despite its name, this holds the rank of the previous tier, so each row gets its own
            // rank and the one before it; tiers ranked 1, 3 and 10 give rows (1, 0), (3, 1) and
            // (10, 3).
            var myScore = 0;
            foreach (var reward in CInfo.cvcData.leaderboardRewards)
            {
                listView.AddItem(new CvcLeaderboardPrizesItemControl.PrizeData(reward.rank, myScore, reward.rewards));

                myScore = reward.rank;
            }

            // Old prize icons are removed before the early return below, so a missing building
            // leaves the prize area empty.
            foreach (Transform child in control.transform)
            {
                Destroy(child.gameObject);
            }

            var building = Game.instance.user.City.cvc.SingleOrDefault(x => x.uid == CInfo.cvcData.uid);
            if (building == null)
            {
                return;
            }
            var cityMember = building.members.SingleOrDefault(x => x.id == Game.instance.user.Id);
            // The cookie dictionary is keyed per cvc uid and holds the rank as a long under
            // "rank"; a rank of -1 hides both rank labels.
            var result = Game.instance.gameCookie.GetDictionary("cvcMyRank" + CInfo.cvcData.uid);
            if (result != null && result.Count > 0)
            {
                var rank = (long)result["rank"];
                if (rank == -1)
                {
                    myRank.gameObject.SetActive(false);
                    rankText.gameObject.SetActive(false);
                }
                else
                {
                    myRank.gameObject.SetActive(true);
                    rankText.gameObject.SetActive(true);
                    var claim = CInfo.cvcData.GetRewardForRank((int)rank);
                    if (claim != null)
                    {
                        foreach (var reward in claim.rewards)
                        {
                            var control = Clone<CvcPrizesRewardItemControl>(prizePrefab);
                            control.transform.SetParent(this.control);
                            control.transform.localScale = Vector3.one;
                            control.data = new CvcPrizesRewardItemControl.Info(reward);
                        }
                    }
                }

                // Claiming needs an ended event, a rank from 0 up to the rank of the last
                // leaderboard tier, and a member entry that has not yet claimed; with no cookie
                // rank the button's state is left as it was.
                var buttonAvailable = CInfo.isEnded && rank > -1 && rank <= CInfo.cvcData.leaderboardRewards[CInfo.cvcData.leaderboardRewards.Count - 1].rank && cityMember != null && !cityMember.hasClaimedLeaderboardPrizes;
                claimButton.interactable = buttonAvailable;

                this.myRank.text = rank.ToString();
            }
            else
            {
                myRank.gameObject.SetActive(false);
                rankText.gameObject.SetActive(false);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            claimButton.onClick.RemoveListener(OnClaim);
            closeButton.onClick.RemoveListener(OnClose);
            Game.instance.user.City.cvc.onChange -= OnCvcChange;

            Utils.Fire(callback, DialogResult.Cancel);
        }

        /// <summary>
        /// Confirms when the event has ended and the member entry is missing or unclaimed;
        /// otherwise it shows an error message and cancels.
        /// </summary>
        private void OnClaim()
        {
            var building = CInfo.city.cvc.SingleOrDefault(x => x.uid == CInfo.cvcData.uid);
            var cityMember = building.members.SingleOrDefault(x => x.id == Game.instance.user.Id);
            if (CInfo.isEnded && (cityMember == null || !cityMember.hasClaimedLeaderboardPrizes))
            {
                Utils.Fire(callback, DialogResult.Confirm);
                // Cleared so the Cancel fired from OnDestroy is not delivered to a callback that
                // already got its answer.
                callback = null;
            }
            else
            {
                Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("warning_missing_gold_module"), InfoPanel.MessageType.Error);
                Utils.Fire(callback, DialogResult.Cancel);
                callback = null;
            }
        }

        private void OnClose()
        {
            Utils.Fire(callback, DialogResult.Cancel);
            callback = null;
        }

        #endregion
    }
}
