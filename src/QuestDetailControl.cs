/*
 * Fills the time, XP and success-rank panel from a shared QuestInfo. Assigning questInfo draws the
 * panel at once, and Start subscribes to its floor and quester fields so each later change redraws
 * it. UpdateUI works out the duration from the data and any active city quest-time boost. It rates
 * the party by comparing each quester's power with a difficulty score, averaging the results for
 * adventures and taking the weakest for quests. The score also goes into the tooltip text shown by
 * the tooltip button.
 */
using System;
using System.Linq;
using TMPro;

namespace Bellanor
{
    public class QuestDetailControl : Control
    {
        #region Public Variables

        public TextMeshProUGUI questTime;
        public TextMeshProUGUI questTimeText;
        public TextMeshProUGUI questXp;
        public TextMeshProUGUI questXpText;

        public TextMeshProUGUI questSuccess;
        public TextMeshProUGUI questSuccessRate;

        public UnityEngine.RectTransform questDetailContent;
        public UnityEngine.RectTransform questSuccessContent;

        public UnityEngine.Material materialRankA;
        public UnityEngine.Material materialRankB;
        public UnityEngine.Material materialRankC;
        public UnityEngine.Material materialRankD;

        public UnityEngine.Material boostedMaterial;
        public UnityEngine.Material unboostedMaterial;

        public TooltipControl tooltipPrefab;
        public UnityEngine.UI.Button tooltipButton;

        /// <summary>
        /// Tooltip text built by UpdateUI and shown by OnTooltip.
        /// </summary>
        private string diffDescription;
        #endregion

        private QuestInfo _questInfo;

        public QuestInfo questInfo
        {
            get { return _questInfo; }
            // Every assignment, even of the same object, redraws the panel.
            set { _questInfo = value; UpdateUI(); }
        }

        /// <summary>
        /// Dereferences questInfo, so it must be assigned before this runs.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            questInfo.floor.onChange += OnQuestInfoUpdate;
            questInfo.questers.onChange += OnQuestInfoUpdate;
            questInfo.questers.onChildChange += OnQuestInfoUpdate;
            tooltipButton.onClick.AddListener(OnTooltip);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            questInfo.floor.onChange -= OnQuestInfoUpdate;
            questInfo.questers.onChange -= OnQuestInfoUpdate;
            questInfo.questers.onChildChange -= OnQuestInfoUpdate;
            tooltipButton.onClick.RemoveListener(OnTooltip);
        }

        private void OnQuestInfoUpdate(object sender, CallbackArg e)
        {
            UpdateUI();
        }

