/*
 * Wraps the Tapjoy offer wall for the "OfferForGems" placement. Initialize hooks handlers onto
 * Tapjoy events and connects, and the connect result sets isEnabled. RequestFreeOffers stores a
 * callback and asks for the placement. The request handlers answer that callback once, with false
 * on failure or when no content is available and true when content is ready, then clear it.
 * ShowFreeOffers stores a completion action and shows the content. Sound is muted while the
 * content is on screen, and the action runs once when the content disappears.
 */
using UnityEngine;

namespace Bellanor {

	public class AdNetworks : MonoBehaviour {

		public delegate void OnCanShowContent( bool canShow );

		/// <summary>
		/// Pending answer for the latest RequestFreeOffers. A new request overwrites one that has
		/// not been answered yet.
		/// </summary>
		private OnCanShowContent _canShowContentCallback;
		private System.Action _showOfferFinished;

		private System.Action adCompletedCallback;

		[HideInInspector]
		public AdNetworks() {
			isInitializing = false;
			isEnabled = false;
		}

		public bool isInitializing { get; set; }
		public bool isEnabled { get; set; }

		public void Initialize() {
			// The shown code never resets isInitializing, so repeated calls do not subscribe the
			// handlers twice. A second subscription would make every event fire its handler twice.
			if( !isInitializing ) {
				isInitializing = true;

				// Tapjoy
				TapjoyIntegrationManager.connectCompleteEvent += this.onTapjoyInitialized;
				TapjoyIntegrationManager.requestDidSucceedEvent += this.onTapjoyRequestSuccess;
				TapjoyIntegrationManager.requestDidFailEvent += this.onTapjoyRequestFail;
				TapjoyIntegrationManager.contentIsReadyEvent += this.onTapjoyContentIsReady;
				TapjoyIntegrationManager.contentDidAppearEvent += this.onTapjoyContentAppeared;
				TapjoyIntegrationManager.contentDidDisappearEvent += this.onTapjoyContentDisappeared;
				TapjoyIntegrationManager.currencyEarnedEvent += this.onTapjoyCurrencyEarned;

				TapjoyIntegrationManager.Connect( "YOUR_TAPJOY_SDK_KEY", false, Game.instance.user.Id );
			}
		}

    /// <summary>
    /// Later Tapjoy events still log and restore sound, but they have nothing left to call.
    /// </summary>
    public void ResetCallbacks() {
     _canShowContentCallback = null;
     _showOfferFinished = null;
    }

		public void RequestFreeOffers( OnCanShowContent canShowContentCallback ) {
			// Until connect succeeds, the request is dropped and the callback is never called, not
			// even with false.
			if( isEnabled ) {
				_canShowContentCallback = canShowContentCallback;
				TapjoyIntegrationManager.Instance.RequestPlacement( "OfferForGems" );
			}
		}

		public void ShowFreeOffers( System.Action showCompleted ) {
			if( isEnabled ) {
				_showOfferFinished = showCompleted;
				TapjoyIntegrationManager.Instance.ShowPlacementContent( "OfferForGems" );
			}
		}

		private void onTapjoyInitialized( bool success ) {
			Logger.Log( LogCategory.AdNetworks, "onTapjoyInitialized: {0}", success );
			isEnabled = success;
		}

		private void onTapjoyRequestSuccess( string placement ) {
			Logger.Log( LogCategory.AdNetworks, "onTapjoyRequestSuccess: {0}", placement );

			// When content is available, the answer waits for onTapjoyContentIsReady, which
			// reports true.
			if( !TapjoyIntegrationManager.Instance.IsPlacementContentAvailable( placement ) ) {
				if( _canShowContentCallback != null ) {
					_canShowContentCallback( false );
				}
				_canShowContentCallback = null;
			}
		}

		private void onTapjoyRequestFail( string placement ) {
			Logger.Log( LogCategory.AdNetworks, "onTapjoyRequestFail: {0}", placement );

			if( _canShowContentCallback != null ) {
				_canShowContentCallback( false );
			}
			_canShowContentCallback = null;
		}

		private void onTapjoyContentIsReady( string placement ) {
			Logger.Log( LogCategory.AdNetworks, "onTapjoyContentIsReady: {0}", placement );

			if( _canShowContentCallback != null ) {
				_canShowContentCallback( true );
			}
			_canShowContentCallback = null;
		}

		private void onTapjoyContentAppeared( string placement ) {
			Logger.Log( LogCategory.AdNetworks, "onTapjoyContentAppeared: {0}", placement );
			// Both bus groups stay muted until onTapjoyContentDisappeared unmutes them.
			Game.instance.soundManager.MuteUnmuteSoundBuses( true );
			Game.instance.soundManager.MuteUnmuteMusicBuses( true );
		}

		private void onTapjoyContentDisappeared( string placement ) {
			Logger.Log( LogCategory.AdNetworks, "onTapjoyContentDisappeared: {0}", placement );
			Game.instance.soundManager.MuteUnmuteSoundBuses( false );
			Game.instance.soundManager.MuteUnmuteMusicBuses( false );
			// The completion action runs only after sound is restored.
			if( _showOfferFinished != null ) {
				_showOfferFinished();
			}
			_showOfferFinished = null;
		}

		private void onTapjoyCurrencyEarned( int amount ) {
		}
	}
}
