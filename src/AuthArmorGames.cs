/*
 * Signs a player in from the user_id and auth_token query parameters of the page URL the build was
 * loaded from, and sends that id and token with each server command. The provider is flagged as
 * unable to sign out, so SignOut does nothing and both values stay for the session.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bellanor
{
	public class AuthArmorGames : Auth
	{
		public string gameAuthToken { get; private set; }

		public AuthArmorGames() : base ("armorgames", Flags.CannotSignout | Flags.Secure)
		{ 
		}
		
		protected override void AsyncInit()
		{
			AsyncInitDone (true);
		}
		
		public override void Shutdown()
		{
		}
		
		protected override void SignInAsync (bool silent)
		{
            // Both keys must be present in the parsed Application.absoluteURL; otherwise sign-in
            // fails and no field is changed.
            var options = Utils.ParseQueryString(Application.absoluteURL);
            if (options.ContainsKey("user_id") && options.ContainsKey("auth_token"))
            {
                authId = options["user_id"];
                gameAuthToken = options["auth_token"];
                SignInAsyncDone(true, "signed as " + authUser);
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
			// While signed in, every user counts as linked, since no id is compared.
			if(signedIn) 
			{ 
				return true; 
			} 
			return false;
		}

		public override string GetDisplayName ()
		{
			return "ArmorGames";
		}	
		public override Sprite GetIcon ()
		{
			return AuthManager.instance.GetAuthSprite("icon_armorgames");
		}		
		
		public override string ToString ()
		{
			return string.Format("{0}",authId);
		}
	}
}
