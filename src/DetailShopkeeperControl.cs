/*
 * Drives the shopkeeper detail screen, either for the local user or for a city member, depending
 * on which is set in cMember. Start wires the buttons and tabs, picks the starting tab and, for a
 * city member, builds a level-sorted list of the city's members so next and previous can cycle
 * through them. UpdateUI fills in the panels, name and fame progress. For another member it also
 * requests that member's info from the server and locks navigation until the response arrives. The
 * member card and customizations control receive the member from here.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
    public class DetailShopkeeperControl : Control
    {
        public enum Mode
        {
            User,
            CityMember
        }

        /// <summary>
        /// Set only through the cMember setter in the shown code, so cMember must be assigned
        /// before Start for city member mode to take effect.
        /// </summary>
        public Mode mode { get; set; }
        private CityMember _cMember;
        public CityMember cMember
        {
            get
            {
                return _cMember;
            }
            set
            {
                // A null member means the local user's own view; any member switches to city
                // member mode.
                if (value == null)
                    mode = Mode.User;
                else
                    mode = Mode.CityMember;
                _cMember = value;
            }
        }

        public TextMeshProUGUI playerName;
        public TextMeshProUGUI playerNameTag;
        public Slider levelSlider;
        public TextMeshProUGUI progressText;
        public TextMeshProUGUI nextLevelText;
        public TextMeshProUGUI userNextLevel;
        public TextMeshProUGUI playerStatText;
        public ViewDetail view { get; set; }
        public Image mayorIcon;
        
        public Button exitButton;
        public ButtonController rouletteButton; 
        public ButtonsToggleController toggles;
        public ButtonToggleController infoTabButton;
        public ButtonToggleController achievementsTabButton;
        public ButtonToggleController avatarTabButton;
        
        public RectTransform userPanel;
        public RectTransform cityMemberPanel;

        public DetailShopkeeperCustomizationsControl skCustomizationsControl;
        public DetailShopkeeperCityMemberControl skCityMemberControl;
        public ButtonController nextCityMember;
        public ButtonController prevCityMember;

        public RectTransform infoTab;
        public RectTransform achievementTab;
        public RectTransform avatarTab;

        /// <summary>
        /// The city's members sorted by level in Start; the navigation handlers index into this
        /// array.
        /// </summary>
        private CityMember[] _neighbours;
        /// <summary>
        /// Stays -1 in User mode or when cMember is not found, which hides the navigation buttons.
        /// </summary>
        private int _currentIndex = -1;

        private ServerCommand _command = new ServerCommand();

        public DetailShopkeeperControl():base()
        {

        }

        protected override void Start()
        {
            base.Start();
            exitButton.onClick.AddListener(OnExit);
            nextCityMember.onClick.AddListener(OnNext);
            prevCityMember.onClick.AddListener(OnPrev);

            infoTabButton.onToggled += OnTabToggled;
            achievementsTabButton.onToggled += OnTabToggled;
            avatarTabButton.onToggled += OnTabToggled;

            infoTabButton.text = Game.instance.text.GetText("shopkeeper_info");
            achievementsTabButton.text = Game.instance.text.GetText("shopkeeper_achievements");
            avatarTabButton.text = Game.instance.text.GetText("shopkeeper_avatar");
            playerStatText.text = Game.instance.text.GetText("shopkeeper_player_stat");

            rouletteButton.onClick.AddListener(OnRoulette);

            // Runs before UpdateUI, which reads the tab toggles to decide which user panel tab is
            // visible.
            ToggleTab();

            if (mode == Mode.CityMember)
            {
                _neighbours = Game.instance.user.City.members.ToArray();
                Utils.Quicksort(_neighbours, SortingUtils.SortByCityMemberLevel);
                // Locates the viewed member in the sorted list so that next and previous start
                // from its position.
                _currentIndex = Array.IndexOf(_neighbours, cMember);
            }

            nextCityMember.gameObject.SetActive(_currentIndex != -1);
            prevCityMember.gameObject.SetActive(_currentIndex != -1);

            UpdateUI();
        }

        private void ToggleTab()
        {
            foreach (Achievement achievement in Game.instance.user.Achievements)
            {
                if (!achievement.data.hidden && !achievement.claimed)
                {
                    achievementsTabButton.isToggled = true;
                    return;
                }
            }

            infoTabButton.isToggled = true;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            nextCityMember.onClick.RemoveListener(OnNext);
            prevCityMember.onClick.RemoveListener(OnPrev);
            exitButton.onClick.RemoveListener(OnExit);
            rouletteButton.onClick.RemoveListener(OnRoulette);

            infoTabButton.onToggled -= OnTabToggled;
            achievementsTabButton.onToggled -= OnTabToggled;
            avatarTabButton.onToggled -= OnTabToggled;

            if (view != null)
            {
                // Flags the view before closing it, since this control is being destroyed along
                // with its view.
                view.hasBeenDestroyed = true;
                view.ViewClose();
            }
        }

        void UpdateUI()
        {
            long currentLevel = 0;
            long currentXp = 0;
            string currentPlayerName = String.Empty;
            string currentPlayerNameTag = String.Empty;
            string mayorId = Game.instance.user.City.mayorId;

            // The roulette shortcut is offered only on the user's own screen.
            rouletteButton.gameObject.SetActive(mode == Mode.User);

            if (mode == Mode.CityMember)
            {
                userPanel.gameObject.SetActive(false);
                cityMemberPanel.gameObject.SetActive(true);
                mayorIcon.gameObject.SetActive(mayorId == cMember.id);
                currentPlayerName = cMember.name;
                currentPlayerNameTag = cMember.playername;

                currentLevel = cMember.currentLevel;
                currentXp = cMember.currentXp;

                // For another member, navigation is locked and the member's info is requested;
                // OnServerCommand unlocks it when the response arrives.
                if(Game.instance.user.Id != cMember.id)
                {
                    nextCityMember.interactable = false;
                    prevCityMember.interactable = false;
                    _command.onServerResponseEvent += OnServerCommand;
                    _command.Send(new object[]
                    {
                        "command", "GetUserInfo",
                        "playername", cMember.playername
                    });
                }

                // Hands the member to the card control, whose data setter moves its change
                // subscriptions.
                skCityMemberControl.data = cMember;
                skCustomizationsControl.UpdateUI();
            }
            else
            {
                userPanel.gameObject.SetActive(true);
                cityMemberPanel.gameObject.SetActive(false);
                // The three user tabs show or hide according to their toggle states; OnTabToggled
                // calls back here on every toggle change.
                infoTab.gameObject.SetActive(infoTabButton.isToggled);
                achievementTab.gameObject.SetActive(achievementsTabButton.isToggled);
                avatarTab.gameObject.SetActive(avatarTabButton.isToggled);
                mayorIcon.gameObject.SetActive(mayorId == Game.instance.user.Id);

                currentPlayerName = Game.instance.user.Name;
                currentPlayerNameTag = Game.instance.user.PlayerName;

                currentLevel = Game.instance.user.Level;
                currentXp = Game.instance.user.Xp;
            }

            playerName.text = currentPlayerName;
            playerNameTag.text = currentPlayerNameTag;

            // At the maximum fame level the bar is shown full at 1 of 1 and the progress text is
            // empty.
            if(currentLevel == Game.instance.data.Constants.maximumFameLevel)
            {
                levelSlider.minValue = 0;
                levelSlider.maxValue = 1;
                levelSlider.value = 1;
                nextLevelText.text = Game.instance.text.GetText("max_level");
                userNextLevel.text = currentLevel.ToString();
                progressText.text = string.Empty;
            }
            else
            {
                // The bar runs from 0 to the XP of the next fame level; at level 4 with 250 XP and
                // 1000 XP for level 5, it shows 250 of 1000 and the next level reads 5.
                FameLevelData fameData = Game.instance.data.GetFameLevel(currentLevel + 1);
                levelSlider.minValue = 0;
                levelSlider.maxValue = fameData.xp;
                levelSlider.value = currentXp;
                nextLevelText.text = Game.instance.text.GetText("next_level");
                userNextLevel.text = (currentLevel + 1).ToString();
                progressText.text = $"{Utils.FormatNumber(levelSlider.value, ',')} <color=#DDDDDD>/ {Utils.FormatNumber(levelSlider.maxValue, ',')}";
            }
        }

        public void OnRoulette()
        {
            OnExit();
            // Closes the view first, then enters the roulette state only if the game is not
            // already in it.
            if (!Game.instance.gameMachine.InIn<StateRoulette>())
                Game.instance.gameMachine.TransitionTo<StateRoulette>();
        }
        
        void OnTabToggled()
        {
            UpdateUI();
        }

        void OnExit()
        {
            if (view != null) view.ViewClose();
        }

        void OnNext()
        {
            _currentIndex++;
            // Wraps around: with five members, next from index 4 goes to 0.
            if (_currentIndex >= _neighbours.Length)
                _currentIndex = 0;
            cMember = _neighbours[_currentIndex];
            UpdateUI();
        }

        void OnPrev()
        {
            _currentIndex--;
            // Wraps around the other way: previous from index 0 goes to the last member.
            if (_currentIndex < 0)
                _currentIndex = _neighbours.Length - 1;
            cMember = _neighbours[_currentIndex];
            UpdateUI();
        }

        void OnServerCommand()
        {
            _command.onServerResponseEvent -= OnServerCommand;
            // The null checks cover a response that arrives after the buttons have been destroyed.
            if (mode == Mode.CityMember)
            {
                if (nextCityMember != null && prevCityMember != null)
                {
                    nextCityMember.interactable = true;
                    prevCityMember.interactable = true;
                }
            }
        }
    }
}
