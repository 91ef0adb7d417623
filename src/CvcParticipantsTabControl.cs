/*
 * Lists the city members taking part in one cvc event, sorted by DP from highest to lowest, and
 * shows the player's own rank in a separate panel. The list is rebuilt from local data whenever
 * the tab is enabled or the city's cvc list changes, and no server request is made. Ranks count
 * only members that are also found in City.members.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class CvcParticipantsTabControl : ObjectControl
	{
		public ListView listView;
		public TextMeshProUGUI indexText;
		public TextMeshProControl cvcPlayerName;
		public Text cvcPlayerNameAsianFalbback;
		public TextMeshProUGUI cvcPlayerDp;
		public ImageLoader emblemImage;
		public RectTransform playerPanel;

		private ServerCommand _command = new ServerCommand();

		private CvcInfo cInfo
		{
			get
			{
				return (data as CvcInfo);
			}
		}

		private void Start()
		{
			Game.instance.user.City.cvc.onChange += OnCvcChange;
		}

		private void OnCvcChange(object sender, CallbackArg e)
		{
			UpdateUI();
		}


		protected override void OnEnable()
		{
			//to update player DP
			OnUpdateUI();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Game.instance.user.City.cvc.onChange -= OnCvcChange;
		}

		protected override void OnUpdateUI()
		{
			// There is nothing to show until a CvcInfo has been assigned as data.
			if (cInfo == null)
			{
				return;
			}

			if (data != null)
			{
				listView.DeleteAll();

				int count = 1;

				// Expects the event to exist in the city's list; when it is missing the tab is
				// left empty.
				CvcBuilding cvc = Game.instance.user.City.cvc.SingleOrDefault(x => x.uid == cInfo.cvcData.uid);

				if (cvc == null)
				{
					playerPanel.gameObject.SetActive(false);
					return;
				}

				// OrderByDescending is a stable sort, so members with equal DP keep their order
				// from cvc.members.
				IOrderedEnumerable<CvcMember> orderedMembers = cvc.members.OrderByDescending(x => x.dp.value);

				int playerIndex = -1;

				foreach (var member in orderedMembers)
				{
					// SingleOrDefault throws if two city members share an id. Members with no
					// match are skipped without using up a rank.
					CityMember cityMember = Game.instance.user.City.members.SingleOrDefault(x => x.id == member.id);

					if (cityMember != null)
					{
						if (cityMember.id == Game.instance.user.Id)
						{
							// Example: with DPs A=500, player=300 and B=100, where A is missing
							// from City.members, the player gets rank 1 and B gets rank 2.
							playerIndex = count;
						}

						listView.AddItem(new CvcRewardParticipantControl.Info(member, cityMember, cInfo, count));
						count++;
					}
				}

				// Still -1 means the player was not among the listed members, so the personal
				// panel is hidden.
				if (playerIndex == -1)
				{
					playerPanel.gameObject.SetActive(false);
				}
				else
				{
					playerPanel.gameObject.SetActive(true);

					indexText.text = string.Format("{0}.", Utils.FormatNumber(playerIndex, ','));

					// The emblem index is shifted by one to match asset names that start at 01.
					emblemImage.LoadAsync(string.Format("clan_emblem_{0:D2}", (Game.instance.user.City.emblem + 1)));

					string name = Game.instance.user.Name;

					if (Game.instance.IsAsianLanguage(name))
					{
						cvcPlayerNameAsianFalbback.gameObject.SetActive(true);
						cvcPlayerNameAsianFalbback.text = name;

						cvcPlayerNameAsianFalbback.font = Game.instance.asianFont;

						cvcPlayerName.gameObject.SetActive(false);
					}
					else
					{
						cvcPlayerNameAsianFalbback.gameObject.SetActive(false);
						cvcPlayerName.gameObject.SetActive(true);

						cvcPlayerName.text = name;

						if (name == Game.instance.user.Name)
						{
							cvcPlayerName.SetMaterial("player");
						}
						else
						{
							cvcPlayerName.SetMaterial("user");
						}
					}

					// The personal DP comes from cInfo.dp rather than from the player's member
					// entry.
					cvcPlayerDp.text = Utils.FormatNumber(cInfo.dp, ',');
        }
			}
		}
	}
}
