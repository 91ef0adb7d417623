/*
 * Draws one row of the cvc participants list. CvcParticipantsTabControl builds each Info with the
 * member's event DP, the matching city member, the event and a rank that starts at 1.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class CvcRewardParticipantControl : SelectableObjectControl
	{
		public class Info
		{
			public CvcMember cvcMember;
			public CityMember cityMember;
			public CvcInfo cInfo;

			/// <summary>
			/// The one-based position in the sorted participants list, used both as the displayed
			/// rank and for row shading.
			/// </summary>
			public int index;

			public Info(CvcMember cvcMember, CityMember cityMember, CvcInfo cInfo, int index)
			{
				this.cvcMember = cvcMember;
				this.cityMember = cityMember;
				this.cInfo = cInfo;
				this.index = index;
			}
		}

		public TextMeshProUGUI indexText;
		public TextMeshProControl cvcMemberName;
		public Text cvcMemberNameAsianFalbback;
		public TextMeshProUGUI cvcMemberDp;

		public Image background;

		public Material light;
		public Material dark;

		private CvcMember cvcMember
		{
			get { return data != null ? (data as Info).cvcMember : null; }
		}

		private CityMember cityMember
		{
			get { return data != null ? (data as Info).cityMember : null; }
		}

		private CvcInfo cInfo
		{
			get { return data != null ? (data as Info).cInfo : null; }
		}

		private int index
		{
			get { return data != null ? (data as Info).index : 0; }
		}


		protected override void OnUpdateUI()
		{
			if (data != null)
			{
				indexText.text = string.Format("{0}.", Utils.FormatNumber(index, ','));

				// Even positions use the light material and odd ones the dark, so rows alternate
				// down the list.
				if (index % 2 == 0)
				{
					background.material = light;
					background.SetMaterialDirty();
				}
				else
				{
					background.material = dark;
					background.SetMaterialDirty();
				}

				// The name shown comes from the city member, while the DP comes from the event
				// member.
				if (Game.instance.IsAsianLanguage(cityMember.name))
				{
					cvcMemberNameAsianFalbback.gameObject.SetActive(true);
					cvcMemberNameAsianFalbback.text = cityMember.name;
					cvcMemberNameAsianFalbback.font = Game.instance.asianFont;

					cvcMemberName.gameObject.SetActive(false);
				}
				else
				{
					cvcMemberNameAsianFalbback.gameObject.SetActive(false);
					cvcMemberName.gameObject.SetActive(true);
					cvcMemberName.text = cityMember.name;

					// The player's own row is found by comparing playername with the user's
					// PlayerName, not by the displayed name.
					if (cityMember.playername == Game.instance.user.PlayerName.value)
					{
						cvcMemberName.SetMaterial("player");
					}
					else
					{
						cvcMemberName.SetMaterial("user");
					}
				}

				cvcMemberDp.text = Utils.FormatNumber(cvcMember.dp, ',');
			}
		}
	}
}
