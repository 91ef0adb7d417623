/*
 * Signs a player in through the Facebook SDK, then reads the profile name and locale, collects
 * pending app requests and reports the outcome through a one-shot callback. SendServerLogin then
 * sends the SDK access token to the game server, along with an inviter taken from those requests.
 * Link runs a separate chain: confirmation dialog, SDK login, name lookup, a LinkAccount server
 * command, then a LinkResult. Each asynchronous chain parks its caller's continuation in a single
 * field that is cleared before it is invoked. The social region opens request dialogs and relays
 * chosen recipients to the server.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Facebook;
using MiniJSON;

namespace Bellanor
{
	public class AuthenticationFacebook : Authentication
	{
		public const string TYPE_NAME = "facebook";

		/// <summary>
		/// One command object serves both the Authorize and LinkAccount requests; each response
		/// handler unsubscribes itself before reading the response event.
		/// </summary>
		ServerCommand _command = new ServerCommand();

		/// <summary>
		/// Name from the last successful "me" lookup or from a completed link response; shown in
		/// the link dialogs and in ToString.
		/// </summary>
		string facebookName;
		/// <summary>
		/// One-shot completion slot for ExecuteAuthentication, set on entry and emptied by
		/// ExecuteDone.
		/// </summary>
		System.Action _resultCallback;
		bool _forceLink;
		string _linkFacebookName;
		/// <summary>
		/// Ids of pending app requests read during authentication; deleted on the graph once a
		/// login that carried invitationRequestBy is answered with a SignInEvent.
		/// </summary>
		List<string> invitationRequests = new List<string>();
		/// <summary>
		/// Data payload of the last app request whose payload was not null or "{}"; sent to the
		/// server as the inviter.
		/// </summary>
		string invitationRequestBy;
		System.Action<LinkResult>  _linkResultCallback;
		/// <summary>
		/// Holds the caller's continuation while the SDK login dialog is open.
		/// </summary>
		FacebookDelegate _facebookLoginCallback;

		public override string name
		{
			get { return TYPE_NAME; }
		}
		public string FacebookName
		{
			get { return facebookName; }
		}

		/// <summary>
		/// The slot is copied and cleared before the call, so the callback may start
		/// ExecuteAuthentication again without failing its empty-slot assertion.
		/// </summary>
		void ExecuteDone()
		{
			Debug.Assert(_resultCallback != null);
			System.Action callback = _resultCallback;
			_resultCallback = null;
			callback();
		}
		
		public override void Save()
		{
		}
		
		public override void Load()
		{
		}

		public override bool IsDeviceLogged()
		{
			return FB.IsInitialized && FB.IsLoggedIn;
		}

		public override void Logout()
		{
			if(FB.IsLoggedIn)
				FB.Logout();
		}

		/// <summary>
		/// A session that is already logged in skips the login dialog and goes straight to the
		/// profile request. When Facebook is disabled, the callback fires synchronously with
		/// Failed; otherwise completion comes later through ExecuteDone.
		/// </summary>
		public override void ExecuteAuthentication(System.Action resultCallback)
		{
			Debug.Assert(_resultCallback == null);
			_resultCallback = resultCallback;
			if(AuthenticationManager.instance.facebookEnable)
			{
				state = AuthenticationState.InProgress;
                if(FB.IsLoggedIn)
                    FB.API("me", HttpMethod.GET, UpdateFacebookInfoCallback);
                else
				    CallFacebookLogin(FacebookLoginCallback);
			}
			else
			{
				state = AuthenticationState.Failed;
				ExecuteDone();
			}
		}
		
		/// <summary>
		/// The result argument is ignored; the outcome is judged only by FB.IsLoggedIn.
		/// </summary>
		void FacebookLoginCallback(FBResult result)
		{
            if(FB.IsLoggedIn)
                FB.API("me", HttpMethod.GET, UpdateFacebookInfoCallback);
            else
            {
                state = AuthenticationState.Failed;
                ExecuteDone();
            }
		}
		
		/// <summary>
		/// On an error or a reply without "name", the session is logged out before failing, so the
		/// next ExecuteAuthentication takes the login-dialog branch.
		/// </summary>
		void UpdateFacebookInfoCallback(FBResult result)
		{
            if (result.Error == null)
            {
                var dico = Json.Deserialize(result.Text) as Dictionary<string, object>;
                if (dico != null && dico.ContainsKey("name"))
                {
                    facebookName = dico["name"] as string;
                    if (dico.ContainsKey("locale"))
                    {
                        // Only French and English locales switch the language, using the
                        // two-letter prefix: "fr_CA" gives "fr", while "de_DE" leaves the language
                        // unchanged.
                        var locale = dico["locale"] as string;
                        if (locale.StartsWith("fr_") || locale.StartsWith("en_"))
                            Game.instance.ChangeLanguage(locale.Substring(0, 2), false, false);
                    }
                    // Authentication is not reported until the app request list has been read.
                    FB.API("me/apprequests?", HttpMethod.GET, UpdateFacebookAppRequest);
                }
                else
                {
                    FB.Logout();
                    state = AuthenticationState.Failed;
                    ExecuteDone();
                }
            }
            else
            {
                FB.Logout();
                state = AuthenticationState.Failed;
                ExecuteDone();
            }
        }
        
        /// <summary>
        /// Success is reported whatever this request returns; an error or empty text only leaves
        /// the invitation data unchanged.
        /// </summary>
        void UpdateFacebookAppRequest(FBResult result)
        {
            if(result.Error == null && !string.IsNullOrEmpty(result.Text))
            {
                var dico = Json.Deserialize(result.Text) as Dictionary<string, object>;
                var data = dico.ContainsKey("data") ? dico["data"] as List<object> : null;
                if(data != null)
                {
                    // Every request id is appended. invitationRequestBy ends with the payload of
                    // the last request in the list that carries a real one.
                    foreach(var d in data)
                    {
                        var dInvit = d as Dictionary<string, object>;
                        invitationRequests.Add(dInvit["id"] as string);
                        var from = dInvit["data"] as string;
                        if(from != null && from != "{}")
                            invitationRequestBy = dInvit["data"] as string;
                    }
                }
            }
            state = AuthenticationState.Success;
            ExecuteDone();
        }
		
		/// <summary>
		/// Parameters alternate key then value. The token is the SDK session's token obtained
		/// during ExecuteAuthentication.
		/// </summary>
		public override void SendServerLogin()
		{
			var paramList = new List<object>();
			paramList.Add("command");
			paramList.Add("Authorize");
			paramList.Add("authType");
			paramList.Add(TYPE_NAME);
			paramList.Add("token");
			paramList.Add(FB.AccessToken);
			paramList.Add("deviceId");
            paramList.Add(AuthenticationDevice.GetDeviceId());
			paramList.Add("version");
			paramList.Add(Bootstrap.instance.buildSettings.GetVersion());
            // The response handler is attached only when an inviter is sent, because its job is
            // clearing the invitations that login consumed.
            if(invitationRequestBy != null)
            {
                _command.onServerResponseEvent += OnAuthorizeResult;
                paramList.Add("invitationRequestBy");
                paramList.Add(invitationRequestBy);
            }
			_command.Send(paramList.ToArray());
		}

        /// <summary>
        /// A SignInEvent in the response means the server accepted the login. The stored requests
        /// are then deleted and the inviter cleared, so a later SendServerLogin sends no inviter.
        /// </summary>
        void OnAuthorizeResult()
        {
            _command.onServerResponseEvent -= OnAuthorizeResult;
            var ev = _command.GetResponseEvent<SignInEvent>();
            if(ev != null)
            {
                foreach(string ids in invitationRequests)
                    FB.API("/"+ids, HttpMethod.DELETE, DeleteRequestCallback);
                    
                invitationRequests.Clear();
                invitationRequestBy = null;
            }
        }

        /// <summary>
        /// A failed deletion only trips a debug assertion; the ids have already been removed from
        /// the list.
        /// </summary>
        void DeleteRequestCallback(FBResult result)
        {
            Debug.Assert(result.Error == null, "Error to delete a facebook app request");
        }

		/// <summary>
		/// Same copy-then-clear hand-off as ExecuteDone, for the link flow.
		/// </summary>
		public void LinkDone(LinkResult result)
		{
			System.Action<LinkResult> callback = _linkResultCallback;
			_linkResultCallback = null;
			callback(result);
		}
		
		/// <summary>
		/// There are three dialog variants. If this is the current authentication, the dialog
		/// offers linking a different account. If the SDK is logged in under another
		/// authentication, it offers linking the current name. Otherwise it asks to connect.
		/// Accepting always leads to an SDK login; declining reports Cancelled.
		/// </summary>
		public override void Link(System.Action<LinkResult> resultCallback, bool forceLink)
		{
			_forceLink = forceLink;
			_linkResultCallback = resultCallback;
			if(AuthenticationManager.instance.currentAuthentication == this)
			{
				FacebookLinkPopupControl.ShowDialog(Game.instance.text.GetText("connected") + "\n" + facebookName,
				                            Game.instance.text.GetText("facebook_link_another"),
				                            delegate(FacebookLinkPopupControl ctrl){
					if(ctrl.accepted)
					{
                        // Logging out first means the login that follows starts without the
                        // current session.
                        if (FB.IsLoggedIn)
                            FB.Logout();
						CallFacebookLogin(FacebookLinkCallback);
					}
					else
					{
						LinkDone(LinkResult.Cancelled);
					}
				});
			}
			else if(FB.IsLoggedIn)
			{
				FacebookLinkPopupControl.ShowDialog(Game.instance.text.GetText("facebook_ask_connect") + "\n" + facebookName,
				                            Game.instance.text.GetText("link"),
				                            delegate(FacebookLinkPopupControl ctrl){
					if(ctrl.accepted)
					{
						CallFacebookLogin(FacebookLinkCallback);
					}
					else
					{
						LinkDone(LinkResult.Cancelled);
					}
				});
			}
			else
			{
				FacebookLinkPopupControl.ShowDialog(Game.instance.text.GetText("facebook_ask_connect"),
				                            Game.instance.text.GetText("link"),
				                            delegate(FacebookLinkPopupControl ctrl){
					if(ctrl.accepted)
					{
						CallFacebookLogin(FacebookLinkCallback);
					}
					else
					{
						LinkDone(LinkResult.Cancelled);
					}
				});
			}            
		}
		
		/// <summary>
		/// Both an SDK error and a login that leaves no session are reported as Cancelled.
		/// </summary>
		void FacebookLinkCallback(FBResult result)
		{
            if(result.Error != null)
            {
                LinkDone(LinkResult.Cancelled);
            }
			else if(!FB.IsLoggedIn)
			{
                LinkDone(LinkResult.Cancelled);
			}
            else
            {
                FB.API("me?fields=name", HttpMethod.GET, FacebookLinkNameCallback);
            }
        }
        
        /// <summary>
        /// The name is held in _linkFacebookName so facebookName changes only when the server
        /// answers with a result event.
        /// </summary>
        void FacebookLinkNameCallback(FBResult result)
		{
            if(result.Error == null)
            {
                var dico = Json.Deserialize(result.Text) as Dictionary<string, object>;
                if(dico != null && dico.ContainsKey("name"))
                {
                    _linkFacebookName = dico["name"] as string;
    				_command.onServerResponseEvent += OnCommandServerResponseEvent;
    				// _forceLink is the flag given to Link, passed through to the server
    				// unchanged.
    				_command.Send("command", "LinkAccount",
    					"authType", TYPE_NAME,
    					"token", FB.AccessToken,
    					"forceLink", _forceLink
    				);
                }
                else
                {
                    FB.Logout();
                    LinkDone(LinkResult.Cancelled);
                }
            }
            else
            {
                FB.Logout();
                LinkDone(LinkResult.Cancelled);
            }
        }
		
		/// <summary>
		/// Any result other than "alreadyLinked" or "linkFailed" counts as Success, and all three
		/// adopt the new name. A response without the event maps to Cancelled and keeps the old
		/// name.
		/// </summary>
		void OnCommandServerResponseEvent()
		{
			_command.onServerResponseEvent -= OnCommandServerResponseEvent;
			var ev = _command.GetResponseEvent<LinkAccountResultEvent>();
			if(ev != null)
			{
                if (ev.result == "alreadyLinked")
                {
					facebookName = _linkFacebookName;
					LinkDone(LinkResult.Linked);
				}	
                else if (ev.result == "linkFailed")
                {
					facebookName = _linkFacebookName;
					LinkDone(LinkResult.Failed);
				}
				else
                {
					facebookName = _linkFacebookName;
					LinkDone(LinkResult.Success);
				}
			}
			else
			{
				LinkDone(LinkResult.Cancelled);
			}
		}

        /// <summary>
        /// All windows are closed and input blocked while the SDK dialog is open. The assertion
        /// allows only one pending login at a time. Public profile, email and friends permissions
        /// are requested.
        /// </summary>
        void CallFacebookLogin(FacebookDelegate callback)
        {
            Debug.Assert(_facebookLoginCallback == null);
            _facebookLoginCallback = callback;
            WindowManager.instance.DestroyAll();
            WindowManager.instance.systemInputBlocker.BlockAll();
            FB.Login("public_profile,email,user_friends", CallFacebookLoginCallback);
        }

        /// <summary>
        /// Input is unblocked and the slot cleared before the continuation runs, so that
        /// continuation may itself open dialogs or start another login.
        /// </summary>
        void CallFacebookLoginCallback(FBResult result)
        {
            Debug.Assert(_facebookLoginCallback != null);
            WindowManager.instance.systemInputBlocker.UnLock();
            FacebookDelegate callback = _facebookLoginCallback;
            _facebookLoginCallback = null;
            callback(result);
        }

        #region Facebook social

        /// <summary>
        /// Windows are closed and input blocked the same way as for login. The current user's id
        /// goes with the request.
        /// </summary>
        public void InviteExistingFriendInCity()
        {
            WindowManager.instance.DestroyAll();
            WindowManager.instance.systemInputBlocker.BlockAll();
            FB.AppRequest(Game.instance.text.GetText("social_invitation"),
                        null, null, null, null, null, 
                        Game.instance.user.Id, 
                        Game.instance.text.GetText("social_select_friend"),
                        InviteExistingFriendInCityCallback);
        }

        /// <summary>
        /// Each recipient id under "to" becomes its own InviteCityMember command, followed by a
        /// single confirmation message; input is unblocked even when the dialog fails.
        /// </summary>
        void InviteExistingFriendInCityCallback(FBResult result)
        {
            WindowManager.instance.systemInputBlocker.UnLock();
            if(string.IsNullOrEmpty(result.Error) && result.Text != null)
            {
                var res = Json.Deserialize(result.Text) as Dictionary<string, object>;
                if(res.ContainsKey("to"))
                {
                    var to = res["to"] as List<object>;
                    foreach(object o in to)
                    {
                        Game.instance.ServerSend("command", "InviteCityMember", 
                        "facebookId", o as string);
                    }
                    Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("friend_request_sent"));
                }
            }
        }

        public void InviteFriends()
        {
            WindowManager.instance.DestroyAll();
            WindowManager.instance.systemInputBlocker.BlockAll();
            FB.AppRequest(Game.instance.text.GetText("social_invitation"),
                        null, null, null, null, null, 
                        Game.instance.user.Id, 
                        Game.instance.text.GetText("social_select_friend"),
                        InviteFriendsCallback);
        }

        /// <summary>
        /// Only a reply containing "request" counts as sent; input is unblocked whether the dialog
        /// succeeded, failed or was dismissed.
        /// </summary>
        protected void InviteFriendsCallback(FBResult result)
        {
            WindowManager.instance.systemInputBlocker.UnLock();
            if(string.IsNullOrEmpty(result.Error) && result.Text != null)
            {
                var res = Json.Deserialize(result.Text) as Dictionary<string, object>;
                if(res.ContainsKey("request"))
                {
                    Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("friend_request_sent"));
                }
            }
        }

        #endregion

		/// <summary>
		/// Produces the type name, a colon and the Facebook name; the name part is empty until a
		/// lookup or link has set it.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}:{1}", TYPE_NAME, facebookName);
		}
	}
}
