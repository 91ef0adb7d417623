/*
 * Owns the available login methods and runs authentication or linking through one of them at a
 * time. Init starts the Facebook SDK; when the SDK calls back, the manager builds the method list,
 * chooses the fallback method and fires the init callback. AutoAuthentication picks the method
 * named in the cookie, or the fallback, runs it and makes it current. Link runs a method's linking
 * and shows a result popup; on any result except Cancelled, it makes that method current and saves
 * it as the default. _executingAuthentication marks work in flight, and the assertions use it to
 * reject overlapping calls.
 */
namespace Bellanor
{
    using UnityEngine;
    using System.Collections.Generic;

    public class AuthenticationManager : MonoBehaviour
    {
        public const string COOKIE_CURRENT_TYPE = "loginTypeName";

        /// <summary>
        /// Set in Awake and cleared in Shutdown.
        /// </summary>
        public static AuthenticationManager instance { get; private set; }

        public bool initialized { get; private set; }
        public bool facebookEnable { get; private set; }
        public bool insideFacebookCanvas { get; private set; }

        public TextInputPopupControl textInputPrefab;
        public FacebookLinkPopupControl FacebookLinkPopupControlPrefab;
        public DevLinkPopupControl DevLinkPopupControlPrefab;

        private Authentication _defaultAuthentication;
        private Authentication _currentAuthentication;
        /// <summary>
        /// Non-null only while an authentication or a link is running; authenticationInProgress is
        /// derived from it.
        /// </summary>
        private Authentication _executingAuthentication;

        private System.Action _onInitComplete;

        public Authentication currentAuthentication { get { return _currentAuthentication; } }
        public bool authenticationInProgress { get { return _executingAuthentication != null; } }

        private System.Action<Authentication> _authenticationCallback;
        private System.Action<Authentication.LinkResult> _userAuthenticationCallback;

        /// <summary>
        /// Carries the result from OnExecuteLink to OnLinkOkPopupDialog, because the popup callback
        /// takes no argument.
        /// </summary>
        private Authentication.LinkResult _lastLinkResult;

        private List<Authentication> _authentications = new List<Authentication>();


        public void Awake()
        {
            instance = this;
        }
        public void Shutdown()
        {
            instance = null;
        }

        public void Init(System.Action onInitComplete)
        {
            Debug.Assert(initialized == false);
            Debug.Assert(_onInitComplete == null);

            _onInitComplete = onInitComplete;

            // OnInitComplete is reached only through this SDK callback, so initialized stays false
            // until FB.Init calls back.
            FB.Init(OnFacebookInitComplete, OnFacebookHideUnity, null);
        }

        private void OnFacebookInitComplete()
        {
            // If the SDK did not finish initializing, Init still completes, but Facebook is left
            // out of the method list.
            facebookEnable = FB.IsInitialized;

            OnInitComplete();
        }
        private void OnFacebookHideUnity(bool isGameShown)
        {
        }

        private void OnInitComplete()
        {
            _authentications = new List<Authentication>();

            if (insideFacebookCanvas)
            {
                Debug.Assert(facebookEnable);

                _defaultAuthentication = new AuthenticationFacebook();
                _authentications.Add(_defaultAuthentication);
            }
            else
            {
                AuthenticationDev dev = new AuthenticationDev();
                _authentications.Add(dev);

                AuthenticationDevice auth = new AuthenticationDevice();
                _authentications.Add(auth);

                if (facebookEnable == true)
                {
                    AuthenticationFacebook authenticationFacebook = new AuthenticationFacebook();
                    _authentications.Add(authenticationFacebook);

                    // An existing Facebook session on the device becomes current and is written to
                    // the cookie, so the next AutoAuthentication selects it.
                    if (authenticationFacebook.IsDeviceLogged() == true)
                    {
                        _currentAuthentication = authenticationFacebook;

                        SetDefault(authenticationFacebook);
                    }
                }

                // Outside the canvas, the device method is always the fallback, even when Facebook
                // was made current above.
                _defaultAuthentication = auth;
            }

            initialized = true;

            // The callback is cleared after it is invoked, and Init asserts that it is null.
            _onInitComplete.Invoke();
            _onInitComplete = null;
        }

        public T Get<T>() where T : Authentication
        {
            foreach (var auth in _authentications)
            {
                // This is an exact type match, so a subclass of T is never returned.
                if (auth.GetType() == typeof(T))
                    return auth as T;
            }

            return null;
        }

        private Authentication GetAuthentication(string loginTypeName)
        {
            foreach (var authentication in _authentications)
            {
                // The match is on name, which is the same string stored under COOKIE_CURRENT_TYPE;
                // an unknown or empty name gives null.
                if (authentication.name == loginTypeName)
                    return authentication;
            }

            return null;
        }

