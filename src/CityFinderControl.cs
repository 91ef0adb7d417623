/*
 * Shows a full-screen list of cities the user can join and a way to create one. Start registers
 * for GetCitiesEvent before sending GetCities, so the reply fills the list view. The create button
 * checks the join cooldown, then opens a name popup. Accepting the popup sends a city command,
 * closes the popup and closes this window.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;

namespace Bellanor
{
	//----------------------------------------------------------------------------------------
	public class CityFinderControl : Control
	{
        public ButtonController exitButton;
        public ButtonController createButton;
        public TextMeshProUGUI topTitle;
        public TextMeshProUGUI emptyListText;
        public ListView listView;
        public TextInputPopupControl createCityPopupPrefab;
        private TextInputPopupControl _createCityPopupControl;
        private ServerCommand _command;

        //----------------------------------------------------------------
        protected override void Start()
        {
            base.Start();

            // Registered before the request is sent so the reply is caught.
            Game.instance.serverEventDispatcher.AddListener<GetCitiesEvent>(OnCitiesEvent);

            _command = new ServerCommand();
            _command.Send("command", "GetCities");

            topTitle.text = Game.instance.text.GetText("city_finder");
            createButton.text = Utils.FormatTitle(Game.instance.text.GetText("create"));

            createButton.onClick.AddListener(OnCreate);
            exitButton.onClick.AddListener(OnExit);

            Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Game.instance.serverEventDispatcher.RemoveListener<GetCitiesEvent>(OnCitiesEvent);
            createButton.onClick.RemoveListener(OnCreate);
            exitButton.onClick.RemoveListener(OnExit);
        }

        //------------------------------------------------------
        void OnCitiesEvent(object sender, NetworkEventDispatcher.EventArgs e)
        {
            // Each reply rebuilds the list from scratch. Every candidate dictionary becomes a City
            // filled by UpdateFrom, initialised with Init(null) and given the id from its _id key.
            // A null or empty list shows the no-cities message instead.
            listView.DeleteAll();
            GetCitiesEvent getCitiesEvent = e.evt as GetCitiesEvent;
            if (getCitiesEvent.candidates != null && getCitiesEvent.candidates.Count > 0)
            {
                emptyListText.text = string.Empty;
                foreach (Dictionary<string, object> city in getCitiesEvent.candidates)
                {
                    City newCity = new City();
                    newCity.UpdateFrom(city);
                    newCity.Init(null);
                    newCity.id = city["_id"] as string;
                    listView.AddItem(newCity);
                }
            }
            else
            {
                emptyListText.text = Game.instance.text.GetText("no_available_city_found");
            }
        }

        //------------------------------------------------------
        void OnCreate()
        {
            // canJoinCityLocalAt is cast to DateTime. While it is in the future, no popup opens
            // and the remaining time is reported as an error.
            DateTime cooldown = (DateTime)Game.instance.user.canJoinCityLocalAt;
            if (cooldown > DateTime.Now)
            {
                Game.instance.infoPanel.PushMessage(string.Format(Game.instance.text.GetText("warning_join_cooldown"), Utils.FormatTimeSpan((DateTime)Game.instance.user.canJoinCityLocalAt - DateTime.Now)), InfoPanel.MessageType.Error);
                return;
            }

            _createCityPopupControl = Clone(createCityPopupPrefab);
			_createCityPopupControl.topText.text = Game.instance.text.GetText("create_city_title");
			_createCityPopupControl.acceptButton.text = Game.instance.text.GetText("accept");
            // Accept starts disabled and is enabled only by the input listener below.
            _createCityPopupControl.acceptButton.interactable = false;
            // The warning shows cityJoinCooldown, in seconds, minus one minute; for example, 3660
            // gives about one hour.
            _createCityPopupControl.infoText.text = string.Format(Game.instance.text.GetText("create_city_warning"), Utils.FormatTimeSpan(DateTime.Now.AddSeconds(Game.instance.data.constants.cityJoinCooldown-60) - DateTime.Now));

            // allow accept only if cityname is at least 6 characters
            _createCityPopupControl.inputField.onValueChange.AddListener((string value) =>
            {
                string trimmedName = value.Trim();
                // Length is measured after trimming: "  abcde  " counts as 5 and stays disabled,
                // while 6 to 20 characters enable Accept.
                _createCityPopupControl.acceptButton.interactable = trimmedName.Length >= 6 && trimmedName.Length <= 20;
            });

            _createCityPopupControl.callback += (result) =>
            {

                // Only Accept is handled here; other actions do nothing in this callback.
                if (result.action == TextInputPopupControl.Result.Action.Accept)
                {
                    // A non-empty current city name sends CreateCity, and an empty one sends
                    // RenameCity. Both send the trimmed input.
                    if (!string.IsNullOrEmpty(Game.instance.user.City.name))
                    {
                        _command.Send("command", "CreateCity", "cityName", result.inputText.Trim());
                    }
                    else
                    {
                        _command.Send("command", "RenameCity", "cityName", result.inputText.Trim());

                    }
                    // Closes the popup and then this screen without waiting for a server reply.
                    WindowManager.instance.RemovePopupWindow();
                    OnExit();
                }
            };
            WindowManager.instance.SetPopupWindow(_createCityPopupControl, false, false);
        }

        //------------------------------------------------------
        void OnExit()
        {
            // Closes the current full-screen window.
            WindowManager.instance.RemoveCurrentFullScreenWindow();
        }
	}
}
