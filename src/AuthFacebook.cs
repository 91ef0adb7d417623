/*
 * Signs players in with the Facebook SDK. Sign-in is a chain of callbacks: SDK init, an optional
 * interactive login, the Graph API me request for name, id, optional email and locale, and finally
 * an apprequests lookup, which is the only step that reports success. The request ids found there
 * are sent as DELETE calls once OnLogin receives a successful game login. The last non-empty
 * request data goes to the game server as invitationRequestBy. Inside the Facebook canvas the
 * provider is flagged as unable to sign out. Friend invitations open an app request dialog, and
 * each chosen friend is sent to the game server.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Facebook.Unity;
using MiniJSON;
using WindowSystem.Dialog;
using Bellanor;
using Bellanor.WebLink;
using Bellanor.Protocol;

namespace Bellanor
{
	public class AuthFacebook : Auth
	{
		List<string> _invitationRequests = new List<string>();
		string _invitationRequestBy;
		FacebookDelegate<ILoginResult> _facebookCallback;
		
		public AuthFacebook () : base("facebook", Flags.Linkable | Flags.Secure | Flags.Friends)
		{ 
			// The canvas check runs once in the constructor, so the CannotSignout flag is fixed
			// for this instance.
			if(Bootstrap.insideFacebookCanvas)
			{
				flags |= Flags.CannotSignout;
			}
		}

		public System.Action onSignedIn
		{
			get;
			set;
		}
		
		protected override void AsyncInit()
		{
			// Initialization finishes only in OnFacebookInitComplete, which reports
			// FB.IsInitialized as its result.
			FB.Init(OnFacebookInitComplete);
		}
		
		void OnFacebookInitComplete()
		{
			AsyncInitDone (FB.IsInitialized);
		}

		public override void Shutdown ()
		{
		}
		
		protected override void SignInAsync (bool silent)
		{
			status = "signin in progress";
			// If SDK initialization failed, every sign-in fails at once.
			if (!initialized)
			{
				SignInAsyncDone (false, "facebook disable");
			}
			else if(FB.IsLoggedIn)
			{
				FB.API ("me", HttpMethod.GET, UpdateFacebookInfoCallback);
			}
			else if(!silent)
			{ 
				CallFacebookLogin(FacebookLoginCallback);
			}
			else
			{
				// Silent sign-in never opens the login dialog; without an existing session it
				// fails.
				SignInAsyncDone (false, "cannot silent login");
			}
		}

		void FacebookLoginCallback(IResult result)
		{
			// The login result itself is not inspected; only whether a session exists afterwards
			// decides the outcome.
			if(FB.IsLoggedIn)
			{
				FB.API ("me", HttpMethod.GET, UpdateFacebookInfoCallback);
			}
			else
			{
				SignInAsyncDone(false,"facebook login failed");
			}
		}
		
		// update player info from facebook
		void UpdateFacebookInfoCallback (IResult result)
		{
			if (result.Error == null)
			{
				// Name and id are required. Email is optional, and locale sets authLang only for
				// fr_ or en_ locales: fr_FR gives fr, while de_DE leaves authLang unchanged.
				var data = Json.Deserialize(result.RawResult) as Dictionary<string,object>;
				if (data != null && data.ContainsKey("name") && data.ContainsKey("id"))
				{
					authUser = data["name"] as string;
					authId = data["id"] as string;

					if(data.ContainsKey("email"))
					{
						authEmail = data["email"] as string;
					}
					if(data.ContainsKey("locale"))
					{
						string locale = data["locale"] as string;
						if(locale.StartsWith("fr_") || locale.StartsWith("en_"))
						{
							authLang = locale.Substring(0,2);
						}
					}
					
					// Success is not reported yet; it waits for the app request lookup.
					FB.API ("me/apprequests?", HttpMethod.GET, UpdateFacebookAppRequest);
				}
				else
				{
					//result it's not the result what we need, we remove the token.
					FB.LogOut();
					SignInAsyncDone(false,"invalid facebook data or name not found");
				}
			}
			else
			{
				//result it's not the result what we need, we remove the token.
				FB.LogOut();
				SignInAsyncDone(false,"invalid facebook data: " + result);
			}
		}

		void UpdateFacebookAppRequest(IResult result)
		{
			// A failed or empty app request lookup still ends in success; only the invitation data
			// is missing.
			if (result.Error == null && !string.IsNullOrEmpty(result.RawResult))
			{
				var data = Json.Deserialize(result.RawResult) as Dictionary<string,object> ;
				List<object> dataList = data.ContainsKey("data") 
					? data["data"] as List<object> 
						: null;
				

				if (dataList != null)
				{
					foreach (var requestData in dataList)
					{
						var requestDataDict = requestData as Dictionary<string, object>;
						_invitationRequests.Add(requestDataDict["id"] as string);
						var dataStr = requestDataDict["data"] as string;
						// Data that is missing or "{}" is skipped, and when several requests carry
						// data, the last one wins.
						if (dataStr != null && dataStr != "{}")
						{
							_invitationRequestBy = requestDataDict["data"] as string;
						}
					}
				}
			}

			SignInAsyncDone(true,string.Format("signed success"));
			// onSignedIn fires after SignInAsyncDone, and only on this success path.
			Utils.Fire(onSignedIn);
		}
		
		public override void SignOut ()
		{	
			// Inside the canvas, signing out does nothing, so the session and pending requests are
			// kept.
			if(cannotsignout) { return; }
			if(FB.IsInitialized && FB.IsLoggedIn)
				FB.LogOut ();
			signedIn = false;
			_invitationRequests.Clear ();
			_invitationRequestBy = null;
		}

		public override void GetCommandParams (Dictionary<string, object> serverParams)
		{
			// The SDK's current access token is read directly, so an active Facebook session is
			// needed when commands are built.
			serverParams.Add ("token", AccessToken.CurrentAccessToken.TokenString);
			serverParams.Add ("playerId", authId);
			
			if (_invitationRequestBy != null)
			{
				serverParams.Add ("invitationRequestBy", _invitationRequestBy);
			}
			serverParams.Add ("deviceId", AuthDeviceId.GetDeviceId ());
			serverParams.Add ("deviceId2", AuthDeviceId.GetDeviceId2 ());
		}


		public override void OnLogin (bool result)
		{
			// Requests are deleted only when the game login succeeded, but the stored ids and
			// inviter are cleared either way, so they are not sent on a later login.
			if (result)
			{	// consume all requests
				foreach (var request in _invitationRequests)
				{
					FB.API ("/" + request, HttpMethod.DELETE, DeleteRequestCallback);
				}
			}
			_invitationRequests.Clear ();
			_invitationRequestBy = null;
		}
		
		/// <summary>
		/// Results of the delete calls are ignored.
		/// </summary>
		void DeleteRequestCallback(IResult result) {}
		
		public override bool IsLinked(User user) 
		{
			if(signedIn) 
			{ 
				return user.FacebookId == authId;
			} 
			return false; 
		}
		
		void CallFacebookLogin(FacebookDelegate<ILoginResult> callback) {
			// Only one login may be in flight; a non-null stored callback marks one as pending.
			Debug.Assert(this._facebookCallback == null);
			this._facebookCallback = callback;
			if (WindowManager.instance != null)
			{
				// Input is blocked while the Facebook dialog is open and unlocked in
				// CallFacebookLoginCallback.
				WindowManager.instance.systemInputBlocker.BlockAll(0.8f);
			}
			FB.LogInWithReadPermissions(new List<string>() {"public_profile", "email", "user_friends"}, CallFacebookLoginCallback);
		}
		
		void CallFacebookLoginCallback(IResult result) {
			ILoginResult loginResult = result as ILoginResult;
			Debug.Assert(this._facebookCallback != null);

			if (WindowManager.instance != null)
			{
				WindowManager.instance.systemInputBlocker.UnLock();
			}

			// The field is cleared before the callback runs, so the callback may start a new login
			// without tripping the assertion.
			FacebookDelegate<ILoginResult> callback = this._facebookCallback;
			this._facebookCallback = null;
			callback(loginResult);
		}

		public override void InviteFriend ()
		{
			// Input stays blocked until InviteFriendCallback unlocks it. The unlock there comes
			// before the error check, so a cancelled dialog does not leave input blocked.
			WindowManager.instance.systemInputBlocker.BlockAll(0.8f);

			List<object> filters = new List<object>();
			filters.Add("app_users");
			filters.Add("app_non_users");
			FB.AppRequest(
				Game.instance.text.GetText("social_invitation",true,true), OGActionType.ASKFOR, null,
				null, null, null,
				Game.instance.user.Id, Game.instance.text.GetText("social_select_friend",true,true), InviteFriendCallback);
		}

		void InviteFriendCallback(IAppRequestResult result)
		{
			WindowManager.instance.systemInputBlocker.UnLock ();

			// A cancelled or failed dialog returns quietly, with no message and no tracking.
			if(!string.IsNullOrEmpty(result.Error) || result.RawResult == null)
			{
				return;
			}

			Dictionary<string,object> dict = Json.Deserialize(result.RawResult) as Dictionary<string,object>;
			if(dict.ContainsKey("to"))
			{
				List<object> list = dict["to"] as List<object>;
				if(list.Count != 0)
				{
					foreach(object facebookId in list)
					{
						// Each selected Facebook id is sent as its own InviteCityMember command,
						// while the confirmation message and tracking happen once per batch.
						Game.instance.ServerSend("command","InviteCityMember","facebookId",facebookId as string);
					}
					Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("friend_request_sent",true,true),InfoPanel.MessageType.Info);
					AppsFlyerWrapper.TrackSocialInvite(name);
				}
			}
		}
		
		public override string GetDisplayName ()
		{
			return "Facebook";
		}
		public override Sprite GetIcon ()
		{
			return AuthManager.instance.GetAuthSprite("icon_facebook");
		}
		
		public override string ToString ()
		{
			return string.Format("{0} {1}",authUser,authId);
		}
	}
}
