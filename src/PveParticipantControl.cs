/*
 * Draws one ranked row of the PvE participants list: its position, the member's name, the loot
 * icon and the member's gathered item count, all taken from an Info bundle passed as data.
 */
using TMPro;
using UnityEngine;

namespace Bellanor
{
	public class PveParticipantControl : SelectableObjectControl
	{
		public class Info
		{
			public CityPveMember pveMember;
			public CityMember cityMember;
			public PveInfo pInfo;
			public int index;

			public Info(CityPveMember pveMember, CityMember cityMember, PveInfo pInfo, int index)
			{
				this.pveMember = pveMember;
				this.cityMember = cityMember;
				this.pInfo = pInfo;
				this.index = index;
			}
		}

		/// <summary>
		/// Each accessor reads the Info held in data and yields null, or 0 for index, when no data
		/// is set.
		/// </summary>
		CityPveMember pveMember => data != null ? (data as Info).pveMember : null;
		CityMember cityMember => data != null ? (data as Info).cityMember : null;
		PveInfo pInfo => data != null ? (data as Info).pInfo : null;
		int index => data != null ? (data as Info).index : 0;


		public TMPro.TextMeshProUGUI indexText;
		public TextMeshProControl pveMemberName;
		public TMPro.TextMeshProUGUI pveMemberItems;
		public ImageLoader pveLootImage;

		protected override void OnUpdateUI()
		{
			if (data != null)
			{
				indexText.text = string.Format("{0}.", Utils.FormatNumber(index));
				pveLootImage.LoadAsync("icon_" + pInfo.pveData.loot);
				pveMemberName.text = cityMember.name;
				// The local player's own row uses the "player" material and every other member the
				// "user" one.
				pveMemberName.SetMaterial(cityMember.playername == Game.instance.user.PlayerName.value ? "player" : "user");
				pveMemberItems.text = Utils.FormatNumber((long)pveMember.itemsGathered);
			}
		}
	}
}
