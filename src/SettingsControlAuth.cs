/*
 * Shows one sign-in provider (Auth) as a connect/disconnect toggle in settings. SetAuth binds the
 * provider and must come before any click, because the handlers use _auth unchecked. A click flips
 * isConnected and then signs in and links, unlinks on the server, or asks to sign out through a
 * popup. OnSignInResult, OnLinkResult and OnServerUnLinkAccount finish those asynchronous paths.
 * Every path ends in UIUpdate, which recomputes isConnected from the preferred provider and
 * sign-in state, overriding the click's flip, and then UpdateButtons picks green or red visuals.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CrossConnect;
using TMPro;

namespace Bellanor
{
    public class SettingsControlAuth : Control
    {
        public ButtonController authToggleButton;
        public Image authImage;
        public TextMeshProUGUI authText;

        public Material redTextMaterial;
        public Material greenTextMaterial;

        public Sprite greenButtonSprite;
        public Sprite redButtonSprite;
        public SpriteState greenSpriteState;
        public SpriteState redSpriteState;

        Auth _auth;

        public bool isConnected
        {
            get;
            set;
        }

        bool isLinked
        {
            get
            {
				return false;
            }
        }

        protected override void Start()
        {
            base.Start();
            authToggleButton.onClick.AddListener(OnAuthToggle);
        }

        protected override void Shutdown()
        {
            authToggleButton.onClick.RemoveListener(OnAuthToggle);
            _auth = null;
            base.Shutdown();
        }

        public void SetAuth(Auth auth)
        {
            _auth = auth;
            gameObject.name = _auth.name;
            authText.text = _auth.GetDisplayName();
            authImage.sprite = _auth.GetIcon();
            UIUpdate();
        }

        void OnAuthToggle()
        {
            // After the flip, true means the user asked to connect and false means to disconnect.
            isConnected = !isConnected;

            if (isConnected)
            {
                if (_auth.linkable)
                {
                    if (!_auth.signedIn)
                    {
                        // Sign-in comes first and OnSignInResult links on success. Meanwhile the
                        // method falls through to UIUpdate, which shows the current state.
                        _auth.SignIn(false, OnSignInResult);
                    }
                    else
                    {
                        AuthManager.instance.Link(_auth, OnLinkResult);
                        // Returns without refreshing; OnLinkResult refreshes once the link
                        // finishes.
                        return;
                    }
                }
                else
                {
                    // A provider that cannot be linked cannot be connected from here, so the flip
                    // is undone.
                    isConnected = false;
                }
            }
            else
            {
                // handle it a bit differently if they are signed in with a linkable account
                if (_auth.signedIn && _auth.unlinkable)
                {
                    // The server unlink is used only when this provider is linked and the user
                    // still has a secure provider linked; otherwise the user is offered a full
                    // sign-out instead.
                    if (_auth.IsLinked(Game.instance.user) && AuthManager.instance.IsLinkedToSecureAuth(Game.instance.user))
                    {
                        AuthManager.instance.UnLink(_auth, OnServerUnLinkAccount);
                    }
                    else
                    {
                        PopupUtils.OkCancelPopupShow("Shop Heroes", string.Format(Game.instance.text.GetText("ask_game_signout", true, true, false), _auth.GetDisplayName()), () => {
                            AuthManager.instance.SignOut();
                        }, () => {
                            UIUpdate();
                        }, true, true, true, false);
                    }
                    return;
                }
                else
                {
                    // Restores the connected state so a cancelled or skipped sign-out leaves the
                    // toggle as it was.
                    isConnected = true;

                    // With cannotsignout set, no popup appears and the method just refreshes.
                    if (!_auth.cannotsignout)
                    {
                        PopupUtils.OkCancelPopupShow("Shop Heroes", string.Format(Game.instance.text.GetText("ask_game_signout", true, true, false), _auth.GetDisplayName()), () => {
                            AuthManager.instance.SignOut();
                        }, () => {
                            UIUpdate();
                        }, true, true, true, false);
                        return;
                    }
                }
            }

            UIUpdate();
        }

        void OnSignInResult()
        {
            if (_auth.signedIn)
            {
                AuthManager.instance.Link(_auth, OnLinkResult);
            }
            else
            {
                UIUpdate();
            }
        }

        void OnServerUnLinkAccount(Auth.UnlinkResult result)
        {
            if (result == Auth.UnlinkResult.Success)
            {
                if (_auth.signedIn)
                {
                    _auth.SignOut();
                }

                // After a successful unlink, the first other secure provider linked to the user
                // becomes the preferred one.
                foreach (Auth a in AuthManager.instance.Auths)
                {
                    if (a != _auth && a.secure && a.IsLinked(Game.instance.user))
                    {
                        AuthManager.instance.SetPreferedAuth(a);
                        break;
                    }
                }
            }

            UIUpdate();
        }

        void OnLinkResult(Auth.LinkResult result)
        {
            // Linked for any provider other than "facebook" also leads to the reboot prompt, so
            // the Linked branch below handles only that provider.
            if (result == Auth.LinkResult.Failed || (result == Auth.LinkResult.Linked && !_auth.name.Equals("facebook")))
            {
                PopupUtils.OkCancelPopupShow("Shop Heroes", Game.instance.text.GetText("account_need_reboot", true, true, false), () => {
                    AuthManager.instance.Relog(_auth);
                }, () => {
                    _auth.SignOut();
                    UIUpdate();
                }, true, true, true, false);
            }
            else if (result == Auth.LinkResult.CannotCreate)
            {
                PopupUtils.OkPopupShow("Shop Heroes", string.Format(Game.instance.text.GetText("account_link_cannot_create", true, true, false), _auth.GetDisplayName()), null, true, true, true, false, false, null, null, true);
                _auth.SignOut();
                UIUpdate();
            }
            else if (result == Auth.LinkResult.Linked)
            {
                PopupUtils.OkCancelPopupShow("Shop Heroes", Game.instance.text.GetText("account_link_sucess", true, true, false), () => {
                    AuthManager.instance.Relog(_auth);
                }, () => {
                    _auth.SignOut();
                    UIUpdate();
                }, true, true, true, false);
            }
            else
            {
                UIUpdate();
            }
        }

        public void UIUpdate()
        {
            if (_auth != null)
            {
                gameObject.SetActive(true);

                // ensure that unwanted auth are not connected
                if (AuthManager.instance.GetPreferedAuth().name == _auth.name && _auth.signedIn)
                {
                    isConnected = true;
                }
                else
                {
                    isConnected = false;
                }

                UpdateButtons();
            }
            else
            {
                // A row with no provider bound is hidden.
                gameObject.SetActive(false);
            }
        }

        void UpdateButtons()
        {

            // isLinked is false here, so the green state follows isConnected.
            if (isConnected || isLinked)
            {
                authToggleButton.buttonText.text = isLinked ? Game.instance.text.GetText("linked", true, true, false) : Game.instance.text.GetText("connected", true, true, false);
                authToggleButton.buttonText.fontSharedMaterial = greenTextMaterial;
                authToggleButton.button.image.sprite = greenButtonSprite;
                authToggleButton.spriteState = greenSpriteState;
            }
            else
            {
                authToggleButton.buttonText.text = Game.instance.text.GetText("disconnected", true, true, false);
                authToggleButton.buttonText.fontSharedMaterial = redTextMaterial;
                authToggleButton.button.image.sprite = redButtonSprite;
                authToggleButton.spriteState = redSpriteState;
            }

        }

    }
}
