/*
 * One row of the win-streak table. It shows a streak length and the points for grand victory,
 * victory and defeat, and highlights itself when the player's wins since their last crushing
 * defeat equal this row's streak. On enable it finds the player's member record in the building
 * held by PvPManager._cvcInfo and follows that counter's changes; on disable it stops. The last
 * row in the data also catches every streak at or beyond its value.
 */
using TMPro;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

namespace Bellanor
{
	public class CvcDominationMatchStreakInfoItemControl : MonoBehaviour
	{
		public TextMeshProUGUI winStreakText;
		public TextMeshProUGUI grandVictoryText;
		public TextMeshProUGUI victoryText;
		public TextMeshProUGUI defeatText;
		
		public Image highlight;

		private int winStreak;

		private CvcMember myMember;

		private void OnEnable()
		{
			// The member lookup is cached once it succeeds. For a non-member it stays null, is
			// retried on each enable, and the highlight is then judged as 0 wins.
			if (myMember == null)
			{
				//get member
				CvcBuilding cvcBuilding = Game.instance.user.City.cvc.SingleOrDefault(x => x.uid == PvPManager._cvcInfo.cvcData.uid);
				myMember = cvcBuilding.members.SingleOrDefault(x => x.id == Game.instance.user.Id);
			}

			if (myMember != null)
			{
				myMember.winsSinceCrushingDefeat.onChange += CvcPvpWinStreakOnChange;
			}
			
			CvcPvpWinStreakOnChange(null,null);
		}

		private void OnDisable()
		{
			if (myMember != null)
			{
				myMember.winsSinceCrushingDefeat.onChange -= CvcPvpWinStreakOnChange;
			}
		}

		private void CvcPvpWinStreakOnChange(object sender, CallbackArg e)
		{
			highlight.enabled = false;
			
			long winsSinceCrushingDefeat = myMember != null ? myMember.winsSinceCrushingDefeat.value: 0;
			
			// The last data entry is treated as the top streak. For example, with rows for 0, 1, 2
			// and 3 wins, 5 wins highlights only the row for 3, and 2 wins highlights the row for
			// 2.
			int maxWinStreak = Game.instance.data.cvcDominateMatchMakingData[Game.instance.data.cvcDominateMatchMakingData.Count-1].winStreak;
			
			if (winsSinceCrushingDefeat == winStreak || (winsSinceCrushingDefeat >= maxWinStreak && maxWinStreak == winStreak))
			{
				highlight.enabled = true;
			}
		}

		public void SetMatchMakingData(CvcDominateMatchMakingData data)
		{
			winStreakText.text = data.winStreak.ToString();
			grandVictoryText.text = data.dpGrandvictory.ToString();
			victoryText.text = data.dpVictory.ToString();
			defeatText.text = data.dpDefeat.ToString();
			
			// Refreshes the highlight, since the row's streak may have just been set by
			// SetWinStreak.
			CvcPvpWinStreakOnChange(null,null);
		}

		public void SetWinStreak(int winStreak)
		{
			this.winStreak = winStreak;
		}
	}
}
