/*
 * Debug sign-in that reads a username and password from the game cookie and sends them as plain
 * command parameters. Sign-in always reports success, even when neither cookie entry exists.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bellanor
{
	public class AuthDev : Auth
	{
		string _authPassword;
        public const string COOKIE_KEY_DEV_USER = "loginTypeDevUser";
        public const string COOKIE_KEY_DEV_PASSWORD = "loginTypeDevPassword";

        public AuthDev()
            : base("dev", Flags.Linkable | Flags.Debug)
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
			// Missing cookie entries fall back to string.Empty, so this sign-in cannot fail, and
			// an empty name and password are sent as they are.
			authUser = Game.instance.gameCookie.GetString(COOKIE_KEY_DEV_USER,string.Empty);
			_authPassword = Game.instance.gameCookie.GetString(COOKIE_KEY_DEV_PASSWORD,string.Empty);
			SignInAsyncDone(true,"sigedin success");
		}
		
		public override void SignOut ()
		{
			authUser = string.Empty;
			// After SignOut the username parameter is an empty string while the password parameter
			// becomes null.
			_authPassword = null;
			signedIn = false;
		}

		public override void GetCommandParams(Dictionary<string, object> serverParams)
		{
			serverParams.Add("username",authUser);
			serverParams.Add("password",_authPassword);
		}
		
		public override bool IsLinked(User user) 
		{
			if(signedIn) 
			{ 
				// Linking is decided by comparing the user's Name with the username read from the
				// cookie.
				return user.Name == authUser; 
			} 
			return false; 
		}

		public override string GetDisplayName ()
		{
			return "Dev";
		}	
		public override Sprite GetIcon ()
		{
			return AuthManager.instance.GetAuthSprite("ViewTopPanelButtonCheat");
		}		
		
		public override string ToString ()
		{
			return authUser;
		}
	}
}
