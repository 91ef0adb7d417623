/*
 * Wraps the Kongregate mobile SDK for a Unity scene. Enabling the component resets the cached user
 * state, configures and initializes the SDK, and registers HandleKongregateEvent to receive SDK
 * events. Those events refresh the cached auth fields and window state, then raise the matching
 * actions for subscribers. Pause and resume are passed on to the SDK, and the most recently
 * enabled component is exposed through the static instance.
 */
using System;

using UnityEngine;

public class AuthKongregateMobileApi : MonoBehaviour
{
	[System.NonSerialized]
	public System.Action OnWindowClosed;
	[System.NonSerialized]
	public System.Action OnWindowOpening;
	[System.NonSerialized]
	public System.Action OnAuthChanged;

	public string authToken { get; private set; }
	public long userId { get; private set; }
	public string username { get; private set; }
	public bool hasKongPlus { get; private set; }
	public bool isGuest { get; private set; }
	public bool kongregateWindowOpen { get; private set; }

	public static AuthKongregateMobileApi instance { get; private set; }

	/// <summary>
	/// True only when a non-empty game auth token is cached, so guests and users without a token
	/// count as signed out.
	/// </summary>
	public bool signedIn { get { return !string.IsNullOrEmpty(this.authToken); } }
	private void OnEnable ()
	{
		AuthKongregateMobileApi.instance = this;

		// Clears any values cached by an earlier enable, so nothing stale is visible before the
		// first SDK event arrives.
		this.authToken = null;
		this.userId = 0;
		this.username = null;
		this.hasKongPlus = false;
		this.isGuest = false;
		this.kongregateWindowOpen = false;

        KongregateAPI.Settings.WebEnabled = false;
        KongregateAPI.Settings.Debug = false;
        KongregateAPI.Settings.ButtonCalcScreenCoordinates = true;
        KongregateAPI.Settings.ApiDomain = this.GetAPIDomain();
		// Development builds use the sandbox environment and all other builds use production.
		if (Bootstrap.instance.buildSettings.IsDevVersion())
		{
        	KongregateAPI.Settings.AdjustEnvironment = "sandbox";
		}
		else
		{
        	KongregateAPI.Settings.AdjustEnvironment = "production";
		}
        KongregateAPI.Settings.AutoAnalyticsFilter = "kong_user_id,foreground_visits";
        KongregateAPI.Settings.AutoAnalyticsMode = "DISABLE_ALL";
        KongregateAPI.Settings.WindowPausesSound = false;
        KongregateAPI.Settings.WindowPausesUnity = false;

        KongregateAPI api = KongregateAPI.Initialize(this.GetGameId(), this.GetAPIKey());
        // The handler is passed by name as a string, so renaming HandleKongregateEvent would stop
        // events reaching it.
        api.SetEventListener("Kongregate", "HandleKongregateEvent");
        api.OnResume();
		api.Mobile.ButtonHide();
	}

	public void OpenWindow ()
	{
		KongregateAPI api = KongregateAPI.GetAPI();
		api.Mobile.OpenKongregateWindow();
	}

	private void OnApplicationPause(bool pausing)
	{
		KongregateAPI api = KongregateAPI.GetAPI();
		if (pausing)
		{
			api.OnPause();
		}
		else
		{
	        api.OnResume();
		}
	}

	private void HandleKongregateEvent (string eventName)
	{
        KongregateAPI api = KongregateAPI.GetAPI();
		switch (eventName)
		{
			case "KONG_API_EVENT_READY":
			case "KONG_API_EVENT_USER_CHANGED":
			case "KONG_API_EVENT_GAME_AUTH_TOKEN_CHANGED":
				this.isGuest = api.Services.IsGuest();
				// A guest, or a user with no token, is treated as signed out, but the username is
				// still kept.
				if ((this.isGuest) || (string.IsNullOrEmpty(api.Services.GetGameAuthToken())))
				{
					this.userId = 0;
					this.username = api.Services.GetUsername();
					this.authToken = null;
					this.hasKongPlus = false;
				}
				else
				{
					this.userId = api.Services.GetUserId();
					this.username = api.Services.GetUsername();
					this.authToken = api.Services.GetGameAuthToken();
					this.hasKongPlus = api.Services.HasKongPlus();
				}
				// Subscribers are notified on every one of these three events, even when no cached
				// value changed.
				if (this.OnAuthChanged != null)
				{
					this.OnAuthChanged();
				}
				break;

			case "KONG_API_EVENT_OPENING_KONGREGATE":
				this.kongregateWindowOpen = true;
				if (this.OnWindowOpening != null)
				{
					this.OnWindowOpening();
				}
				break;

			case "KONG_API_EVENT_CLOSED_KONGREGATE":
				this.kongregateWindowOpen = false;
				// Hides the SDK button again after the window closes, as OnEnable does.
				api.Mobile.ButtonHide();
				if (this.OnWindowClosed != null)
				{
					this.OnWindowClosed();
				}
				break;

			// These events are not handled here, but they still reach MessageReceived below.
			case "KONG_API_EVENT_USER_INVENTORY":
				break;

			case "KONG_API_EVENT_SERVICE_UNAVAILABLE":
				break;

			case "KONG_API_EVENT_RECEIPT_VERIFICATION_COMPLETED":
				break;

			case "KONG_API_EVENT_SWRVE_RESOURCES_UPDATED":
				break;
		}
        // Every event name, including unrecognized ones, is passed back to the SDK after local
        // handling.
        api.MessageReceived(eventName);
	}

	#region Build Settings

    /// <summary>
    /// Supplies the game id and key that OnEnable passes to KongregateAPI.Initialize.
    /// </summary>
    private long GetGameId()
    {
        return 0;
    }

    private string GetAPIKey() 
    {
        return "YOUR_API_KEY";
    }

    private string GetAPIDomain()
    {
        return "m.kongregate.com";
    }

    private string GetGooglePublicKey() 
    {
        return "YOUR_GOOGLE_PUBLIC_KEY";
    }

    private string GetAppleId()
    {
        return "YOUR_APPLE_ID";
    }

    #endregion
}
