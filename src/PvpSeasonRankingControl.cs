/*
 * Row of a rankings list, bound to a TopPlayerData model. It shows the name up to the first '#',
 * the city, the honor value and the rank. The background and the name material depend on whether
 * the row is the current user, a member of the user's city or anyone else. Pressing the row's
 * button sets selected.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Bellanor;
using UnityEngine.Events;

using TMPro;

namespace Bellanor
{
	public class PvpSeasonRankingControl : SelectableObjectControl
	{
        public TextMeshProUGUI rank;
        public TextMeshProUGUI playerName;
        public TextMeshProUGUI cityName;
        public TextMeshProUGUI playerLevel;
        public ImageLoader levelIcon;
        public RectTransform normalBackground;
        public RectTransform userBackground;
        public Material normalMaterial;
        public Material userMaterial;
        public ButtonController selectionButton;
        public Material cityMaterial;

        private TopPlayerData tpData
        {
            get
            {
                return this.data as TopPlayerData;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.selectionButton.onClick.AddListener(OnSelection);
        }

        protected override void Shutdown()
        {
            base.Shutdown();
            this.selectionButton.onClick.RemoveListener(OnSelection);
        }

        private void OnSelection()
        {
            selected = true;
        }

        protected override void OnUpdateUI()
        {
            // Everything from the first '#' on is dropped, e.g. "abc#12" shows as "abc".
            playerName.text = this.tpData.name.Split('#')[0];
            cityName.text = this.tpData.cityName;
            playerLevel.text = this.tpData.honor.ToString();
            rank.text = Game.instance.data.GetText("rank") + string.Format(" {0}.", this.tpData.rank);

            this.levelIcon.LoadAsync("icon_honor");

            // The current user is found by comparing the row's name with the player name.
            bool user = this.tpData.name == (string) Game.instance.user.PlayerName;
            // The normal background shows only on even rows that are not the user's, and the
            // user's row gets its own background.
            this.normalBackground.gameObject.SetActive(!this.tpData.isOdd && !user);
            this.userBackground.gameObject.SetActive(user);
            // The user's row gets userMaterial; other rows get cityMaterial if the user's city has
            // a member with that name, and normalMaterial if not.
            this.playerName.fontSharedMaterial = !user ? Game.instance.user.City.GetMemberFromName(this.tpData.name) != null ? this.cityMaterial : this.normalMaterial : this.userMaterial;
        }

        /// <summary>
        /// Row model; the list builders set isOdd from the row's index.
        /// </summary>
        public class TopPlayerData
        {
            public string id;
            public string name;
            public string playername;
            public long rank;
            public long honor;
            public string cityName;
            public bool isOdd;

            public TopPlayerData(string id, string name, string playername, long rank, long honor, string cityName, bool isOdd){
                this.id = id;
                this.name = name;
                this.playername = playername;
                this.rank = rank;
                this.honor = honor;
                this.cityName = cityName;
                this.isOdd = isOdd;
            }
        }
	}
}
