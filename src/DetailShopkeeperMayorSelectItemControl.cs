/*
 * Displays one city member row with rank, name and a tick that shows while the row is selected.
 * The row's data is expected to be a MemberData, which the private properties read. A click marks
 * the row selected, and selection changes are hooked to the base's onUpdateUI.
 */
using UnityEngine;

namespace Bellanor {
    public class DetailShopkeeperMayorSelectItemControl : SelectableObjectControl {
        public TMPro.TextMeshProUGUI rankText;
        public TMPro.TextMeshProUGUI nameText;
        public UnityEngine.UI.Text playerNameAsianFallback;
        public UnityEngine.UI.Image tick;
        public ButtonController button;

        /// <summary>
        /// Returns 0 when no data is assigned.
        /// </summary>
        private int rank
        {
            get
            {
                if (data != null)
                {
                    return (data as MemberData).rank;
                }
                return 0;
            }
        }
        /// <summary>
        /// Returns null when no data is assigned.
        /// </summary>
        private CityMember cityMember
        {
            get
            {
                if (data != null)
                {
                    return (data as MemberData).cityMember;
                }

                return null;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            button.onClick.AddListener(OnButtonDown);

            onSelectedChange += onUpdateUI;

            Reset();
        }

        /// <summary>
        /// Hides the tick until OnUpdateUI shows the selection state.
        /// </summary>
        private void Reset()
        {
            tick.gameObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            button.onClick.RemoveListener(OnButtonDown);
        }

        /// <summary>
        /// Nothing is drawn without data. An Asian-script name is shown through the fallback Text
        /// with Game.instance.asianFont, otherwise through the TMP label, and only one of the two
        /// stays active.
        /// </summary>
        protected override void OnUpdateUI()
        {
            if (data != null)
            {
                rankText.text = rank.ToString();

                tick.gameObject.SetActive(selected);

                var name = cityMember.name;

                if (Game.instance.IsAsianLanguage(name))
                {
                    playerNameAsianFallback.gameObject.SetActive(true);
                    playerNameAsianFallback.text = name;
                    playerNameAsianFallback.font = Game.instance.asianFont;
                    nameText.gameObject.SetActive(false);
                }
                else
                {
                    playerNameAsianFallback.gameObject.SetActive(false);
                    nameText.gameObject.SetActive(true);
                    nameText.text = name;
                }
            }
        }

        /// <summary>
        /// Only ever sets selected to true, so a second click does not deselect the row.
        /// </summary>
        void OnButtonDown()
        {
            selected = true;
        }

        /// <summary>
        /// Pairs a rank with its CityMember to serve as the row's data.
        /// </summary>
        public class MemberData
        {
            public int rank;
            public CityMember cityMember;

            public MemberData(int rank, CityMember member)
            {
                this.rank = rank;
                this.cityMember = member;
            }
        }
    }
}
