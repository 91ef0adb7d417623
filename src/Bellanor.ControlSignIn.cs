/*
 * Runs the sign-in screen shown before play as a small state machine over Init, SignIn, ShowAuths
 * and PlayButton. UIUpdate redraws the panels from that state and from the preferred auth after
 * every change. The protected Initialize wires the buttons and, unless running inside one of the
 * web hosts checked on Bootstrap (an active debug console overrides this), clones one provider
 * button per listed auth. The public Initialize(bool) then either starts auto sign-in or shows the
 * play button. A successful sign-in enters SignIn, where Update runs a 1.5 second countdown on the
 * loading bar and then calls SignInAndPlay, which destroys this component once the preferred auth
 * is signed in.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

namespace Bellanor
{
    public class ControlSignIn : Control
    {
        /// <summary>
        /// Shown only in the PlayButton state; UIUpdate hides it in every other state.
        /// </summary>
        public RectTransform panelStart;
        public ButtonController buttonStart;
        public Button buttonAdvance;
        public RectTransform panelSetting;
        public ButtonController buttonSetting;
        public Image imageSetting;
        /// <summary>
        /// Parent of the cloned provider buttons; it is active only in the ShowAuths state.
        /// </summary>
        public RectTransform panelSettingSelectAuths;
        /// <summary>
        /// Hidden while the preferred auth is "device", so it only appears for a named provider.
        /// </summary>
        public RectTransform panelSettingCurrentAuth;
        public Image imageSettingCurrentAuth;
        public TextMeshProUGUI textSettingCurrentAuth;

        public ControlSignInAuth ControlSignInAuthButtonPrefabs;
        public Sprite spriteSignIn;
        public Sprite spriteSignOut;

        /// <summary>
        /// Fired from Shutdown with this control, after all listeners are removed, so a handler can
        /// still read showDevOption.
        /// </summary>
        public Action<ControlSignIn> onClose;

        /// <summary>
        /// Counts presses of the advance button and never resets. For example, five presses
        /// followed by Start set _advanceEnable, and two more presses bring the count to 7 and open
        /// the dev option. Because the count only grows, Start must be pressed at exactly 5 for the
        /// sequence to arm.
        /// </summary>
        int _advanceClickCount = 0;
        bool _advanceEnable = false;

        /// <summary>
        /// Set true only by the "dev" provider button or by the advance-button sequence, in both
        /// cases right before OnExit.
        /// </summary>
        public bool showDevOption
        {
            get; private set;
        }

        enum State
        {
            Init,
            SignIn,
            ShowAuths,
            PlayButton,
        }

        /// <summary>
        /// Seconds spent in the SignIn state before SignInAndPlay is called.
        /// </summary>
        const float _autoSignTime = 1.5f;
        float _autoSignInTimer;
        /// <summary>
        /// Starts at Init, the first enum value, until Initialize(bool) or a click changes it; in
        /// Init both the start and provider panels stay hidden.
        /// </summary>
        State _state;


        /// <summary>
        /// UIUpdate at the end reads the preferred auth's name, so AuthManager must already have a
        /// preferred auth when this runs.
        /// </summary>
        protected override void Initialize()
        {
            showDevOption = false;

            buttonStart.onClick.AddListener(OnStartButton);
            buttonStart.text = Game.instance.text.GetText("play");
            buttonAdvance.onClick.AddListener(OnAdvanceButton);

            // && binds tighter than ||, so this reads as "outside all listed hosts, or debug
            // console active"; the settings listener and provider buttons are both skipped
            // otherwise.
            if(!Bootstrap.insideFacebookCanvas && !Bootstrap.insideKongregate &&
                !Bootstrap.insideMiniclip && !Bootstrap.insideU77 && !Bootstrap.insideArmorGames || DebugConsole.Activated)
            {
                buttonSetting.onClick.AddListener(OnSettingClick);

                foreach(var auth in AuthManager.instance.Auths)
                {
                    // Debug providers are offered only while the debug console is active.
                    if(auth.isdebug  && !DebugConsole.Activated)
                        continue;

                    // "device" is the fallback the code returns to, so it gets no button of its
                    // own.
                    if(auth.name == "device")
                        continue;

                    var button = Clone(ControlSignInAuthButtonPrefabs);
                    button.SetParent(panelSettingSelectAuths);
                    button.SetAuth(auth);
                    // Paired with the -= in Shutdown; clicks reach OnAuthClick with the button's
                    // bound auth.
                    button.OnClick += OnAuthClick;
                }
            }

            UIUpdate();
        }

        protected override void Shutdown()
        {
            buttonStart.onClick.RemoveListener(OnStartButton);
            buttonSetting.onClick.RemoveListener(OnSettingClick);
            buttonAdvance.onClick.RemoveListener(OnAdvanceButton);

            // Finds the provider buttons again by type instead of keeping a list of the clones.
            var authButtonArray = gameObject.GetComponentsInChildren<ControlSignInAuth>();
            foreach(ControlSignInAuth authButton in authButtonArray)
            {
                authButton.OnClick -= OnAuthClick;
            }

            onClose.Fire(this);
        }


        /// <summary>
        /// Chooses the entry path: auto sign-in, or straight to the play button with no provider
        /// attempt.
        /// </summary>
        public void Initialize(bool autoSignin)
        {
            if(autoSignin)
            {
                AutoSignin();
            }
            else
            {
                _state = State.PlayButton;
                UIUpdate();
            }
        }

        /// <summary>
        /// If the preferred auth is not yet signed in, it tries a sign-in first and continues in
        /// DoAutoSignin from the callback. DoAutoSignin checks signedIn again, so both outcomes are
        /// handled there.
        /// </summary>
        void AutoSignin()
        {
            //check if Current signed
            if(AuthManager.instance.GetPreferedAuth().signedIn)
            {
                DoAutoSignin();
            }
            else
            {
                AuthManager.instance.GetPreferedAuth().SignIn(false, () =>
                {
                    DoAutoSignin();
                });
            }
        }

        /// <summary>
        /// On success it enters SignIn, resets the countdown and progress bar, and shows
        /// "signin_using" filled with the provider's display name, or a plain "signin..." for
        /// device. On failure it drops to PlayButton and makes "device" the preferred auth.
        /// </summary>
        void DoAutoSignin()
        {
            //check if Current signed
            if(AuthManager.instance.GetPreferedAuth().signedIn)
            {
                _state = State.SignIn;
                _autoSignInTimer = 0;

                Bootstrap.instance.SetLoadingProgress(0);
                if(AuthManager.instance.GetPreferedAuth().name != "device")
                    Bootstrap.instance.SetProgressText(string.Format(Game.instance.text.GetText("signin_using"), AuthManager.instance.GetPreferedAuth().GetDisplayName()));
                else
                    Bootstrap.instance.SetProgressText(Game.instance.text.GetText("signin") + "...");
            }
            else
            {
                _state = State.PlayButton;
                AuthManager.instance.SetPreferedAuth("device");
            }

            UIUpdate();
        }


        /// <summary>
        /// Clears the bar and its text and leaves the SignIn state, which stops the countdown in
        /// Update.
        /// </summary>
        public void StopAutoSignin()
        {
            Bootstrap.instance.SetLoadingProgress(0);
            Bootstrap.instance.SetProgressText(string.Empty);
            _state = State.PlayButton;
            UIUpdate();
        }

        /// <summary>
        /// Progress is timer / 1.5 / 5, so it climbs from 0 toward 0.2; after 0.75 s it shows 0.1.
        /// </summary>
        public void Update()
        {
            if(_state == State.SignIn)
            {
                _autoSignInTimer += Time.deltaTime;
                if(_autoSignInTimer > _autoSignTime)
                {
                    // The state changes before SignInAndPlay so this branch cannot run again on
                    // later frames.
                    _state = State.PlayButton;
                    UIUpdate();
                    SignInAndPlay();
                }
                else
                {
                    Bootstrap.instance.SetLoadingProgress(_autoSignInTimer / _autoSignTime / 5);
                }
            }
        }

        void OnExit()
        {
            // Destroys only this component, not its GameObject.
            Destroy(this);
        }

        /// <summary>
        /// Always cancels a running countdown. At exactly five advance presses it arms the dev
        /// sequence instead of restarting sign-in.
        /// </summary>
        void OnStartButton()
        {
            StopAutoSignin();

            if(_advanceClickCount == 5)
                _advanceEnable = true;
            else
            {
                AutoSignin();
            }
        }

        /// <summary>
        /// With no preferred auth it falls through to the settings handler. A signed-in auth exits
        /// at once; otherwise it tries a sign-in and finishes in OnUserSignIn.
        /// </summary>
        void SignInAndPlay()
        {
            //check if Current signed
            if(AuthManager.instance.GetPreferedAuth() != null)
            {
                if (AuthManager.instance.GetPreferedAuth().signedIn)
                    OnExit();
                else
                    AuthManager.instance.GetPreferedAuth().SignIn(false, OnUserSignIn);
            }
            else
            {
                OnSettingClick();
            }
        }

        /// <summary>
        /// If the sign-in did not succeed, it falls back to "device" and redraws, keeping the
        /// current state.
        /// </summary>
        void OnUserSignIn()
        {
            if(AuthManager.instance.GetPreferedAuth() != null && AuthManager.instance.GetPreferedAuth().signedIn)
                OnExit();
            else
            {
                AuthManager.instance.SetPreferedAuth("device");
                UIUpdate();
            }
        }

        /// <summary>
        /// The message is the localized "signout_confirm" line, then the provider's display name,
        /// plus the account name when signed in.
        /// </summary>
        void ShowSignOutConfirmation(Action confirm, Action cancel)
        {
            Auth auth = AuthManager.instance.GetPreferedAuth();
            string title, message;

            if(auth.signedIn)
                message = string.Format("{0}\n{1} - {2}",Game.instance.text.GetText("signout_confirm"),auth.GetDisplayName(), auth.authUser);
            else
                message = string.Format("{0}\n{1}",Game.instance.text.GetText("signout_confirm"),auth.GetDisplayName());

            title = "Shop Heroes";

            PopupUtils.OkCancelPopupShow(title, message, confirm, cancel, true, true, true);
        }

        /// <summary>
        /// The "dev" provider skips sign-in entirely and exits with showDevOption set. Any other
        /// provider becomes preferred only once it is signed in; a failed attempt changes nothing
        /// and the list stays open.
        /// </summary>
        void OnAuthClick(Auth auth)
        {
            if( auth.name == "dev" )
            {
                showDevOption = true;
                OnExit();
                return;
            }

            if(auth.signedIn)
            {
                AuthManager.instance.SetPreferedAuth(auth);
                AutoSignin();
            }
            else
            {
                auth.SignIn(false, () =>
                {
                    if(auth.signedIn)
                    {
                        AuthManager.instance.SetPreferedAuth(auth);
                        AutoSignin();
                    }
                });
            }
        }

        void ShowAuths()
        {
            _state = State.ShowAuths;
            UIUpdate();
        }

        void ShowPlay()
        {
            _state = State.PlayButton;
            UIUpdate();
        }

        /// <summary>
        /// "device" has nothing to sign out, so it goes straight to the provider list. Any other
        /// provider asks for confirmation, and cancelling leaves the state as it was.
        /// </summary>
        void AskSignOut()
        {
            Auth currentAuth = AuthManager.instance.GetPreferedAuth();

            //device Sign default
            if(currentAuth.name == "device")
            {
                ShowAuths();
            }
            else
            {
                ShowSignOutConfirmation(() => {
                    // Reads the preferred auth again when confirmed, rather than using currentAuth
                    // captured earlier.
                    AuthManager.instance.GetPreferedAuth().SignOut();
                    AuthManager.instance.SetPreferedAuth(AuthManager.instance.GetAuth("device"));
                    ShowAuths();
                },() => {

                });
            }
        }

        /// <summary>
        /// Works as a toggle: from SignIn it stops the countdown and then asks to sign out, from
        /// ShowAuths it returns to the play button, and in Init it does nothing.
        /// </summary>
        void OnSettingClick()
        {
            switch(_state)
            {
                case State.SignIn:
                    StopAutoSignin();
                    AskSignOut();
                    break;
                case State.ShowAuths:
                    ShowPlay();
                    break;
                case State.PlayButton:
                    AskSignOut();
                    break;
            }
        }

        void OnAdvanceButton()
        {
            _advanceClickCount++;
            // Only reaches 7 with _advanceEnable set if Start was pressed at exactly five presses.
            if(_advanceClickCount == 7 && _advanceEnable)
            {
                showDevOption = true;
                OnExit();
            }
        }

        /// <summary>
        /// First it draws the current-provider badge and the sign-in or sign-out sprite from the
        /// preferred auth, which must not be null. Then it sets panel visibility for the current
        /// state.
        /// </summary>
        void UIUpdate()
        {
            Auth currentAuth = AuthManager.instance.GetPreferedAuth();

            if(currentAuth.name == "device")
            {
                panelSettingCurrentAuth.gameObject.SetActive(false);
                imageSetting.sprite = spriteSignIn;
            }
            else
            {
                panelSettingCurrentAuth.gameObject.SetActive(true);
                imageSetting.sprite = spriteSignOut;
                imageSettingCurrentAuth.sprite = currentAuth.GetIcon();
                if(currentAuth.signedIn)
                {
                    textSettingCurrentAuth.text = currentAuth.authUser;
                }
                else
                {
                    textSettingCurrentAuth.text = string.Empty;
                }
            }

            switch(_state)
            {
                case State.Init:
                    panelStart.gameObject.SetActive(false);
                    panelSettingSelectAuths.gameObject.SetActive(false);
                    break;
                case State.SignIn:
                    panelStart.gameObject.SetActive(false);
                    panelSettingSelectAuths.gameObject.SetActive(false);
                    break;
                case State.ShowAuths:
                    panelStart.gameObject.SetActive(false);
                    // The panel is activated before the search below, because
                    // GetComponentsInChildren skips inactive objects by default.
                    panelSettingSelectAuths.gameObject.SetActive(true);
                    foreach(var i in gameObject.GetComponentsInChildren<ControlSignInAuth>())
                    {
                        i.UIUpdate();
                    }

                    break;
                case State.PlayButton:
                    panelStart.gameObject.SetActive(true);
                    panelSettingSelectAuths.gameObject.SetActive(false);
                    break;
            }
        }

    }
}
