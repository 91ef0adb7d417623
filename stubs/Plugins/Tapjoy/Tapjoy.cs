// Stands in for the Tapjoy offer-wall SDK (TapjoyUnity.Tapjoy, TJPlacement, TJActionRequest): it
// never connects and no placement ever has content, so no offer is ever shown or rewarded.
using UnityEngine;

namespace TapjoyUnity
{
	public static class Tapjoy
	{
		public delegate void OnConnectSuccessHandler();
		public delegate void OnConnectFailureHandler();

		public static event OnConnectSuccessHandler OnConnectSuccess;
		public static event OnConnectFailureHandler OnConnectFailure;

		/// <summary>Never true: there is no Tapjoy service to reach.</summary>
		public static bool IsConnected
		{
			get { return false; }
		}

		/// <summary>Answers at once with OnConnectFailure.</summary>
		public static void Connect(string sdkKey)
		{
			Debug.Log("Tapjoy: not available here, connect failed");
			if (OnConnectFailure != null)
			{
				OnConnectFailure();
			}
		}

		public static void SetUserID(string userId)
		{
		}
	}

	public class TJPlacement
	{
		public delegate void OnRequestSuccessHandler(TJPlacement placement);
		public delegate void OnRequestFailureHandler(TJPlacement placement, string error);
		public delegate void OnContentReadyHandler(TJPlacement placement);
		public delegate void OnContentShowHandler(TJPlacement placement);
		public delegate void OnContentDismissHandler(TJPlacement placement);
		public delegate void OnRewardRequestHandler(TJPlacement placement, TJActionRequest request, string itemId, int quantity);

		public static event OnRequestSuccessHandler OnRequestSuccess;
		public static event OnRequestFailureHandler OnRequestFailure;
		public static event OnContentReadyHandler OnContentReady;
		public static event OnContentShowHandler OnContentShow;
		public static event OnContentDismissHandler OnContentDismiss;
		public static event OnRewardRequestHandler OnRewardRequest;

		readonly string _name;

		TJPlacement(string name)
		{
			_name = name;
		}

		public static TJPlacement CreatePlacement(string placementName)
		{
			return new TJPlacement(placementName);
		}

		public string GetName()
		{
			return _name;
		}

		/// <summary>Answers at once with OnRequestFailure: without a connection there is no content.</summary>
		public void RequestContent()
		{
			if (OnRequestFailure != null)
			{
				OnRequestFailure(this, "Tapjoy is not connected");
			}
		}

		public bool IsContentReady()
		{
			return false;
		}

		public bool IsContentAvailable()
		{
			return false;
		}

		/// <summary>Shows nothing: content is never ready.</summary>
		public void ShowContent()
		{
			Debug.Log("Tapjoy: placement " + _name + " has no content to show");
		}
	}

	/// <summary>A reward request from an offer (never made here).</summary>
	public class TJActionRequest
	{
	}
}
