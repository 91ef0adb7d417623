/*
 * Fills the participants list view with one row per PvE member, ordered from most to fewest items
 * gathered, and redraws it on enable.
 */
using System.Linq;

using UnityEngine;

namespace Bellanor
{
	public class PveParticipantsControl : ObjectControl
	{
		PveInfo pInfo => data as PveInfo;
		public ListView listView;

		protected override void OnEnable()
		{
			base.OnEnable();

			if (data != null)
				UpdateUI();
		}

		protected override void OnUpdateUI()
		{
			if (data != null)
			{
				listView.DeleteAll();

				// Ranks start at 1 and advance only for members found in the city roster, so a
				// skipped entry leaves no gap in the numbering.
				int index = 1;
				var orderedMembers = Game.instance.user.City.pveMembers.OrderByDescending(x => x.itemsGathered.value);
				foreach (CityPveMember cpm in orderedMembers)
				{
					CityMember cm = Game.instance.user.City.members.SingleOrDefault(x => x.id == cpm.id);
					if (cm != null)
					{
						listView.AddItem(new PveParticipantControl.Info(cpm, cm, pInfo, index));
						++index;
					}
				}
			}
		}
	}
}
