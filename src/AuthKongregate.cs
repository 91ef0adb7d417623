/*
 * Signs players in on the Kongregate web page. It asks page JavaScript for the user's details and
 * waits for them to come back through a Bootstrap event. The reply is one pipe-separated string
 * holding the id, username and game auth token, and the id and token are then sent with server
 * commands. The provider is flagged as unable to sign out.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bellanor
{
	public class AuthKongregate : Auth
	{
		public string gameAuthToken { get; private set; }

		public AuthKongregate() : base ("kongregate", Flags.CannotSignout | Flags.Secure) 
		{ 
		}
		
		protected override void AsyncInit()
		{	
			AsyncInitDone (true);
		}
		
		public override void Shutdown()
		{
		}

		// trigger the JavaScript kongregate function
		protected override void SignInAsync(bool silent)
		{
            // Subscribes before evaluating the script, and the handler unsubscribes itself, so
            // each request takes one reply.
            Bootstrap.instance.kongregateInfoReceived += onKongUnityApi;
            Application.ExternalEval("initKongUnityApi();");
        }

        private void onKongUnityApi(string info)
        {
            Bootstrap.instance.kongregateInfoReceived -= onKongUnityApi;

            if (!string.IsNullOrEmpty(info))
            {
                // Expects id|name|token. "42|player|abc" gives authId 42, authUser player and
                // token abc. Extra fields are ignored, and fewer than three make sign-in fail.
                string[] values = info.Split(new char[] { '|'} );
                if (values.Length >= 3)
                {
                    authId = values[0];
                    authUser = values[1];
                    gameAuthToken = values[2];
                    SignInAsyncDone(true, "signed as " + authUser);
                }
                else
                {
                    SignInAsyncDone(false, "invalid params"); 
                }
            }
            else
            {
                SignInAsyncDone(false, "invalid params"); 
            }
        }
		
		public override void SignOut ()
		{
			//CannotSignout
		}
		
		public override void GetCommandParams(Dictionary<string, object> serverParams)
		{
			serverParams.Add("userId", authId);
			serverParams.Add("gameAuthToken", gameAuthToken);
		}
		
		public override bool IsLinked(User user)
		{
			if(signedIn) 
			{ 
				// While signed in, every user counts as linked, since no id is compared.
				return true; 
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
			return string.Format("{0}",authId);
		}
	}
}
