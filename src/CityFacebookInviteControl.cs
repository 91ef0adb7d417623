/*
 * Popup for inviting someone to the player's city, either by typing a member name that is sent to
 * the server or by searching Facebook friends. SetAuth has to run before Start, because Start
 * reads the stored auth's signedIn flag to label the Facebook side. SetAuth is also where
 * onSignedIn gets subscribed, and that handler later relabels the same texts. When the server
 * reports a successful invite through a CityActionEvent, all windows are destroyed. The Facebook
 * button opens CityFacebookSearchControl as a popup, or the settings view when not signed in.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class CityFacebookInviteControl : Control
    {
        public TextMeshProUGUI topTitle;
        public ButtonController exitButton;

        // Left Side
        public TextMeshProUGUI leftText;
        public TextMeshProUGUI leftTextTwo;
        public InputFieldController inputField;
        public Text inputPlaceholder;
        public ButtonController inviteButton;

        // Right Side
        public TextMeshProUGUI rightText;
        public ButtonController facebookSearchButton;

        public CityFacebookSearchControl searchPrefab;

        private Auth _facebookAuth;

        private bool _isUp;

        public void SetAuth(Auth fbAuth)
        {
            // The auth is cast to AuthFacebook to reach onSignedIn, so the object passed must be
            // of that type.
            _facebookAuth = fbAuth;
            (_facebookAuth as AuthFacebook).onSignedIn += OnSignedIn;
        }

        protected override void Start()
        {
            base.Start();

            exitButton.onClick.AddListener(OnExit);

            topTitle.text = Game.instance.text.GetText("invite_a_friend");

            leftText.text = Game.instance.text.GetText("invite_need_id");
            leftTextTwo.text = Game.instance.text.GetText("invite_need_id");

            inviteButton.text = Game.instance.text.GetText("invite");
            inviteButton.onClick.AddListener(OnInvite);

            // Input is capped at 26 characters with no character validation.
            inputField.characterLimit = 26;
            inputField.characterValidation = InputField.CharacterValidation.None;
            inputField.hideInput = true;
            inputField.onSelect += OnSelectInputField;
            inputField.onDeselect += OnDeselectInputField;
            inputPlaceholder.text = Game.instance.text.GetText("invite_ask_friend_name");

            rightText.text = _facebookAuth.signedIn ? Game.instance.text.GetText("connect_with_facebook") : Game.instance.text.GetText("link_with_facebook");
            facebookSearchButton.text = _facebookAuth.signedIn ? Game.instance.text.GetText("search") : Game.instance.text.GetText("link");
            facebookSearchButton.onClick.AddListener(OnFacebookSearch);

            Game.instance.serverEventDispatcher.AddListener<CityActionEvent>(OnCityActionEvent);
        }

        protected override void OnDestroy()
        {
            inputField.onSelect -= OnSelectInputField;
            inputField.onDeselect -= OnDeselectInputField;

            (_facebookAuth as AuthFacebook).onSignedIn -= OnSignedIn;

            facebookSearchButton.onClick.RemoveListener(OnFacebookSearch);
            Game.instance.serverEventDispatcher.RemoveListener<CityActionEvent>(OnCityActionEvent);

            base.OnDestroy();
        }

        private void OnInvite()
        {
            // The typed name is lowercased before being sent as memberName to the InviteCityMember
            // command.
            Game.instance.ServerSend("command", "InviteCityMember", "memberName", inputField.text.ToLower());
        }

        private void OnCityActionEvent(object sender, NetworkEventDispatcher.EventArgs e)
        {
            var cityActionEvt = e.evt as CityActionEvent;

            // Other city action messages are ignored; only CITY_INVITE_SUCCESS closes every
            // window.
            if (cityActionEvt.msg == CityActionEvent.CITY_INVITE_SUCCESS)
            {
                WindowManager.instance.DestroyAll();
            }
        }

        private void OnFacebookSearch()
        {
            if (_facebookAuth.signedIn)
            {
                var searchControl = Clone(searchPrefab, false);
                WindowManager.instance.SetPopupWindow(searchControl);
            }
            else
            {
                var viewSettings = Game.instance.views.ViewCreate<ViewSettings>();
                viewSettings.ViewShow();
                // When not signed in, the settings view is opened with its connection options tab
                // selected so the player can link Facebook there.
                viewSettings.settingsControl.tabsToggleController.selected = viewSettings.settingsControl.connectionOptionsTabButton;
            }
        }

        private void OnSignedIn()
        {
            rightText.text = _facebookAuth.signedIn ? Game.instance.text.GetText("connect_with_facebook") : Game.instance.text.GetText("link_with_facebook");
            facebookSearchButton.text = _facebookAuth.signedIn ? Game.instance.text.GetText("search") : Game.instance.text.GetText("link");
        }

        private void OnSelectInputField()
        {
            // _isUp makes the shift happen once: selecting twice without a deselect raises the
            // popup by 180 units, not 360, and deselect lowers it only if it was raised.
            if (!_isUp)
            {
               _isUp = true;
               transform.localPosition += new Vector3(0, 180.0f, 0);
            }
        }

        private void OnDeselectInputField()
        {
            if (_isUp)
            {
                _isUp = false;
                transform.localPosition -= new Vector3(0, 180.0f, 0);
            }
        }

        private void OnExit()
        {
            WindowManager.instance.RemovePopupWindow();
        }
    }
}
