/*
 * Full-screen detail panel for one city, shown from data holding a City: its name, minimum level,
 * unlock progress for heroes, workers and resources, fame and investment ranks, and member list.
 * OnUpdateUI fills what the City already holds and then, unless isInvite is set, registers
 * OnCityInfoEvent and sends a GetCityInfo command. The response fills ranks and scores, updates
 * the City and rebuilds the member list. In invite mode no request is sent and members come
 * straight from the City. Join, visit and destroy are reported through the onJoin, onVisit and
 * onDestroy actions set by the caller.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Bellanor
{
    public class CityFinderDetailControl : ObjectControl
    {
        public TextMeshProUGUI cityName;
        public Text asianFallbackCityName;
        public TextMeshProUGUI minReqLevelText;
        public ButtonController exitButton;

        public TextMeshProUGUI fameAmount;
        public TextMeshProUGUI fameRank;
        public TextMeshProUGUI investmentAmount;
        public TextMeshProUGUI investmentRank;
        public ButtonController visitButton;
        public ButtonController joinButton;

        public TextMeshProUGUI heroesText;
        public TextMeshProUGUI wokersText;
        public TextMeshProUGUI resourcesText;
        public Image[] heroes;
        public Image[] workers;
        public Image[] resources;

        public TextMeshProUGUI membersText;
        public ListView listView;

        public Material desaturate;

        /// <summary>
        /// Set by whoever opens the panel; the buttons only fire these, so what joining or visiting
        /// does is decided by the caller.
        /// </summary>
        public Action onJoin { get; set; }
        public Action onVisit { get; set; }
        public Action onDestroy { get; set; }

        public bool isInvite { get; set; }

        private ServerCommand _command;

        private City city => data as City;

        protected override void Start()
        {
            base.Start();

            exitButton.onClick.AddListener(OnExit);

            visitButton.onClick.AddListener(OnVisit);

            joinButton.onClick.AddListener(OnJoin);

            // Micro Events
            Game.instance.playerHud.shortMenu++;
            // These HUD counters are raised here and lowered in OnDestroy, so the two must stay
            // paired for the counters to return to their earlier values.
            Game.instance.playerHud.showGoldMode++;
            Game.instance.playerHud.showGemsMode++;
        }

        protected override void OnDestroy()
        {
            // onDestroy is fired before the listeners are removed and the HUD counters are
            // restored.
            onDestroy.Fire();

            exitButton.onClick.RemoveListener(OnExit);

            visitButton.onClick.RemoveListener(OnVisit);
            joinButton.onClick.RemoveListener(OnJoin);
            Game.instance.serverEventDispatcher.RemoveListener<GetCityInfoEvent>(OnCityInfoEvent);

            // Micro Events
            Game.instance.playerHud.shortMenu--;
            Game.instance.playerHud.showGoldMode--;
            Game.instance.playerHud.showGemsMode--;

            base.OnDestroy();
        }

        protected override void OnUpdateUI()
        {
            // Visiting is disabled while the game is already in visiting state.
            visitButton.interactable = !Game.instance.visiting;

            if (Game.instance.IsAsianLanguage(city.name))
            {
                cityName.text = string.Empty;
                asianFallbackCityName.font = Game.instance.asianFont;
                asianFallbackCityName.text = city.name;
            }
            else
            {
                asianFallbackCityName.text = string.Empty;
                cityName.text = city.name;
            }

            minReqLevelText.text = $"{Game.instance.text.GetText("city_finder_req_level_title")}: {city.minLevel}";

            // Each unlock bitmask is read against its static list: a set bit clears the image's
            // material and counts it, and a clear bit applies the desaturate material.
            var unlockedHeroes = 0;
            var unlockedHeroesValue = (long)city.unlockedHeroes;

            for (var i = 0; i < StaticData.CUSTOMERS.Count; i++)
            {
                // Bit i+1 stands for item i, so bit 0 is never read. The shift is done on a long,
                // so bits up to 63 are read.
                var isUnlocked = (unlockedHeroesValue & (1L << (i + 1))) != 0;

                if (isUnlocked)
                {
                    unlockedHeroes++;
                    heroes[i].material = null;
                }
                else
                {
                    heroes[i].material = desaturate;
                }
            }

            var unlockedWorkers = 0;
            var unlockedWorkersValue = (long)city.unlockedWorkers;
            // exclude drops by one for each giant or jack entry, shifting later workers down so
            // the images skip those two. Example: with WORKERS a, giant, b, a uses workers[0],
            // giant is skipped and exclude becomes -1, and b at i 2 uses workers[1].
            var exclude = 0;

            for (var i = 0; i < StaticData.WORKERS.Count; i++)
            {
                var worker = StaticData.WORKERS[i];
                var isUnlocked = (unlockedWorkersValue & (1L << (i + 1))) != 0;
                var include = worker != "giant" && worker != "jack";

                if (isUnlocked && include)
                {
                    unlockedWorkers++;
                    workers[i + exclude].material = null;
                }
                else if (include)
                {
                    workers[i + exclude].material = desaturate;
                }
                else
                {
                    exclude--;
                }
            }

            var unlockedResources = 0;
            var unlockedResourcesValue = (long)city.unlockedResources;

            for (var i = 0; i < StaticData.RESOURCES.Count; i++)
            {
                var isUnlocked = (unlockedResourcesValue & (1L << (i + 1))) != 0;

                if (isUnlocked)
                {
                    unlockedResources++;
                    resources[i].material = null;
                }
                else
                {
                    resources[i].material = desaturate;
                }
            }

            heroesText.text = $"{Game.instance.text.GetText("heroes")}: {unlockedHeroes}/{heroes.Length}";
            wokersText.text = $"{Game.instance.text.GetText("employees")}: {unlockedWorkers}/{workers.Length}";
            resourcesText.text = $"{Utils.FormatTitle(Game.instance.text.GetText("resources"))}: {unlockedResources}/{resources.Length}";
            // Ranks end at a bare # until OnCityInfoEvent fills in the number.
            fameRank.text = $"{Game.instance.text.GetText("ranked")} #";
            investmentRank.text = $"{Game.instance.text.GetText("ranked")} #";

            membersText.text = $"{Game.instance.text.GetText("members")}: {city.pop}/{city.cap}";

            // Outside invite mode, every OnUpdateUI call sends a fresh GetCityInfo request for
            // this city's id.
            if (!isInvite)
            {
                Game.instance.serverEventDispatcher.AddListener<GetCityInfoEvent>(OnCityInfoEvent);
                _command = new ServerCommand();
                _command.Send("command", "GetCityInfo", "cityId", city.id);
            }
            else
            {
                List<object> items = new List<object>();

                foreach (var c in city.members)
                {
                    // The bool marks the member whose id equals the city's mayorId.
                    items.Add(new CityFinderMemberControl.Info(c, c.id == city.mayorId));
                }

                listView.SwapData(items, false);
            }
        }

        private void OnCityInfoEvent(object sender, NetworkEventDispatcher.EventArgs e)
        {
            // The handler removes itself first so it serves a single response; OnDestroy removes
            // it too in case the panel closes before one arrives.
            Game.instance.serverEventDispatcher.RemoveListener<GetCityInfoEvent>(OnCityInfoEvent);

            var data = e.evt as GetCityInfoEvent;

            var rankFame = data.data["rank_fame"] as Dictionary<string, object>;
            var rankInvest = data.data["rank_invest"] as Dictionary<string, object>;
            // A missing rank entry or a rank of -1 shows as #0; the casts require the values to be
            // boxed long.
            var rankFameObj = rankFame != null && (long)rankFame["rank"] != -1 ? (long)rankFame["rank"] : 0;
            var rankInvestObj = rankInvest != null && (long)rankInvest["rank"] != -1 ? (long)rankInvest["rank"] : 0;

            fameRank.text = $"{Game.instance.text.GetText("ranked")} #{rankFameObj}";
            investmentRank.text = $"{Game.instance.text.GetText("ranked")} #{rankInvestObj}";

            // A missing entry shows a score of 0.
            fameAmount.text = Utils.FormatNumber(rankFame != null ? (long)rankFame["score"] : 0);
            investmentAmount.text = Utils.FormatNumber(rankInvest != null ? (long)rankInvest["score"] : 0);

            // The City is updated from the response before the member list is rebuilt, so members
            // and mayorId come from the new data.
            city.UpdateForeignCity(data.data["city"] as Dictionary<string, object>, data.data["investments"] as Dictionary<string, object>, data.data["improvements"] as List<object>);

            List<object> items = new List<object>();

            foreach (var c in city.members)
            {
                items.Add(new CityFinderMemberControl.Info(c, c.id == city.mayorId));
            }

            listView.SwapData(items, false);
        }

        private void OnJoin()
        {
            onJoin.Fire();
        }

        private void OnVisit()
        {
            onVisit.Fire();
        }

        private void OnExit()
        {
            WindowManager.instance.RemoveCurrentFullScreenWindow();
        }
    }
}
