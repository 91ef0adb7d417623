/*
 * Shows one member in a city finder list and opens that player's details on request. Its data is
 * an Info pairing the member with a mayor flag. OnUpdateUI draws the name, mayor badge,
 * rank-styled level and level icon. Pressing the button registers for a GetUserInfo reply and
 * sends the request; the reply handler unregisters, builds a WorldMember and shows it in a
 * ViewDetail.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class CityFinderMemberControl : SelectableObjectControl
	{
		public class Info
		{
            public CityMember member;
			public bool isMayor;

			public Info(CityMember member, bool isMayor)
			{
                this.member = member;
                this.isMayor = isMayor;
			}
		}
		
		public TextMeshProUGUI memberName;
        public TextMeshProUGUI memberLevel;
        public Text asianFallbackMemberName;
		public ImageLoader levelIcon;
        public Image mayorImage;

        public ButtonController selectButton;

        /// <summary>
        /// data must be an Info; with any other object these accessors throw.
        /// </summary>
        private CityMember member { get { return (data as Info).member; } }
        private bool isMayor { get { return (data as Info).isMayor; } }

        protected override void Start()
		{
			base.Start();
			selectButton.onClick.AddListener(OnSelectButton);
		}
        protected override void OnDestroy()
        {
            selectButton.onClick.RemoveListener(OnSelectButton);
            base.OnDestroy();
        }

        protected override void OnUpdateUI()
        {
            // A name in an Asian language goes to the legacy Text with the Asian font and the
            // TextMeshPro label is blanked. Other names work the other way round, so only one
            // label shows text.
            if (Game.instance.IsAsianLanguage(member.name))
            {
                memberName.text = string.Empty;
                asianFallbackMemberName.font = Game.instance.asianFont;
                asianFallbackMemberName.text = member.name;
            }
            else
            {
                asianFallbackMemberName.text = string.Empty;
                memberName.text = member.name;
            }
            mayorImage.gameObject.SetActive(isMayor);
            // Without achievement stats, the rank falls back to the no-icon value, which fails the
            // epic check below.
            long rank = member.achievementStats != null ? member.achievementStats.pvpSeasonRank.value : Game.instance.data.Constants.pvpNoIconRanking;
            // The epic material is used only for ranks above the no-icon value and up to the epic
            // ranking.
            memberLevel.text = rank > Game.instance.data.Constants.pvpNoIconRanking && rank <= Game.instance.data.Constants.pvpEpicRanking ? string.Format("{0}{1}", StylesUtils.MATERIAL_LEVEL_EPIC, member.level) : string.Format("{0}{1}", StylesUtils.MATERIAL_LEVEL_NORMAL, member.level);
            levelIcon.LoadAsync(Game.instance.data.GetLevelIconName(rank));
        }

		private void OnSelectButton()
        {
            // The listener is registered before the request is sent, so the reply cannot arrive
            // unheard.
            Game.instance.serverEventDispatcher.AddListener<GetUserInfoEvent>(OnUserInfoEvent, NetworkEventDispatcher.Priority.Normal);
            Game.instance.ServerSend("command", "GetUserInfo", "playername", member.playername);
        }

        private void OnUserInfoEvent(object sender, NetworkEventDispatcher.EventArgs e)
        {
            // Unsubscribes on the first GetUserInfoEvent received, making the listener one-shot.
            Game.instance.serverEventDispatcher.RemoveListener<GetUserInfoEvent>(OnUserInfoEvent);
            var getUserInfo = e.evt as GetUserInfoEvent;
            // An empty id opens nothing.
            if (!string.IsNullOrEmpty(getUserInfo.id))
            {
                var user = new WorldMember();
                user.id = getUserInfo.id;
                user.UpdateFrom(getUserInfo.data);
                // Open the detail view
                ViewDetail viewDetail = Game.instance.views.ViewCreate<ViewDetail>();
                viewDetail.shopkeeper = user;
                viewDetail.ViewShow();
            }
        }
    }
}