        private void UpdateUI()
        {
            questDetailContent.gameObject.SetActive(true);
            questSuccessContent.gameObject.SetActive(true);

            // floor stays 0 in quest mode, and score stays 1 when neither quest nor adventure data
            // is present.
            long floor = 0;
            long score = 1;

            // grab object info drom either quest or adventure
            AdventureData adventureData = questInfo.adventureData;
            QuestData questData = questInfo.questData;

            if(adventureData != null)
            {
                floor = questInfo.floor;
            }

            float boostVal = 0f;

            // check for boosted quest time
            foreach (CityBoost boost in Game.instance.user.City.boosts.Where(x => x.isActive && x.improvementData != null))
            {

                foreach(BoostData data in boost.improvementData.collectives)
                {
                    if(data.collectiveBoostType == BoostData.CollectiveBoostType.QuestTime)
                    {
                        boostVal = data.val;
                    }
                }
            }

            // Any boost switches the time label to the boosted material.
            if(boostVal != 0f)
            {
                questTime.fontSharedMaterial = boostedMaterial;
            }
            else
            {
                questTime.fontSharedMaterial = unboostedMaterial;
            }


            double questersSurvivalRate = 0.0d;
                
            // set the values in the UI
            if (adventureData != null)
            {
                
                // The score is scaled by 100.
                score = Quest.GetAdventureScore(adventureData, floor) * 100;

                double speedRunBoost = 1d;

                if (questInfo.questers != null)
                {
                    for (int i = 0; i < questInfo.questers.Count; i++)
                    {
                        Customer quester = questInfo.questers[i];
                        // heroes is read by the same index as questers, which relies on QuestInfo
                        // rebuilding compiledPowers on every quester change.
                        Customer.Powers powers = questInfo.compiledPowers.heroes[i];

                        Customer.HeroPowerInfo heroPowerInfo = quester.GetHeroPowerInfo(powers);

                        double questerPower = heroPowerInfo.power;

                        // Each other party member adds party_survival to the multiplier; power 200
                        // with party_survival 0.1 and three questers becomes 200 × 1.2 = 240.
                        questerPower *= 1d + powers.party_survival * (questInfo.questers.Count - 1);
                        // The rate is the squared ratio of power to score, times
                        // questEvenSurvivalRate; power 240 against a score of 200 gives 1.2² =
                        // 1.44 times that constant.
                        questerPower = Math.Pow(questerPower / score, 2) * Game.instance.data.Constants.questEvenSurvivalRate;


                        // For adventures, the party rate is the mean of the per-quester rates.
                        questersSurvivalRate += questerPower/questInfo.questers.Count;



                        // Only the first quester's powers can set the speed-run value, and the
                        // last power whose uid starts with speedrun wins.
                        if (i == 0 && quester.PowersInfo != null)
                        {
                            foreach (var powerInfo in quester.PowersInfo)
                            {
                                if (powerInfo.power.uid.StartsWith("speedrun"))
                                {
                                    speedRunBoost = powerInfo.power.modifierValue;

                                }
                            }
                        }
                    }
                }


                // The duration is scaled by the boost and, when the speed-run value is not 1, by 1
                // plus that value; 3600 s with boost 0.25 and speed-run -0.5 gives 3600 × 0.75 ×
                // 0.5 = 1350 s.
                TimeSpan time = TimeSpan.FromSeconds(adventureData.duration * (1 - boostVal) * (speedRunBoost == 1 ? 1 : 1 + speedRunBoost));

                questTime.text = Utils.FormatTimeSpan(time);

                long xpInfo = Quest.GetAdventureXp(adventureData, floor);
                questXp.text = Utils.FormatNumber(xpInfo, ',');


            }
            else if (questData != null)
            {
                // Quests use only the city boost; for example, 1200 s with boost 0.25 lasts 900 s.
                TimeSpan time = TimeSpan.FromSeconds(questData.duration * (1 - boostVal));
                questTime.text = Utils.FormatTimeSpan(time);


                questXp.text = Utils.FormatNumber(Quest.GetQuestXp(questData), ',');

                score = Quest.GetQuestScore(questData) * 100;

                if (questInfo.questers != null)
                {
                    for (int i = 0; i < questInfo.questers.Count; i++)
                    {
                        Customer quester = questInfo.questers[i];
                        Customer.Powers powers = questInfo.compiledPowers.heroes[i];

                        Customer.HeroPowerInfo heroPowerInfo = quester.GetHeroPowerInfo(powers);

                        double questerPower = heroPowerInfo.power;

                        questerPower *= 1d + powers.party_survival * (questInfo.questers.Count - 1);
                        questerPower = Math.Pow(questerPower / score, 2) * Game.instance.data.Constants.questEvenSurvivalRate;

                        // Keeps the smallest per-quester rate, so the weakest member sets the
                        // quest rank.
                        if (questersSurvivalRate == 0d || questerPower < questersSurvivalRate)
                        {
                            questersSurvivalRate = questerPower;
                        }
                    }
                }
            }

            // Thresholds: at least 0.90 gives A, 0.75 gives B and 0.50 gives C, above 0.01 gives
            // D, and anything lower gives X; a rate of 0.8 gives B, and an empty party keeps a
            // rate of 0 and shows X.
            questSuccessContent.gameObject.SetActive(true);

            // show ratings on the right panel
            if (questersSurvivalRate >= 0.90d)
            {
                questSuccess.text = "A";
                questSuccess.fontSharedMaterial = materialRankA;
            }
            else if (questersSurvivalRate >= 0.75d)
            {
                questSuccess.text = "B";
                questSuccess.fontSharedMaterial = materialRankB;
            }
            else if (questersSurvivalRate >= 0.50d)
            {
                questSuccess.text = "C";
                questSuccess.fontSharedMaterial = materialRankC;
            }
            else if (questersSurvivalRate > 0.01d)
            {
                questSuccess.text = "D";
                questSuccess.fontSharedMaterial = materialRankD;
            }
            else
            {
                questSuccess.text = "X";
                questSuccess.fontSharedMaterial = materialRankD;
            }


			// The tooltip shows the score including its scaling by 100, formatted with the
			// quest_success_tooltip text.
			diffDescription = string.Format(Game.instance.text.GetText("quest_success_tooltip"), Utils.FormatNumber(score, ','));

            questSuccessRate.text = Game.instance.text.GetText("quest_success_rate");
            questXpText.text = Game.instance.text.GetText("quest_xp_gained");
			questTimeText.text = Game.instance.text.GetText("quest_time");
    }



    /// <summary>
    /// Anchors a new tooltip to the button, showing the text from the last UpdateUI.
    /// </summary>
    private void OnTooltip()
      {
          TooltipControl clone = Control.Clone<TooltipControl>(tooltipPrefab);
          clone.Init(tooltipButton.GetComponent<UnityEngine.RectTransform>(), diffDescription);
      }
  }
}
