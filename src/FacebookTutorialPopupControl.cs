/*
 * Popup offering rewards for inviting friends: invite swaps it for a search popup, while decline
 * and exit just close it. However it is destroyed, it clears the user's forced display of the
 * invitation rewards.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

namespace Bellanor
{
    public class FacebookTutorialPopupControl : Control
    {
        #region editor members
        public TextMeshProUGUI title;
        public TextMeshProUGUI topText;
        public TextMeshProUGUI bottomText;
        public TextMeshProUGUI firstRewardDesc;
        public TextMeshProUGUI secondRewardDesc;
        public ButtonController inviteButton;
        public ButtonController declineButton;
        public ButtonController exitButton;
        public CityFacebookSearchControl cityFacebookSearchPrefab;
        #endregion

        #region MonoBehaviour callbacks
        protected override void Start()
        {
            base.Start();

            title.text = Game.instance.text.GetText("facebook_invite_title");
            topText.text = Game.instance.text.GetText("social_recruit_a_friend2");
            bottomText.text = Game.instance.text.GetText("facebook_invite_description");
            firstRewardDesc.text = Game.instance.text.GetText("social_reward_1_desc");
            secondRewardDesc.text = Game.instance.text.GetText("social_reward_2_desc");

            inviteButton.text = Game.instance.text.GetText("invite");
            declineButton.text = Game.instance.text.GetText("not_now");

            inviteButton.onClick.AddListener(OnInvite);
            declineButton.onClick.AddListener(OnExit);
            exitButton.onClick.AddListener(OnExit);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            inviteButton.onClick.RemoveListener(OnInvite);
            declineButton.onClick.RemoveListener(OnExit);
            exitButton.onClick.RemoveListener(OnExit);

            // Reset on destroy so it applies whichever button closed the popup.
            Game.instance.user.ForceShowFacebookInvitationRewards = false;
        }
        #endregion

        #region jobs
        private void OnInvite()
        {
			// This popup is removed before the search popup is cloned and shown, so the two are
			// not open together.
			WindowManager.instance.RemovePopupWindow(this);

            // Clone of the search prefab, handed to the window manager as the new popup.
            var invitePopup = Clone<CityFacebookSearchControl>(cityFacebookSearchPrefab);
            WindowManager.instance.SetPopupWindow(invitePopup);
        }

        private void OnExit()
        {
			WindowManager.instance.RemovePopupWindow(this);
        }
        #endregion
    }
}
