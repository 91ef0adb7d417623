/*
 * Builds a table of win-streak rows when the control awakes. It creates one prefab instance per
 * matchmaking entry in the game data, in data order, gives each its streak and point values, and
 * parents it under panel.
 */
using UnityEngine;
using TMPro;

namespace Bellanor
{
    public class CvcDominationMatchStreakInfoControl : Control
    {
	    public GameObject cvcDominationMatchStreakInfoDataPrefab;
	    public Transform panel;
	    
	    protected override void Awake()
        {
            base.Awake();
            PopulateStreakInfo();
        }
	    
	    void PopulateStreakInfo()
	    {
		    foreach (CvcDominateMatchMakingData matchData in Game.instance.data.cvcDominateMatchMakingData)
		    {
			    GameObject matchObj = Instantiate(cvcDominationMatchStreakInfoDataPrefab, Vector3.zero, Quaternion.identity);
			    CvcDominationMatchStreakInfoItemControl matchObjControl = matchObj.GetComponent<CvcDominationMatchStreakInfoItemControl>();
			    // The streak is set before the matchmaking data, because SetMatchMakingData
			    // re-evaluates the highlight using it.
			    matchObjControl.SetWinStreak(matchData.winStreak);
			    matchObjControl.SetMatchMakingData(matchData);
			    matchObj.transform.SetParent(panel);
			    // SetParent keeps the world transform by default, which can alter local scale, so
			    // the scale is reset to one afterwards.
			    matchObj.transform.localScale = Vector3.one;
		    }
	    }

    }
}
