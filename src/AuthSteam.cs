/*
 * AuthSteam signs in through Steamworks by requesting an auth session ticket, and it later sends
 * the ticket bytes to the server. SignInAsync moves the state from None to Authenticating and asks
 * Steam for a ticket while a one-shot 5000 ms timer runs. Either the Steam callback or the timer
 * records the outcome in m_authenticationState. Update, pumped each frame by AuthManager, turns
 * that state into SignInAsyncDone and resets it to None. On failure or timeout it also shows an
 * error popup and signs out.
 */
using System;
using System.Timers;
using Steamworks;
using UnityEngine;
using System.Collections.Generic;

namespace Bellanor
{
	public class AuthSteam : Auth
	{
		/// <summary>
		/// Ticket buffer filled by GetAuthSessionTicket; m_pcbTicket holds how many of its 1024
		/// bytes are in use.
		/// </summary>
		private byte[] m_Ticket;
		private uint m_pcbTicket;
		private HAuthTicket m_HAuthTicket;

		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread, so Timeout_Elapsed only sets
		/// the state and the main-thread Update does the rest.
		/// </summary>
		private Timer m_timeout;
		private AuthenticationState m_authenticationState;
		private GetAuthSessionTicketResponse_t m_authenticationTicketResult;
		
		private Callback<GetAuthSessionTicketResponse_t> m_GetAuthSessionTicketResponse;
		private static System.Action avr;
		
		public AuthSteam() : base("steam", Flags.CannotSignout | Flags.Secure){}
		
		protected override void AsyncInit()
		{
			Logger.Log(LogCategory.Authentication, "AuthSteam.AsyncInit");
			
			m_authenticationState = AuthenticationState.None;
			// The callback registration is kept in a field for the provider's lifetime; init
			// succeeds only if SteamManager reports Steam as initialized.
			m_GetAuthSessionTicketResponse = Callback<GetAuthSessionTicketResponse_t>.Create(OnGetAuthSessionTicketResponse);
			AsyncInitDone(SteamManager.Initialized);
		}
		
		public override void Update()
		{
			base.Update();
			
			// Only the three outcome states act; Authenticating and None fall through, so nothing
			// happens until the callback or the timer changes the state.
			switch(m_authenticationState)
			{
			case AuthenticationState.TimedOut:
				SignInAsyncDone(false, "did not get GetAuthSessionTicketResponse_t callback from steam");
				showErrorPopUp();
				SignOut();
				m_authenticationState = AuthenticationState.None;
				break;
			case AuthenticationState.Succedded:
				UnityEngine.Debug.Log("["+GetAuthSessionTicketResponse_t.k_iCallback +" - GetAuthSessionTicketResponse] - " + m_authenticationTicketResult.m_hAuthTicket + " -- " + m_authenticationTicketResult.m_eResult);
					
				SignInAsyncDone(true, "signed: " + authId);
				m_authenticationState = AuthenticationState.None;
				break;
			case AuthenticationState.Failed:
				SignInAsyncDone(false, "could not log on steam, m_eResult = " + m_authenticationTicketResult.m_eResult);
				m_authenticationState = AuthenticationState.None;
				showErrorPopUp();
				SignOut();
				break;
			}
		}

		public override void Shutdown(){
			SignOut();
		}
		
		/// <summary>
		/// A provider that is already signed in reports success at once. Any state other than None,
		/// or a provider that is not initialized, fails with "log on Steam failed".
		/// </summary>
		protected override void SignInAsync(bool silent)
		{
			var fail = false;
			if (initialized)
			{
				if (signedIn)
				{
					SignInAsyncDone(true, "signed: " + authId);
				}
				else if(m_authenticationState == AuthenticationState.None)
				{
					m_authenticationState = AuthenticationState.Authenticating;
					Logger.Log(LogCategory.Authentication, "AuthSteam.SignInAsync({0})", silent);
					SteamAuthenticateLocalPlayer(silent);
				}
				else
				{
					fail = true;
				}
			}
			else
			{
				fail = true;
			}

			if(fail) SignInAsyncDone(false, "log on Steam failed");
		}
		
