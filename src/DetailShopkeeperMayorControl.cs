/*
 * Runs the mayor panel for the user's city: a minimum player level stepper with a private toggle,
 * a carousel of candidate buildings for the mayor's pick, and a carousel of city emblems. Start
 * wires every handler and fills the labels from Game.instance.user.City. The arrows move an index
 * through _buildingsData. Confirm sends the pick and starts a cooldown, which Update counts down
 * on the confirm button. The level is held only in minPlayerLevelText while the panel is open, and
 * OnDestroy sends it once if a handler raised minPlayerLevelHasChanged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bellanor {
    public class DetailShopkeeperMayorControl : Control {
        public TMPro.TextMeshProUGUI cityName;
        public UnityEngine.UI.Text asianFallbackName;
        public TMPro.TextMeshProUGUI minPlayerLevelTitle;
        public TMPro.TextMeshProUGUI minPlayerLevelText;
        public ButtonController addButton;
        public LongPress addLongPress;
        public ButtonController minusButton;
        public LongPress minusLongPress;
        public TMPro.TextMeshProUGUI privateTitle;
        public ButtonToggleController privateButton;
        public TMPro.TextMeshProUGUI preferredBuildingTitle;
        public TMPro.TextMeshProUGUI preferredBuilding;
        public TMPro.TextMeshProUGUI percentOffInvestments;
        public ImageLoader buildingImage;
        public ButtonController leftArrowButton;
        public ButtonController rightArrowButton;

        public ButtonController confirmButton;
        public UnityEngine.UI.Image timeIcon;

        public TMPro.TextMeshProUGUI cityEmblemTitle;
        public ImageLoader cityEmblem;
        public ButtonController cityEmblemApplyButton;
        public ButtonController emblemLeftArrowButton;
        public ButtonController emblemRightArrowButton;

        ServerCommand _command = new ServerCommand();

        /// <summary>
        /// Raised by add, minus and the private toggle. OnDestroy sends SetCityMinLevel only when
        /// it is true.
        /// </summary>
        bool minPlayerLevelHasChanged = false;

        /// <summary>
        /// The level lives in the label text, so text that is not a whole number reads as 0. The
        /// setter only writes the label when the value differs.
        /// </summary>
        private long minPlayerLevel
        {
            get
            {
                try
                {
                    return Convert.ToInt64(minPlayerLevelText.text);
                }
                catch
                {
                    return 0;
                }
            }

            set
            {
                if (minPlayerLevel != value)
                {
                    minPlayerLevelText.text = value.ToString();
                }
            }
        }

        /// <summary>
        /// Holds the candidate buildings: next improvements first, then any current improvement
        /// whose family is not already listed.
        /// </summary>
        List<ImprovementData> _buildingsData = new List<ImprovementData>();

        /// <summary>
        /// _mayorPick is the confirmed pick from city data and _shownPick is what the carousel
        /// shows. Confirm is enabled only when there is no pick or the two differ. _mayorPickIndex
        /// is -1 when IndexOf does not find the pick, and the arrows then do nothing.
        /// </summary>
        ImprovementData _mayorPick = null;
        int _mayorPickIndex = 0;
        bool _showTimer = false;
        ImprovementData _shownPick;

        /// <summary>
        /// Index shown in the emblem carousel. It wraps within 0..cityEmblems inclusive and is only
        /// sent to the server on apply.
        /// </summary>
        long _currentEmblem = 0;

        protected override void Start()
        {
            base.Start();

            addButton.onClick.AddListener(OnAdd);
            addLongPress.onLongPressStart += OnAddLongPressStart;
            addLongPress.onLongPressEnd += OnAddLongPressEnd;

            minusButton.onClick.AddListener(OnMinus);
            minusLongPress.onLongPressStart += OnMinusLongPressStart;
            minusLongPress.onLongPressEnd += OnMinusLongPressEnd;

            privateButton.onToggled += OnPrivate;

            leftArrowButton.onClick.AddListener(OnLeftArrow);
            rightArrowButton.onClick.AddListener(OnRightArrow);

            confirmButton.onClick.AddListener(OnConfirm);
            confirmButton.text = Game.instance.text.GetText("confirm");

            _currentEmblem = (long)Game.instance.user.City.emblem;

            cityEmblemApplyButton.onClick.AddListener(OnCityEmblemApply);
            emblemLeftArrowButton.onClick.AddListener(OnEmblemLeftArrow);
            emblemRightArrowButton.onClick.AddListener(OnEmblemRightArrow);
            cityEmblemApplyButton.text = Game.instance.text.GetText("confirm");
            cityEmblemTitle.text = Game.instance.text.GetText("city_emblem");
            // The handler ignores its arguments, so calling it once with nulls loads the stored
            // emblem right away.
            Game.instance.user.City.emblem.onChange += OnCityEmblemChanged;
            OnCityEmblemChanged(null, null);
            
            minPlayerLevelTitle.text = Game.instance.text.GetText("min_player_level");
            privateTitle.text = Game.instance.text.GetText("private");
            preferredBuildingTitle.text = Game.instance.text.GetText("mayors_choice");
            // The discount fraction is scaled to a percentage for display, e.g. 0.1 becomes 10.
            percentOffInvestments.text = string.Format(Game.instance.text.GetText("mayor_percent_off_investments"), Game.instance.data.constants.cityMayorPickDiscount * 100);

            // Only one of the two labels keeps text. Asian-script names go to the
            // UnityEngine.UI.Text fallback.
            if (Game.instance.IsAsianLanguage(Game.instance.user.City.name))
            {
                cityName.text = string.Empty;
                asianFallbackName.text = Game.instance.user.City.name;
            }
            else
            {
                cityName.text = Game.instance.user.City.name;
                asianFallbackName.text = string.Empty;
            }
            
            minPlayerLevelText.text = Game.instance.user.City.minLevel.ToString();
            // A stored minLevel of 0 means private, and the stepper is then disabled.
            privateButton.isToggled = Game.instance.user.City.minLevel == 0;
            privateButton.text = (privateButton.isToggled ? Game.instance.text.GetText("on") : Game.instance.text.GetText("off"));

            addButton.interactable = !privateButton.isToggled;
            minusButton.interactable = !privateButton.isToggled;

            // This must run before the IndexOf lookups and the _buildingsData[0] access below.
            UpdateBuildingsData();
            if (!String.IsNullOrEmpty(Game.instance.user.City.mayorPick))
            {
                buildingImage.LoadAsync("icon_building_" + Game.instance.user.City.mayorPick);

                // Prefers the next improvement of the picked family and falls back to the picked
                // improvement itself. If both are null, the label is left unset and the index
                // stays 0.
                _mayorPick = Game.instance.user.City.GetNextFamilyImprovementData(Game.instance.user.City.mayorPick);
                if (_mayorPick == null)
                {
                    _mayorPick = Game.instance.user.City.GetImprovementData(Game.instance.user.City.mayorPick);
                    if (_mayorPick != null)
                    {
                        preferredBuilding.text = Game.instance.data.FindImprovementName(_mayorPick).FormatTitle();
                        _mayorPickIndex = _buildingsData.IndexOf(_mayorPick);
                    }
                }
                else
                {
                    preferredBuilding.text = Game.instance.data.FindImprovementName(_mayorPick).FormatTitle();
                    _mayorPickIndex = _buildingsData.IndexOf(_mayorPick);
                }

                _shownPick = _mayorPick;

                // The cooldown constant is multiplied by 1000 before it is added to mayorLastPick,
                // e.g. a cooldown of 3600 adds 3,600,000. The controls unlock only once that
                // moment has passed.
                var changeTime = Utils.FromUnixTime(Game.instance.user.City.mayorLastPick + Game.instance.data.constants.cityMayorPickCooldown * 1000).ToLocalTime();
                UpdateButtons(changeTime <= DateTime.Now);
            }
            else
            {
                // With no pick yet, the first candidate is shown, which needs at least one entry
                // in _buildingsData.
                _mayorPickIndex = 0;
                var improvementData = _buildingsData[_mayorPickIndex];
                preferredBuilding.text = Game.instance.data.FindImprovementName(improvementData);
                buildingImage.LoadAsync("icon_building_" + improvementData.family);

                UpdateButtons(true);
            }
        }

        private void OnConfirm()
        {
            // Sends the family of the shown building, not its uid. mayorLastPick is then set
            // locally to now, so the cooldown starts without waiting for a server reply.
            _command.Send("command", "SetCityMayorPick",
                          "family", _buildingsData[_mayorPickIndex].family);

            Game.instance.user.City.mayorLastPick.Set(Utils.NowUnixTime());

            UpdateButtons(false);
        }

        /// <summary>
        /// Confirm also needs a building different from the confirmed pick. Deactivating shows the
        /// time icon and sets _showTimer, which makes Update draw the countdown.
        /// </summary>
        public void UpdateButtons(bool activate)
        {
            confirmButton.interactable = activate && ((_mayorPick == null) || (_shownPick != _mayorPick));
            leftArrowButton.interactable = activate;
            rightArrowButton.interactable = activate;

            _showTimer = !activate;
            timeIcon.gameObject.SetActive(!activate);
        }

        /// <summary>
        /// Unsubscribes from every event it hooked. It then sends the pending level and mirrors it
        /// into city data.
        /// </summary>
        protected override void OnDestroy()
        {
            addButton.onClick.RemoveListener(OnAdd);
            addLongPress.onLongPressStart -= OnAddLongPressStart;
            addLongPress.onLongPressEnd -= OnAddLongPressEnd;

            minusButton.onClick.RemoveListener(OnMinus);
            minusLongPress.onLongPressStart -= OnMinusLongPressStart;
            minusLongPress.onLongPressEnd -= OnMinusLongPressEnd;

            privateButton.onToggled -= OnPrivate;

            leftArrowButton.onClick.RemoveListener(OnLeftArrow);
            rightArrowButton.onClick.RemoveListener(OnRightArrow);

            emblemLeftArrowButton.onClick.RemoveListener(OnEmblemLeftArrow);
            emblemRightArrowButton.onClick.RemoveListener(OnEmblemRightArrow);

            cityEmblemApplyButton.onClick.RemoveListener(OnCityEmblemApply);
            Game.instance.user.City.emblem.onChange -= OnCityEmblemChanged;

            if (minPlayerLevelHasChanged)
            {
                _command.Send("command", "SetCityMinLevel", "minLevel", minPlayerLevel);
                Game.instance.user.City.minLevel.Set(minPlayerLevel);
            }
        }

        /// <summary>
        /// Steps up, then clamps to maximumFameLevel. With a maximum of 50, a step from 50 writes
        /// 51 to the label and the clamp writes 50 back.
        /// </summary>
        private void OnAdd()
        {
            minPlayerLevel++;
            if (minPlayerLevel > Game.instance.data.constants.maximumFameLevel)
                minPlayerLevel = Game.instance.data.constants.maximumFameLevel;

            minPlayerLevelHasChanged = true;
        }

        /// <summary>
        /// Clamps at 1, so the stepper never reaches 0. Only the private toggle sets 0.
        /// </summary>
        private void OnMinus()
        {
            minPlayerLevel--;
            if (minPlayerLevel < 1)
                minPlayerLevel = 1;

            minPlayerLevelHasChanged = true;
        }

        /// <summary>
        /// Turning private on disables the stepper and sets the level to 0. Turning it off
        /// re-enables the stepper and sets 1. City data changes immediately, but the server is told
        /// only in OnDestroy through the flag.
        /// </summary>
        private void OnPrivate()
        {
            if (privateButton.isToggled)
            {
                privateButton.text = Game.instance.text.GetText("on");

                addButton.interactable = false;
                minusButton.interactable = false;

                Game.instance.user.City.minLevel.Set(0);
                minPlayerLevel = 0;
            }
            else
            {
                // isToggled is false in this branch, so both buttons become interactable.
                addButton.interactable = !privateButton.isToggled;
                minusButton.interactable = !privateButton.isToggled;

                privateButton.text = Game.instance.text.GetText("off");

                Game.instance.user.City.minLevel.Set(1);
                minPlayerLevel = 1;
            }
            minPlayerLevelHasChanged = true;
        }

        private void OnLeftArrow()
        {
            if (_mayorPickIndex != -1)
            {
                _mayorPickIndex--;
                if (_mayorPickIndex < 0)
                {
                    _mayorPickIndex = _buildingsData.Count - 1;
                }
                
                _shownPick = _buildingsData[_mayorPickIndex];
                buildingImage.LoadAsync("icon_building_" + _shownPick.family);
                preferredBuilding.text = Game.instance.data.FindImprovementName(_shownPick).FormatTitle();

                confirmButton.interactable = (_mayorPick == null) || (_shownPick != _mayorPick);
            }
        }

        private void OnRightArrow()
        {
            if (_mayorPickIndex != -1)
            {
                _mayorPickIndex++;
                if (_mayorPickIndex >= _buildingsData.Count)
                {
                    _mayorPickIndex = 0;
                }
                
                _shownPick = _buildingsData[_mayorPickIndex];
                buildingImage.LoadAsync("icon_building_" + _shownPick.family);
                preferredBuilding.text = Game.instance.data.FindImprovementName(_shownPick).FormatTitle();

                confirmButton.interactable = (_mayorPick == null) || (_shownPick != _mayorPick);
            }
        }

        /// <summary>
        /// _timer and _lastTimer are shared by the add and minus long presses. Each press end
        /// resets both so the next press counts from zero.
        /// </summary>
        float _timer;
        private bool _addLongPress = false;
        /// <summary>
        /// Removing the click listener during a long press stops the release from adding one extra
        /// step. The end handler restores it.
        /// </summary>
        private void OnAddLongPressStart()
        {
            _addLongPress = true;
            addButton.onClick.RemoveListener(OnAdd);
        }

        private void OnAddLongPressEnd()
        {
            _addLongPress = false;
            _timer = 0;
            _lastTimer = 0;
            addButton.onClick.AddListener(OnAdd);
        }

        private bool _minusLongPress;
        private void OnMinusLongPressStart()
        {
            _minusLongPress = true;
            minusButton.onClick.RemoveListener(OnMinus);
        }

        private void OnMinusLongPressEnd()
        {
            _minusLongPress = false;
            _timer = 0;
            _lastTimer = 0;
            minusButton.onClick.AddListener(OnMinus);
        }

        /// <summary>
        /// Repeat rate while held: 10 steps per second, one every 0.1 s.
        /// </summary>
        float _pointsPerSeconds = 10;
        float _lastTimer = 0;

        /// <summary>
        /// Improvements are looked up by uid. A current improvement is added only when no listed
        /// entry shares its family.
        /// </summary>
        void UpdateBuildingsData()
        {
            _buildingsData.Clear();

            foreach (var improvementUid in Game.instance.user.City.nextImprovementsUid)
            {
                _buildingsData.Add(Game.instance.data.Improvements[improvementUid]);
            }

            foreach (var improvementUid in Game.instance.user.City.currentImprovementsUid)
            {
                var currentImprovement = Game.instance.data.Improvements[improvementUid];
                if (_buildingsData.SingleOrDefault(x => x.family == currentImprovement.family) == null)
                    _buildingsData.Add(currentImprovement);
            }
        }

        /// <summary>
        /// Emblem assets are numbered from 1 with two digits, so emblem 0 loads "clan_emblem_01".
        /// This shows the city's stored emblem, not _currentEmblem.
        /// </summary>
        void OnCityEmblemChanged(object sender, CallbackArg e)
        {
            cityEmblem.LoadAsync (String.Format ("clan_emblem_{0:D2}", (long)Game.instance.user.City.emblem + 1));
        }

        /// <summary>
        /// Going below 0 wraps to cityEmblems, which gives cityEmblems + 1 positions in all.
        /// </summary>
        void OnEmblemLeftArrow()
        {
            _currentEmblem--;
            if (_currentEmblem < 0)
            {
                _currentEmblem = Game.instance.data.Constants.cityEmblems;
            }
            RefreshEmblem();
        }

        /// <summary>
        /// Going past cityEmblems wraps back to 0.
        /// </summary>
        void OnEmblemRightArrow()
        {
            _currentEmblem++;

            if (_currentEmblem > Game.instance.data.Constants.cityEmblems)
            {
                _currentEmblem = 0;
            }
            RefreshEmblem();
        }

        void RefreshEmblem()
        {
            cityEmblem.LoadAsync (String.Format ("clan_emblem_{0:D2}", _currentEmblem + 1));
        }

        /// <summary>
        /// Sends the shown index. The stored emblem image refreshes when the city's emblem onChange
        /// fires.
        /// </summary>
        void OnCityEmblemApply()
        {
            Game.instance.ServerSend("command", "ChangeCityEmblem",
                                     "emblem", _currentEmblem);
        }

        /// <summary>
        /// While a button is held, steps are owed for the time since _lastTimer. Convert.ToInt64
        /// rounds to the nearest whole number: at _timer 0.06 and _lastTimer 0, 0.6 rounds to 1
        /// step and _lastTimer moves to 0.1.
        /// </summary>
        void Update()
        {
            if (_addLongPress)
            {
                _timer += Time.deltaTime;

                float time = 1f/_pointsPerSeconds;
                long qtd = Convert.ToInt64((_timer - _lastTimer)/time);
                for (int i = 0; i < qtd; i++)
                    OnAdd();

                if (qtd > 0)
                    _lastTimer += qtd * time;
            }
            else if (_minusLongPress)
            {
                _timer += Time.deltaTime;

                float time = 1f/_pointsPerSeconds;
                long qtd = Convert.ToInt64((_timer - _lastTimer)/time);
                for (int i = 0; i < qtd; i++)
                    OnMinus();

                if (qtd > 0)
                    _lastTimer += qtd * time;
            }

            // While the countdown is shown, the confirm text is the remaining time. Once it
            // expires, the text is restored and UpdateButtons(true) clears _showTimer.
            var changeTime = Utils.FromUnixTime(Game.instance.user.City.mayorLastPick + Game.instance.data.constants.cityMayorPickCooldown * 1000).ToLocalTime();
            if (_showTimer)
            {
                if (changeTime > DateTime.Now)
                {
                    confirmButton.text = (changeTime - DateTime.Now).FormatTimeSpan();
                }
                else
                {
                    confirmButton.text = Game.instance.text.GetText("confirm");
                    UpdateButtons(true);
                }
            }
        }
    }
}
