/*
 * Builds the login screen's status overlay. Init clones the login control under the window
 * manager's system content, stamps it with the build version (suffixed for dev builds) and clears
 * its progress display. Other code then drives the status text and slider through the setters, and
 * can open dev or start-option dialogs beside it. Shutdown destroys the login control and ends the
 * analytics loading phase.
 */
using UnityEngine;

namespace Bellanor
{
	public class ViewLogin : View
	{
		public ControlLogin ControlLoginPrefab;
		public ControlDevOptions ControlDevOptionsPrefab;
		public ControlStartOptions StartOptionsPrefab;
		private ControlLogin _controlLogin;

		protected override void OnViewInit()
		{
			_controlLogin = Control.Clone( ControlLoginPrefab );
			_controlLogin.SetParent(WindowManager.instance.systemContent);
			_controlLogin.versionText.text = Bootstrap.instance.buildSettings.GetVersion();

			if (Bootstrap.instance.buildSettings.IsDevVersion())
			{
				_controlLogin.versionText.text += " (dev)";
			}

			// Starts with the slider hidden and zeroed, so no progress shows until EnableSlider is
			// called.
			Reset();
		}

		public void Reset()
		{
			_controlLogin.statusSlider.gameObject.SetActive( false );
			_controlLogin.statusSlider.value = 0.0f;
			_controlLogin.statusText.text = string.Empty;
		}
		
		protected override void OnViewShutdown()
		{
			// The guard and nulling make a repeated shutdown harmless for the control, while
			// Analytics.EndLoading still runs on each call.
			if( _controlLogin != null )
			{
				Control.Destroy( _controlLogin );
				_controlLogin = null;
			}

			Analytics.EndLoading();
		}

		/// <summary>
		/// Each call clones a fresh dialog, and the caller owns it, since this view keeps no
		/// reference and does not destroy it at shutdown.
		/// </summary>
		public ControlDevOptions ShowControlDevOptions()
		{
			ControlDevOptions controlDevOptions = Control.Clone( ControlDevOptionsPrefab );
			controlDevOptions.SetParent(WindowManager.instance.systemContent);
			
			return controlDevOptions;
		}

		public ControlStartOptions ShowStartOptions()
		{
			ControlStartOptions startOptions = Control.Clone( StartOptionsPrefab );
			startOptions.SetParent(WindowManager.instance.systemContent);

			return startOptions;
		}

		/// <summary>
		/// These setters dereference _controlLogin, so they work only between OnViewInit and
		/// OnViewShutdown.
		/// </summary>
		public void SetStatusText( string text )
		{
			_controlLogin.statusText.text = text;
		}
		
		public void SetSliderValue( float value )
		{
			_controlLogin.statusSlider.value = value;
		}
		
		public void EnableSlider( bool enable )
		{
			_controlLogin.statusSlider.gameObject.SetActive( enable );
		}
    }
}
