/*
 * Signs players in through the AuthKongregateMobileApi singleton, copying its token, username and
 * user id into this provider whenever UpdateFromApi runs. Silent sign-in only reads the API state.
 * Interactive sign-in opens the Kongregate window when not already signed in, then reads the API
 * state again when the window closes. Every command refreshes from the API first, and if the API
 * reports no session, all local values are cleared.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bellanor
{
	public class AuthKongregateMobile : Auth
	{
		string _authToken = string.Empty;
		public AuthKongregateMobile() : base ("kongregateMobile", Flags.Linkable | Flags.Secure)
		{ 
		}
		
		protected override void AsyncInit ()
		{
			AsyncInitDone(true);
		}

        public override void Shutdown()
        {
            SignOut();
        }

        void UpdateFromApi()
        {
            if(AuthKongregateMobileApi.instance.signedIn)
            {
                _authToken = AuthKongregateMobileApi.instance.authToken;
                authUser = AuthKongregateMobileApi.instance.username;
                authId = AuthKongregateMobileApi.instance.userId.ToString();
                signedIn = true;
            }
            else
            {
                // Losing the API session clears every locally held value through SignOut.
                SignOut();
            }
        }
		
		protected override void SignInAsync (bool silent)
		{
			if (silent)
			{
                UpdateFromApi();
				if (signedIn)
				{
					SignInAsyncDone (true, "AuthKongregateMobile: silent signin success");
				}
				else
				{
					SignInAsyncDone (false, "AuthKongregateMobile: silent signin failed");
				}
			}
			else
			{
                // Only a provider that already counts itself signed in re-reads the API first. A
                // session that ended in the API turns it signed out here, and it falls through to
                // opening the window.
                if(signedIn)
                {
                    UpdateFromApi();
                }
                

                if(!signedIn)
                {
				    // The handler detaches itself when the window closes, so each opened window
				    // reports once.
				    AuthKongregateMobileApi.instance.OnWindowClosed += SignInAsyncOnKongregateWindowClosed;
				    AuthKongregateMobileApi.instance.OpenWindow ();
                }
                else
                {
                    SignInAsyncDone(true, "AuthKongregateMobile");
                }
			}
		}
		
		void SignInAsyncOnKongregateWindowClosed()
		{
			AuthKongregateMobileApi.instance.OnWindowClosed -= SignInAsyncOnKongregateWindowClosed;

			UpdateFromApi ();
			if (signedIn)
			{				
                SignInAsyncDone(true, string.Format ("sigin success, id:{0} name:{1}", authId, authUser));				
			}
			else
			{
				SignInAsyncDone (false, "signin failed");
			}
		}
		
		public override void RefreshSignInInfo(System.Action callback)
		{
			UpdateFromApi();
            callback();
		}
		
		public override void SignOut ()
		{ 
			_authToken = string.Empty;
			authUser = string.Empty;
			authId = string.Empty;
			signedIn = false;
		}
		
		public override void GetCommandParams (Dictionary<string, object> serverParams)
		{
			// Because of this refresh, a session that has ended in the API sends an empty token,
			// id and user.
			UpdateFromApi ();

			serverParams.Add("token", _authToken);
			serverParams.Add("id", authId);
			serverParams.Add("user", authUser);
		}

		public override bool IsLinked (User user)
		{	
			if(signedIn) 
			{ 
				return user.KongregateId == authId; 
			} 
			return false; 
		}

		public override string GetDisplayName ()
		{
			return "Kongregate";
		}	
		
		public override Sprite GetIcon ()
		{
			return AuthManager.instance.GetAuthSprite("icon_kongregate");
		}
		
		public override string ToString ()
		{
			return signedIn ? string.Format("{0} {1}", authUser, authId) : string.Empty;
		}
	}
}
