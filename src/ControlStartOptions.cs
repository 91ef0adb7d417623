/*
 * Start screen: the play or sign-in button sets a default authentication and destroys the
 * component. A hidden click sequence on the advance button instead sets showDevOption and closes
 * without choosing a login. Shutdown fires onClose, and showDevOption stays readable afterwards.
 */
using System;
using Bellanor;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class ControlStartOptions : Control
	{
        public ButtonController buttonStart;
        public ButtonController buttonFacebook;
        public Button buttonAdvance;

        public Action<ControlStartOptions> onClose;

        public bool showDevOption { get; private set; }

        private int _advanceClickCount;
        private bool _advanceEnable;

		protected override void Initialize()
		{
            showDevOption = false;
            buttonStart.text = Game.instance.text.GetText("play", true);
            buttonFacebook.text = Game.instance.text.GetText("signin", true);
            var AuthenticationFacebook = AuthenticationManager.instance.Get<AuthenticationFacebook>();
            // When there is no Facebook authentication, the device is already logged in, or the
            // game runs inside the Facebook canvas, only the start button shows, and it runs
            // OnFacebookButton.
            if(AuthenticationFacebook == null || AuthenticationFacebook.IsDeviceLogged() || AuthenticationManager.instance.insideFacebookCanvas)
            {
                buttonFacebook.gameObject.SetActive(false);
                buttonStart.onClick.AddListener(OnFacebookButton);
            }
            else
            {
                buttonStart.onClick.AddListener(OnStartButton);
                buttonFacebook.onClick.AddListener(OnFacebookButton);
            }
            buttonAdvance.onClick.AddListener(OnAdvanceButton);
		}

		protected override void Shutdown()
		{
            Utils.Fire(onClose, this);
            buttonStart.onClick.RemoveListener(OnStartButton);
            buttonStart.onClick.RemoveListener(OnFacebookButton);
            buttonAdvance.onClick.RemoveListener(OnAdvanceButton);
		}

		private void OnExit()
		{
            Destroy(this);
		}

        /// <summary>
        /// If advance has been clicked exactly five times, this press arms the hidden sequence
        /// instead of logging in.
        /// </summary>
        private void OnFacebookButton()
        {
            if(_advanceClickCount == 5)
            {
                _advanceEnable = true;
            }
            else
            {
                AuthenticationManager.instance.SetDefault(AuthenticationManager.instance.Get<AuthenticationFacebook>());
                OnExit();
            }
        }

        private void OnStartButton()
        {
            if (_advanceClickCount == 5)
            {
                _advanceEnable = true;
            }
            else
            {
                AuthenticationManager.instance.SetDefault(AuthenticationManager.instance.Get<AuthenticationDevice>());
                OnExit();
            }
        }

        /// <summary>
        /// Sequence: five advance clicks, then a start or sign-in press to arm, then two more
        /// advance clicks bring the count to 7 with the flag set. Six or more clicks before the
        /// press means no arming, since the press then logs in and exits.
        /// </summary>
        private void OnAdvanceButton()
        {
            _advanceClickCount++;
            if(_advanceClickCount == 7 && _advanceEnable)
            {
                showDevOption = true;
                OnExit();
            }
        }
	}
}
