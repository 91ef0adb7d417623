/*
 * Shows one leaderboard prize row. Its data is a PrizeData holding a rank, a previous rank and the
 * rewards, and each UI update writes the rank range and rebuilds one reward item per reward inside
 * the container.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
namespace Bellanor
{
  public class CvcLeaderboardPrizesItemControl : SelectableObjectControl 
  {
    public TextMeshProUGUI rankText;
    public TextMeshProUGUI rankRange;
    public RectTransform control;
    public CvcPrizesRewardItemControl prizePrefab;

    /// <summary>
    /// Empty when no data is set. Data of any type other than PrizeData makes the cast null, and
    /// the access throws.
    /// </summary>
    private List<CvcRewardData> rewards
    {
        get
        {
            if(data != null)
            {
                return (data as PrizeData).rewards;
            }

            return new List<CvcRewardData>();
        }
    }

    private int rank
    {
        get
        {
            if(data != null)
            {
                return (data as PrizeData).rank;  
            }

            return 0;
        }
    }

    private int previousRank
    {
        get
        {
            if(data != null)
            {
                return (data as PrizeData).previousRank; 
            }

            return 0;
        }
    }

    protected override void OnUpdateUI()
    {
        if(data != null)
        {
            int rankDiff = rank - previousRank;
            // Shows a single rank when the gap is under 2, otherwise a span starting one after
            // previousRank. For example, previousRank 3 and rank 10 show "4 - 10", and
            // previousRank 4 and rank 5 show "5".
            rankRange.text = rankDiff < 2 ? rank.ToString() : string.Format("{0} - {1}", previousRank + 1, rank);

            foreach (Transform prizeItemTransform in control.transform)
            {
              // Destroy is deferred to the end of the frame, so the old items still exist while
              // the new ones are added.
              GameObject.Destroy(prizeItemTransform.gameObject);
            }

            int prizeIndex = 0;
            foreach (CvcRewardData reward in rewards)
            {
              // This local control is the clone; this.control is the container field it shadows.
              CvcPrizesRewardItemControl control = Clone(prizePrefab, false);
              control.transform.SetParent(this.control);
              // SetParent keeps the world transform by default, which can change the local scale,
              // so it is reset to 1.
              control.transform.localScale = Vector3.one;

              control.data = new CvcPrizesRewardItemControl.Info(reward);
              prizeIndex++;
            }
        }
    }

    public class PrizeData
    {
        public int rank;
        public int previousRank;
        public List<CvcRewardData> rewards;

        public PrizeData(int rank, int previousRank, List<CvcRewardData> rewards)
        {
            this.rank = rank;
            this.rewards = rewards;
            this.previousRank = previousRank;
        }
    }
  }
}
