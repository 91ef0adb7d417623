/*
 * Shows the battle log after a fight as a striped list. PvPResultLogsControl.AddLog wraps each
 * PvPLogData with its row parity and a running victory count for the winning side, then adds it to
 * the list view. Each row, a PvPResultLogControl, passes the wrapped log to an embedded
 * PvPLogControl for its text and picks a type icon by stance. The replay button closes the popup
 * before firing onReplay.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class PvPResultLogControl : SelectableObjectControl
    {
        /// <summary>
        /// Per-row wrapper; victory is 0 for rows without a win, and otherwise the winning side's
        /// count at that point.
        /// </summary>
        public class PvPResultLogData
        {
            public PvPLogControl.PvPLogData data;
            public bool isOdd;
            public int victory;
            public bool isUser;

            public PvPResultLogData(PvPLogControl.PvPLogData data, bool isOdd, int victory, bool isUser)
            {
                this.data = data;
                this.isOdd = isOdd;
                this.victory = victory;
                this.isUser = isUser;
            }
        }

        public PvPLogControl logControl;
        public RectTransform background;
        public Image victoryImage;
        public ImageLoader typeImage;
        public ImageLoader skillImage;
        public TextMeshProUGUI victoryAmount;
        public Image victoryBackground;

        /// <summary>
        /// These read through data, which must be a PvPResultLogData.
        /// </summary>
        public PvPLogControl.PvPLogData logData { get => (data as PvPResultLogData).data; }
        public bool isOdd { get => (data as PvPResultLogData).isOdd; }
        public int victory { get => (data as PvPResultLogData).victory; }
        public bool isUser { get => (data as PvPResultLogData).isUser; }

        protected override void OnUpdateUI()
        {
            // The background shows on odd rows only, striping alternate rows.
            background.gameObject.SetActive(isOdd);
            // The embedded log control builds the line text from the same data.
            logControl.data = logData;

            // A positive count shows the badge, styled by whether the user's side won.
            if (victory > 0)
            {
                victoryImage.gameObject.SetActive(true);
                victoryAmount.text = $"{(isUser ? StylesUtils.MATERIAL_PVP_ALLY : StylesUtils.MATERIAL_PVP_ENEMY)}{victory.ToString()}";
            }
            else
            {
                victoryImage.gameObject.SetActive(false);
                victoryAmount.text = string.Empty;
            }

            // Every stance except Skill shows typeImage; Skill shows skillImage instead, which
            // this method does not load. Only Die shows the victory background, with a trophy.
            switch (logData.stance)
            {
                case PvPHeroView.FightStance.Buff:
                    skillImage.gameObject.SetActive(false);
                    typeImage.gameObject.SetActive(true);
                    victoryBackground.gameObject.SetActive(false);
                    typeImage.LoadAsync("arrow_boost_buff.$ns");
                    break;
                case PvPHeroView.FightStance.Debuff:
                    skillImage.gameObject.SetActive(false);
                    typeImage.gameObject.SetActive(true);
                    victoryBackground.gameObject.SetActive(false);
                    typeImage.LoadAsync("arrow_boost_debuff.$ns");
                    break;
                case PvPHeroView.FightStance.Interrupt:
                    skillImage.gameObject.SetActive(false);
                    typeImage.gameObject.SetActive(true);
                    victoryBackground.gameObject.SetActive(false);
                    typeImage.LoadAsync("disrupt1");
                    break;
                case PvPHeroView.FightStance.Break:
                    skillImage.gameObject.SetActive(false);
                    typeImage.gameObject.SetActive(true);
                    victoryBackground.gameObject.SetActive(false);
                    typeImage.LoadAsync("icon_equipment_broken.$ns");
                    break;
                case PvPHeroView.FightStance.Skill:
                    skillImage.gameObject.SetActive(true);
                    typeImage.gameObject.SetActive(false);
                    victoryBackground.gameObject.SetActive(false);
                    break;
                case PvPHeroView.FightStance.Die:
                    skillImage.gameObject.SetActive(false);
                    typeImage.gameObject.SetActive(true);
                    victoryBackground.gameObject.SetActive(true);
                    typeImage.LoadAsync("icon_trophy");
                    break;
            }
        }
    }

    public class PvPResultLogsControl : Control
    {
        public RectTransform content;
        public ListView listView;
        public ButtonController exitButton;
        public ButtonController replayButton;
        public TextMeshProUGUI topText;

        public System.Action onReplay { get; set; }

        /// <summary>
        /// Separate running win counts for each side across all added logs.
        /// </summary>
        private int _userVictoryCounter = 0;
        private int _targetVictoryCounter = 0;
        /// <summary>
        /// Starts true, so the first row gets the background, and flips after every add.
        /// </summary>
        private bool _isOdd = true;

        protected override void Start()
        {
            base.Start();
            topText.text = Game.instance.text.GetText("pvp_battle_log");
            replayButton.text = Game.instance.text.GetText("view_replay");
            replayButton.onClick.AddListener(OnReplay);
            exitButton.onClick.AddListener(OnExit);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            replayButton.onClick.RemoveListener(OnReplay);
            exitButton.onClick.RemoveListener(OnExit);
        }

        /// <summary>
        /// Must be called in display order, since the parity and the counters advance with each
        /// call.
        /// </summary>
        public void AddLog(PvPLogControl.PvPLogData logData)
        {
            bool hasVictoryTarget = false;
            bool userVictory = false;

            // A victory target marks a win; an Ally winner counts toward the user, and any other
            // toward the opponent.
            if (logData.victoryTarget != null)
            {
                hasVictoryTarget = true;
                if (logData.victoryTarget.heroType == PvPHero.HeroType.Ally)
                {
                    ++_userVictoryCounter;
                    userVictory = true;
                }
                else
                {
                    ++_targetVictoryCounter;
                }
            }

            // With wins for the user, the user, then the opponent, the rows show 1, 2 and 1; rows
            // without a victory target get 0, which hides the badge.
            var logControl = new PvPResultLogControl.PvPResultLogData(logData, 
                                                                      _isOdd, 
                                                                      hasVictoryTarget ? (userVictory ? _userVictoryCounter : _targetVictoryCounter) : 0,
                                                                      userVictory);
            listView.AddItem(logControl);
            _isOdd = !_isOdd;
        }

        private void OnExit()
        {
            WindowManager.instance.RemovePopupWindow();
        }

        private void OnReplay()
        {
            // Closes the popup before notifying listeners.
            OnExit();
            onReplay.Fire();
        }
    }
}
