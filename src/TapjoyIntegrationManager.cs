/*
 * Singleton MonoBehaviour over the Tapjoy SDK that persists across scenes. It connects and caches
 * placements by id. It also passes SDK callbacks on as its own static events, carrying placement
 * names. Awake hooks the connect callbacks, Start hooks the placement callbacks, and OnDestroy
 * removes both only when this object is the live instance. Reward requests are passed to
 * AppsFlyerWrapper.
 */
using UnityEngine;
using TapjoyUnity;
using System;
using System.Collections.Generic;

namespace Bellanor
{
public class TapjoyIntegrationManager : MonoBehaviour
{
public static string DebugTag => "[TapjoyIntegrationManager]";
////////////////////////////////////////////////////////////////////////////////
public static event Action<bool> connectCompleteEvent;
public static event Action<string> requestDidSucceedEvent;
public static event Action<string> requestDidFailEvent;
public static event Action<string> contentIsReadyEvent;
public static event Action<string> contentDidAppearEvent;
public static event Action<string> contentDidDisappearEvent;
public static event Action<string, int> currencyRequestSucceededEvent;
public static event Action<string> currencyRequestFailedEvent;
public static event Action spendCurrencySucceededEvent;
public static event Action<string> spendCurrencyFailedEvent;
public static event Action awardCurrencySucceededEvent;
public static event Action<string> awardCurrencyFailedEvent;
public static event Action<int> currencyEarnedEvent;

public static TapjoyIntegrationManager Instance { get; private set; }

int m_reconnectAttempts = 0;

/// <summary>
/// Keyed by placement id. ShowPlacementContent and IsPlacementContentAvailable only see placements
/// that were first requested through RequestPlacement.
/// </summary>
Dictionary<string, TJPlacement> m_requestedPlacements = new Dictionary<string,TJPlacement>();

void Awake()
{
// A second copy destroys its own GameObject and returns before subscribing. The Instance check in
// OnDestroy then stops that copy from clearing the live instance.
if (Instance != null) {
UnityEngine.Object.Destroy (this.gameObject);
return;
}
Instance = this;
UnityEngine.Object.DontDestroyOnLoad(this.gameObject);

Tapjoy.OnConnectSuccess += HandleConnectSuccess;
Tapjoy.OnConnectFailure += HandleConnectFailure;
}

void Start ()
{
AndroidJNIHelper.debug = false;

TJPlacement.OnRequestSuccess += TJPlacement_OnRequestSuccess;
TJPlacement.OnRequestFailure += TJPlacement_OnRequestFailure;
TJPlacement.OnContentReady += TJPlacement_OnContentReady;
TJPlacement.OnContentShow += TJPlacement_OnContentShow;
TJPlacement.OnContentDismiss += TJPlacement_OnContentDismiss;
TJPlacement.OnRewardRequest += TJPlacement_OnRewardRequest;
}

void OnDestroy()
{
if (Instance == this) {
Instance = null;

Tapjoy.OnConnectSuccess -= HandleConnectSuccess;
Tapjoy.OnConnectFailure -= HandleConnectFailure;

TJPlacement.OnRequestSuccess -= TJPlacement_OnRequestSuccess;
TJPlacement.OnRequestFailure -= TJPlacement_OnRequestFailure;
TJPlacement.OnContentReady -= TJPlacement_OnContentReady;
TJPlacement.OnContentShow -= TJPlacement_OnContentShow;
TJPlacement.OnContentDismiss -= TJPlacement_OnContentDismiss;
TJPlacement.OnRewardRequest -= TJPlacement_OnRewardRequest;
}
}

public static void Connect(string sdkKey, bool showDefaultEarnedCurrencyAlert = false, string userId = null)
{
// Calls Tapjoy.Connect only while not already connected.
if (!IsConnected) {
Tapjoy.Connect(sdkKey);
}
}

public static bool IsConnected { get { return Tapjoy.IsConnected; } }

void HandleConnectSuccess ()
{
// SetUserID is wrapped in a try because Game.instance.user may not be ready yet. If it throws,
// connect success is still reported.
try
{
Tapjoy.SetUserID(Game.instance.user.Id);
}
catch (System.Exception)
{
Log("Can't set id before reconnect");
}
if (connectCompleteEvent != null)
connectCompleteEvent(true);
}

void HandleConnectFailure ()
{
if (connectCompleteEvent != null)
connectCompleteEvent(false);
}

/// <summary>
/// Does nothing while disconnected, and nothing is cached then. The first call for an id creates
/// and caches the placement, and later calls request content again on the cached object.
/// </summary>
public void RequestPlacement(string placementId)
{
if (!IsConnected)
return;

if (!m_requestedPlacements.ContainsKey(placementId))
{
TJPlacement placement = TJPlacement.CreatePlacement(placementId);
placement.RequestContent();
m_requestedPlacements.Add(placementId, placement);
}
else
{
TJPlacement placement = m_requestedPlacements[placementId];
placement.RequestContent();
}
}

public void ShowPlacementContent(string placementId)
{
if (m_requestedPlacements.ContainsKey(placementId))
{
TJPlacement placement = m_requestedPlacements[placementId];
// Content is shown only when it is ready. Otherwise the call does nothing and reports nothing.
if (placement.IsContentReady())
placement.ShowContent();
}
}

/// <summary>
/// Returns false for any id not yet requested here.
/// </summary>
public bool IsPlacementContentAvailable(string placementId)
{
if (m_requestedPlacements.ContainsKey(placementId))
{
TJPlacement placement = m_requestedPlacements[placementId];
return placement.IsContentAvailable();
}
return false;
}

void TJPlacement_OnRequestSuccess (TJPlacement placement)
{
if (requestDidSucceedEvent != null)
requestDidSucceedEvent(placement.GetName());
}

void TJPlacement_OnRequestFailure (TJPlacement placement, string error)
{
if (requestDidFailEvent != null)
requestDidFailEvent(placement.GetName());
}

void TJPlacement_OnContentReady (TJPlacement placement)
{
if (contentIsReadyEvent != null)
contentIsReadyEvent(placement.GetName());
}

void TJPlacement_OnContentShow (TJPlacement placement)
{
if (contentDidAppearEvent != null)
contentDidAppearEvent(placement.GetName());
}

void TJPlacement_OnContentDismiss (TJPlacement placement)
{
if (contentDidDisappearEvent != null)
contentDidDisappearEvent(placement.GetName());
}

void TJPlacement_OnRewardRequest (TJPlacement placement, TJActionRequest request, string itemId, int quantity)
{
// The current local time is passed as a string along with the item id.
AppsFlyerWrapper.TrackOfferWall(itemId, System.DateTime.Now.ToString());
}

static void Log(string message)
{
}
}
}
