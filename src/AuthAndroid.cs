/*
 * Signs players in through Google Play game services and hands the signed-in player's id and name
 * to the shared Auth base. Sign-in either reuses an existing session, makes a silent attempt, or
 * starts the interactive flow. The last two subscribe to the success and failure events, and each
 * handler removes both subscriptions before reporting through SignInAsyncDone. The persisted
 * cookie flag lastGooglePlayAuthFailed is set to 1 on every failure and on sign-out, and cleared
 * to 0 on success. While the flag is 1, silent sign-in gives up at once. A sign-out raised by
 * AuthManager is passed back to AuthManager.instance.SignOut.
 */
using UnityEngine;
using System.Collections.Generic;
using Prime31;

namespace Bellanor
{
	public class AuthAndroid : Auth
	{
		GPGPlayerInfo _playerInfo;
		
		public AuthAndroid () : base ("googleplay",Flags.Linkable | Flags.Secure)
		{
			_signInOnInit = false;
			// The manager may not exist yet when this provider is built, and subscribing through a
			// null instance would throw a NullReferenceException.
			if (AuthManager.instance != null) 
			{
				AuthManager.instance.OnSignedOut += GPGManagerUserSignedOutEvent;
			}
		}
		
		protected override void AsyncInit()
		{
			AsyncInitDone (true);
		}
		
		public override void Shutdown()
		{
			if (AuthManager.instance != null) 
			{
				// Detaches from the manager's sign-out event first, mirroring the constructor, so
				// a shut-down provider no longer reacts to it.
				AuthManager.instance.OnSignedOut -= GPGManagerUserSignedOutEvent;
			}
			SignOut ();
		}

		void GPGManagerUserSignedOutEvent()
		{
			AuthManager.instance.SignOut ();
		}

		protected override void SignInAsync (bool silent)
		{
			// An existing session skips authentication entirely: player info is read again and
			// success is reported with the current authId.
			if(PlayGameServices.isSignedIn())
			{
				RefreshInfo(); 
				SignInAsyncDone(true,"signed : "+authId);
			}
			else if(silent)
			{ 
				// After a recorded failure or an explicit sign-out the flag stays 1, so silent
				// sign-in fails immediately instead of retrying, until a later successful
				// authentication resets it to 0.
				if(Game.instance.gameCookie.GetInt("lastGooglePlayAuthFailed",0) == 1)
				{
					SignInAsyncDone(false,"signed error: lastGooglePlayAuthFailed == 1"); 
				}
				else
				{
					// Handlers are attached just before the request, and whichever event fires
					// first removes both subscriptions, so one attempt reports once.
					GPGManager.authenticationSucceededEvent += OnGooglePlayServiceAuthenticationSucceeded;
					GPGManager.authenticationFailedEvent += OnGooglePlayServiceAuthenticationFailed;
					PlayGameServices.attemptSilentAuthentication(); 
				}
			} 
			else
			{
				GPGManager.authenticationSucceededEvent += OnGooglePlayServiceAuthenticationSucceeded;
				GPGManager.authenticationFailedEvent += OnGooglePlayServiceAuthenticationFailed;
				PlayGameServices.authenticate();
			}
		}

		public override void RefreshSignInInfo(System.Action callback)
		{
			RefreshInfo ();
			// The callback runs synchronously even when RefreshInfo only logs an error and leaves
			// the old values in place.
			callback ();
		}
		
		void RefreshInfo()
		{
			// When no session exists, the cached player info, name and id keep their previous
			// values.
			if(!PlayGameServices.isSignedIn())
			{
				Logger.Log(LogCategory.Authentication, "AuthAndroid.RefreshInfo(), error refresh google play auth info");
				return;
			}
			
			_playerInfo = PlayGameServices.getLocalPlayerInfo();
			authUser = _playerInfo.name;
			authId = _playerInfo.playerId;
		}

		void OnGooglePlayServiceAuthenticationSucceeded(string param)
		{	
			GPGManager.authenticationSucceededEvent -= OnGooglePlayServiceAuthenticationSucceeded;
			GPGManager.authenticationFailedEvent -= OnGooglePlayServiceAuthenticationFailed;
			
			// The success event alone is not trusted. The session state is checked again, and a
			// mismatch is handled as a failure that also sets the cookie flag.
			if(PlayGameServices.isSignedIn())
			{
				Game.instance.gameCookie.SetInt("lastGooglePlayAuthFailed",0);
				_playerInfo = PlayGameServices.getLocalPlayerInfo();
				authUser = _playerInfo.name;
				authId = _playerInfo.playerId;
				SignInAsyncDone(true,"signed : "+authId); 
			}
			else
			{
				Game.instance.gameCookie.SetInt("lastGooglePlayAuthFailed",1);
				SignInAsyncDone(false,"cannot sign in"); 
			}		
		}
		
		void OnGooglePlayServiceAuthenticationFailed(string error)
		{
			GPGManager.authenticationSucceededEvent -= OnGooglePlayServiceAuthenticationSucceeded;
			GPGManager.authenticationFailedEvent -= OnGooglePlayServiceAuthenticationFailed;
			
			Game.instance.gameCookie.SetInt("lastGooglePlayAuthFailed",1);
			SignInAsyncDone(false,"cannot sign: "+error); 
		}
		
		public override void SignOut ()
		{
			PlayGameServices.signOut ();
			// Setting the flag here means later silent sign-ins are refused until an interactive
			// sign-in succeeds.
			Game.instance.gameCookie.SetInt("lastGooglePlayAuthFailed",1);
			_playerInfo = null;
			authUser = string.Empty;
			authId = string.Empty;
			signedIn = false;
		}
		
		public override void GetCommandParams (Dictionary<string, object> serverParams)
		{
			// The Google Play player id is sent together with both device ids from AuthDeviceId.
			serverParams.Add ("playerId", authId);
			serverParams.Add ("deviceId", AuthDeviceId.GetDeviceId ());
			serverParams.Add ("deviceId2", AuthDeviceId.GetDeviceId2 ());
		}
		
		public override bool IsLinked(User user)
		{
			if(signedIn) 
			{
				// Only the stored Google Play id is compared; while signed out, no user counts as
				// linked.
				return user.GooglePlayId == authId;
			}
			return false;
		}
		
		public override string GetDisplayName ()
		{
			return "Google Play";
		}
		public override Sprite GetIcon ()
		{
			return AuthManager.instance.GetAuthSprite("icon_googleplay");
		}

		public override string ToString ()
		{
			return _playerInfo!=null ? string.Format("{0} {1}", _playerInfo.name, _playerInfo.playerId) : string.Empty;
		}
	}
}
