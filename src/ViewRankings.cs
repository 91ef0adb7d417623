/*
 * Opens the rankings screen as a full-screen window, cloned from rankingsPrefab when the view
 * initialises.
 */
using UnityEngine;

namespace Bellanor
{
    public class ViewRankings : View
    {
        public RankingsControl rankingsPrefab;

        protected override void OnViewInit() {
            var rankingsControl = Control.Clone<RankingsControl>(rankingsPrefab);
            WindowManager.instance.SetFullScreenWindow(rankingsControl);
        }
    }
}
