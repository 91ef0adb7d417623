/*
 * Sets up the developer login panel. Initialize fills the server, data server, user, language and
 * promo fields from the cookie store, or from fixed defaults outside dev builds. It also builds
 * one toggle per template setting and wires four login buttons. Each button copies the panel's
 * values into Game.instance through UpdateStartUpInfo, records a login type in the cookie store,
 * flushes it and destroys the component. Shutdown then removes the button listeners and fires
 * onClose. The template toggles act as a radio group that copies the chosen entry's server and
 * data addresses into the text fields.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace Bellanor
{
	public class ControlDevOptions : Control
	{
        /// <summary>
        /// Placeholder put in the password field. OnDevButton stores a new password hash only when
        /// the field no longer holds exactly this text, so leaving the field untouched keeps any
        /// hash saved earlier.
        /// </summary>
        public const string defaultPasswordString = "_!_!_!_!_!_!_";

        public InputField textServer;
        public InputField textDataServer;

        public RectTransform loginPanel;
        public InputField textUser;
        public InputField textPassword;
        public InputField textPromo;
        public InputField textLanguage;
        public Button buttonDev;
        public Button buttonAuto;
        public Button buttonFacebook;
        public Button buttonDeviceId;
		public Toggle clearBundlesCache;

        public RectTransform devPanel;
        public RectTransform panelTemplateContent;
        public Toggle toggleTemplateDefault;
        /// <summary>
        /// Set in the inspector. At Initialize, entry 0 has its ip and data replaced with the
        /// built-in defaults and reuses toggleTemplateDefault; every later entry gets a cloned
        /// toggle.
        /// </summary>
        public TemplateSetting[] templateSettings;

		/// <summary>
		/// Invoked with this instance from Shutdown through Utils.Fire.
		/// </summary>
		public Action<ControlDevOptions> onClose;

        [Serializable]
        public struct TemplateSetting
        {
            public string name;
            public string ip;
            public string data;
            /// <summary>
            /// Filled at runtime by Initialize and hidden from the inspector; OnTemplateChanged
            /// finds the chosen entry by comparing this reference.
            /// </summary>
            [HideInInspector]
            public Toggle toggle;
        }

        protected override void Initialize()
        {
            // Dev builds reopen with the addresses UpdateStartUpInfo last saved under these same
            // cookie keys; other builds always start from the defaults.
            if (Bootstrap.instance.buildSettings.IsDevVersion())
            {
                textServer.text = Game.instance.gameCookie.GetString("ccserver", "wss://game-server.example");
                textDataServer.text = Game.instance.gameCookie.GetString("ccdataserver", Game.DATA_DEFAULT_SERVER);
            }
            else
            {
                textServer.text = "wss://game-server.example";
                textDataServer.text = Game.DATA_DEFAULT_SERVER;
            }
            textUser.text = Game.instance.gameCookie.GetString("loginTypeDevUser", string.Empty);
            textPassword.text = defaultPasswordString;
            textLanguage.text = Game.instance.gameCookie.GetString("devOnlyDefaultLanguage", "en");
            // This only hides the data server field: its text is still set here and is still
            // copied into Game.instance by UpdateStartUpInfo.
            if(Bootstrap.instance.buildSettings.forceEmbedFat)
            {
                textDataServer.gameObject.SetActive(false);
            }
            textPromo.text = Game.instance.gameCookie.GetString("promocode", string.Empty);

			if (templateSettings.Length > 0)
            {
                for (int i = 0; i < templateSettings.Length; i++)
                {
                    Toggle obj;
                    if (i == 0)
                    {
                        // TemplateSetting is a struct, so the element is copied out, changed and
                        // written back; changing fields on the copy alone would leave the array as
                        // it was.
                        TemplateSetting ts = new TemplateSetting();
                        ts = templateSettings[i];
                        ts.ip = "wss://game-server.example";
                        ts.data = Game.DATA_DEFAULT_SERVER;
                        templateSettings[i] = ts;
                        obj = toggleTemplateDefault;
                    }
                    else
                    {
                        // Each clone is named after its entry and parented under
                        // panelTemplateContent, so the toggles follow array order.
                        GameObject groupItem = Instantiate(toggleTemplateDefault.gameObject) as GameObject;
                        groupItem.name = templateSettings[i].name;
                        SetParent(groupItem.GetComponent<RectTransform>(), panelTemplateContent);
                        obj = groupItem.GetComponent<Toggle>();
                    }
                    // Assigning through the array index writes straight into the struct element
                    // held in the array.
                    templateSettings[i].toggle = obj;
                    obj.GetComponentInChildren<Text>().text = templateSettings[i].name;
                    // obj is declared inside the loop body, so each listener captures its own
                    // toggle rather than the one from the last pass.
                    obj.onValueChanged.AddListener(delegate(bool value)
                    {
                        OnTemplateChanged(obj);
                    });
                }
            }

            buttonDev.onClick.AddListener(OnDevButton);
            buttonAuto.onClick.AddListener(OnAutoButton);
            buttonFacebook.onClick.AddListener(OnFacebook);
            buttonDeviceId.onClick.AddListener(OnDeviceId);
            // Inside the Facebook canvas, only the Facebook button and the remaining fields stay
            // visible; when Facebook is disabled, its button is the one hidden.
            if (AuthenticationManager.instance.facebookEnable)
            {
                if (AuthenticationManager.instance.insideFacebookCanvas)
                {
                    buttonDev.gameObject.SetActive(false);
                    buttonAuto.gameObject.SetActive(false);
                    buttonDeviceId.gameObject.SetActive(false);
                    textUser.gameObject.SetActive(false);
                    textPassword.gameObject.SetActive(false);
                }
            }
            else
            {
                buttonFacebook.gameObject.SetActive(false);
            }   
        }

        protected override void Shutdown()
        {
            buttonDev.onClick.RemoveListener(OnDevButton);
            buttonAuto.onClick.RemoveListener(OnAutoButton);
            buttonFacebook.onClick.RemoveListener(OnFacebook);
            buttonDeviceId.onClick.RemoveListener(OnDeviceId);
            Utils.Fire(onClose, this);
        }

        /// <summary>
        /// Switching one toggle on switches all the others off. Those re-enter this handler through
        /// onValueChanged but do nothing, because isOn is then false. Switching a toggle off by
        /// itself changes no field. Example: with three templates, turning on entry 2 copies its ip
        /// and data into the two fields and turns off entries 0 and 1.
        /// </summary>
        private void OnTemplateChanged(Toggle toggle)
        {
            if (toggle.isOn)
            {
                for (int i = 0; i < templateSettings.Length; i++)
                {
                    if (templateSettings[i].toggle == toggle)
                    {
                        textServer.text = templateSettings[i].ip;
                        textDataServer.text = templateSettings[i].data;
                    }
                    else
                    {
                        templateSettings[i].toggle.isOn = false;
                    }
                }
            }
        }

		/// <summary>
		/// Destroys only this component, not its game object.
		/// </summary>
		private void OnExit()
		{
            Destroy(this);
		}

        private void OnDeviceId()
        {
            UpdateStartUpInfo();
            Game.instance.gameCookie.SetString("loginTypeName", "device");
            Game.instance.gameCookie.Flush();
			OnExit();
        }

        private void OnFacebook()
        {
            UpdateStartUpInfo();
            Game.instance.gameCookie.SetString("loginTypeName", "facebook");
            Game.instance.gameCookie.Flush();
            OnExit();
        }

        /// <summary>
        /// Writes no loginTypeName, so whichever login type was stored before is kept.
        /// </summary>
        private void OnAutoButton()
        {
            UpdateStartUpInfo();
            Game.instance.gameCookie.Flush();
            OnExit();
        }

        private void OnDevButton()
        {
            UpdateStartUpInfo();
            Game.instance.gameCookie.SetString("loginTypeName", "dev");
            Game.instance.gameCookie.SetString("loginTypeDevUser", textUser.text);
            // Only the MD5 hash of a changed password is written to the cookie store, never the
            // typed text.
            if (textPassword.text != defaultPasswordString)
            {
                Game.instance.gameCookie.SetString("loginTypeDevPassword", Md5.Hash(textPassword.text).ToString());
            }
            Game.instance.gameCookie.Flush();
            OnExit();
        }

        /// <summary>
        /// Acts only while devPanel is active in the hierarchy. Otherwise Game.instance keeps its
        /// current addresses, language and cheat setting, and the callers write only their own
        /// keys.
        /// </summary>
        private void UpdateStartUpInfo()
        {
            if (devPanel.gameObject.activeInHierarchy)
            {
				Game.instance.clearBundlesCache = clearBundlesCache.isOn;
                // Cheats are on in every dev build; in other builds they are on only when the
                // promo field equals one fixed code.
                Game.instance.allowCheats = textPromo.text == "number1" || Bootstrap.instance.buildSettings.IsDevVersion();
                Game.instance.serverAddress = textServer.text;
                Game.instance.dataServerAddress = textDataServer.text;
                Game.instance.gameCookie.SetString("devOnlyDefaultLanguage", textLanguage.text);
                Game.instance.defaultLanguage = textLanguage.text;
                // Addresses are saved only in dev builds, matching Initialize, which reads them
                // back only there.
                if (Bootstrap.instance.buildSettings.IsDevVersion())
                {
                    Game.instance.gameCookie.SetString("ccserver", Game.instance.serverAddress);
                    Game.instance.gameCookie.SetString("ccdataserver", Game.instance.dataServerAddress);
                }
                Game.instance.gameCookie.SetString("promocode", textPromo.text);
            }
        }
	}
}
