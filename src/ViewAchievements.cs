/*
 * Achievements view: init clones the achievements control and sets it as the full-screen window,
 * and shutdown removes the current full-screen window. Show and hide do nothing.
 */
namespace Bellanor
{
    using UnityEngine;

    public class ViewAchievements : View
    {
        public AchievementsControl achievementsPrefab;
        private AchievementsControl achievementsControl;

        protected override void OnViewInit()
        {
            achievementsControl = Control.Clone<AchievementsControl>(achievementsPrefab, false);
            WindowManager.instance.SetFullScreenWindow(achievementsControl, false);
        }

        protected override void OnViewShutdown()
        {
            WindowManager.instance.RemoveCurrentFullScreenWindow();
        }

        protected override void OnViewShow()
        {
        }

        protected override void OnViewHide()
        {
        }
    }
}
