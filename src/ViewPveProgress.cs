/*
 * Displays a full-screen PvE progress graph built from itemsGathered and isPrediction. On shutdown
 * it removes the graph and can go on to open the quest view for the city's current PvE.
 */
using UnityEngine;

namespace Bellanor
{
    public class ViewPveProgress : View
    {
        public PveProgressControl pvePrefab;
        public long itemsGathered { get; set; }
        public bool loadQuestView = false;

        /// <summary>
        /// Defaults to true, so the graph is a prediction unless a caller sets this to false.
        /// </summary>
        private bool _isPrediction = true;
        public bool isPrediction {
            get {
                return _isPrediction;
            }
            set {
                _isPrediction = value;
            }
        }

        protected override void OnViewShow()
        {
            base.OnViewShow();

            PveProgressControl graph = Control.Clone<PveProgressControl>(pvePrefab);
            // Both values are read only here, so callers must set them before ViewShow.
            graph.data = new PveProgressControl.Info(itemsGathered, isPrediction);
            WindowManager.instance.SetFullScreenWindow(graph, false, false);
        }

        protected override void OnViewShutdown()
        {
            base.OnViewShutdown();
            WindowManager.instance.RemoveCurrentFullScreenWindow();

            // With loadQuestView set, the quest view opens marked redeployed, for the PvE whose
            // uid is stored on the user's city.
            if (loadQuestView) {
                ViewQuest quest = Game.instance.views.ViewCreate<ViewQuest>();
                quest.pveInfo = new PveInfo(Game.instance.data.FindPve(Game.instance.user.City.pveUid));
                quest.redeployed = true;
                quest.ViewShow();
            }
        }
    }
}