		void SteamAuthenticateLocalPlayer(bool silent)
		{
			if(!SteamManager.Initialized)
			{
				SignInAsyncDone(false, "steam not initialized");
				SignOut();
				showErrorPopUp();
				return;
			}
			
			// The timer and the ticket request start only when SignInAsync has just set
			// Authenticating.
			if(m_authenticationState == AuthenticationState.Authenticating)
			{
				m_timeout = new Timer(5000);
				m_timeout.Elapsed += new ElapsedEventHandler(Timeout_Elapsed);
				m_timeout.AutoReset = false;
				m_timeout.Start();
				
				m_Ticket = new byte[1024];
				m_HAuthTicket = SteamUser.GetAuthSessionTicket(m_Ticket, 1024, out m_pcbTicket);
			}
		}
		
		void Timeout_Elapsed(object sender, ElapsedEventArgs e)
		{
			m_authenticationState = AuthenticationState.TimedOut;
		}
		
		private void showErrorPopUp()
		{
			PopupUtils.OkPopupShow(
				"Shop Heroes",
				string.Format(Game.instance.text.GetText("signin_service_down"), GetDisplayName()), 
				delegate { Game.instance.ServerDisconnect(true); },
				true, true, true
			);
		}
		
		public override void SignOut()
		{
			m_authenticationState = AuthenticationState.None;

			Logger.Log(LogCategory.Authentication, "AuthSteam.SignOut()");
	
			// Cancels the current ticket and ends the session for the local Steam id, then clears
			// the cached identity.
			SteamUser.CancelAuthTicket(m_HAuthTicket);
			SteamUser.EndAuthSession(SteamUser.GetSteamID());
			
			authId = string.Empty;
			authUser = string.Empty;
			signedIn = false;
		}
		
		public override void GetCommandParams (Dictionary<string, object> serverParams)
		{
			// Copies only the m_pcbTicket bytes in use and hex-encodes them without separators;
			// for example, bytes 0x0A,0xFF become "0A-FF" and then "0AFF".
			byte[] AuthTicket = new byte[m_pcbTicket];
			Array.Copy(m_Ticket, AuthTicket, m_pcbTicket);
			string ticket = BitConverter.ToString(AuthTicket);
			ticket = ticket.Replace("-", string.Empty);
			serverParams.Add("token", ticket);
			serverParams.Add("playerId", SteamUser.GetSteamID().m_SteamID.ToString());
		}
		
		/// <summary>
		/// Compares the user's SteamId with the stored Steam id string; always false when not
		/// signed in.
		/// </summary>
		public override bool IsLinked(User user)
		{
			if(signedIn)
				return user.SteamId == authId;
			return false;
		}
		
		public override string GetDisplayName()
		{
			return "Steam";
		}
		
		public override Sprite GetIcon()
		{
			return AuthManager.instance.GetAuthSprite("icon_steam.$ns");
		}
		
		public override string ToString()
		{
			return string.Format("{0} {1}", authUser, authId);
		}
		
		/// <summary>
		/// Ignored unless a request is pending, so replies arriving after a timeout or sign-out are
		/// dropped; stopping the timer keeps it from overwriting the recorded outcome.
		/// </summary>
		private void OnGetAuthSessionTicketResponse(GetAuthSessionTicketResponse_t pCallback)
		{
			if(m_authenticationState == AuthenticationState.Authenticating)
			{
				m_authenticationTicketResult = pCallback;
				m_timeout.Stop();

				if (pCallback.m_eResult == EResult.k_EResultOK)
				{
					m_authenticationState = AuthenticationState.Succedded;
					authUser = SteamFriends.GetPersonaName();
					authId = SteamUser.GetSteamID().m_SteamID.ToString();
				}
				else
				{
					m_authenticationState = AuthenticationState.Failed;
				}
			}
		}
		
		private enum AuthenticationState { Authenticating, TimedOut, Succedded, Failed, None };
	}
}