        public void SaveCurrentAuthenticationAsDefault()
        {
            if (_currentAuthentication != null)
            {
                SetDefault(_currentAuthentication);
            }
        }

        public void SetDefault(Authentication authentication)
        {
            if (authentication != null)
            {
                // The type name is written first, then the method saves its own keys, then the
                // cookie is flushed once for both.
                Game.instance.gameCookie.SetString(COOKIE_CURRENT_TYPE, authentication.name);
                authentication.Save();
                Game.instance.gameCookie.Flush();
            }
        }

        public void AutoAuthentication(System.Action<Authentication> callback)
        {
            // For example, a cookie holding "dev" selects AuthenticationDev, while an empty or
            // unrecognised value falls back to _defaultAuthentication.
            string loginTypeName = Game.instance.gameCookie.GetString(COOKIE_CURRENT_TYPE, string.Empty);

            var authentication = GetAuthentication(loginTypeName);

            if (authentication != null)
                InternalAuthentication(authentication, callback);
            else
                InternalAuthentication(_defaultAuthentication, callback);
        }

        private void InternalAuthentication(Authentication authentication, System.Action<Authentication> callback)
        {
            Debug.Assert(_authenticationCallback == null);
            Debug.Assert(authenticationInProgress == false);

            _authenticationCallback = callback;

            // Switching to a different method drops the previous current one; re-running the same
            // method keeps it current while it executes.
            if (_currentAuthentication != null && _currentAuthentication != authentication)
            {
                _currentAuthentication = null;
            }

            _executingAuthentication = authentication;
            _executingAuthentication.ExecuteAuthentication(OnExecuteAuthentication);
        }

        private void OnExecuteAuthentication()
        {
            // The executed method becomes current whatever its outcome, so callers have to check
            // its state for Success or Failed.
            _currentAuthentication = _executingAuthentication;
            _executingAuthentication = null;

            // Cleared before the callback is invoked, so the callback may start another
            // authentication without tripping the assertion.
            var callback = _authenticationCallback;
            _authenticationCallback = null;
            callback(_currentAuthentication);
        }

        //Linking
        public void Link(string authenticationName, System.Action<Authentication.LinkResult> userAuthenticationCallback = null, bool forceLink = false)
        {
            Debug.Assert(authenticationInProgress == false);

            _userAuthenticationCallback = userAuthenticationCallback;

            Authentication authentication = GetAuthentication(authenticationName);

            // authenticationInProgress stays true from here until OnLinkOkPopupDialog clears the
            // field.
            _executingAuthentication = authentication;
            _executingAuthentication.Link(OnExecuteLink, forceLink);
        }

        public void Logout()
        {
            Debug.Assert(authenticationInProgress == false);

            if (_currentAuthentication != null)
                _currentAuthentication.Logout();

            // The manager falls back to the default method and writes it to the cookie, so the
            // next AutoAuthentication starts with it.
            _currentAuthentication = _defaultAuthentication;
            SaveCurrentAuthenticationAsDefault();

            Game.instance.GotoLoginScreen();
        }

        public void OnExecuteLink(Authentication.LinkResult result)
        {
            _lastLinkResult = result;

            // Linked and Success show the same account_link_sucess text, and Failed shows
            // account_need_reboot. Cancelled skips the popup and finishes at once.
            switch (result)
            {
                case Authentication.LinkResult.Linked:
                    OKPopupControl.ShowDialog(Game.instance.text.GetText("account_link_sucess", true), OnLinkOkPopupDialog, true);
                    break;
                case Authentication.LinkResult.Success:
                    OKPopupControl.ShowDialog(Game.instance.text.GetText("account_link_sucess", true), OnLinkOkPopupDialog, true);
                    break;
                case Authentication.LinkResult.Failed:
                    OKPopupControl.ShowDialog(Game.instance.text.GetText("account_need_reboot", true), OnLinkOkPopupDialog, true);
                    break;
                default:
                    OnLinkOkPopupDialog();
                    break;
            }
        }

        private void OnLinkOkPopupDialog()
        {
            Authentication authentication = _executingAuthentication;
            _executingAuthentication = null;

            // Cancelled leaves the current method unchanged. Every other result, Failed included,
            // makes the linked method current and saves it as the default.
            if (_lastLinkResult != Authentication.LinkResult.Cancelled)
            {
                _currentAuthentication = authentication;
                SetDefault(authentication);

                if (_lastLinkResult == Authentication.LinkResult.Failed)
                {
                    // Relog is called only after the new default has been saved.
                    Game.instance.Relog();
                }
            }

            // The optional user callback runs last, with the same result.
            if (_userAuthenticationCallback != null)
                _userAuthenticationCallback(_lastLinkResult);
        }
    }
}
