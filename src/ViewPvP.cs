/*
 * Builds the PvP battlefield. On Start it picks one of four ground prefabs from the user's
 * Elo-based rank, places the clone under worldRoot and hands it the PvP camera. UI toggles are
 * passed on to the PvP state's manager.
 */
using UnityEngine;

namespace Bellanor
{
    public class ViewPvP : View
    {
        public Transform worldRoot;
        public PvPCamera pvpCam;
        public IsoCamera isoCamera;
        PvPGround _ground;
        public PvPGround ground {
            get { return _ground; }
        }
        protected override void OnViewShow() {
            base.OnViewShow();
        }
        protected override void OnViewShutdown() {
            base.OnViewShutdown();
        }
        void Start() {
            // The rank from GetPvpRankByElo is raised by one before the bands below are tested.
            // For example, a returned 20 becomes 21, which is in the 17 to 24 band and loads
            // PvPGroundSolo2.
            int rank = Game.instance.user.GetPvpRankByElo(Game.instance.user.PvPElo) + 1;
            GameObject groundGameObject;
            if (rank > 24) {
                groundGameObject = Game.instance.assets.CloneGameObject("PvPGroundSolo3");
            } else if (rank > 16) {
                groundGameObject = Game.instance.assets.CloneGameObject("PvPGroundSolo2");
            } else if (rank > 8) {
                groundGameObject = Game.instance.assets.CloneGameObject("PvPGroundSolo1");
            } else {
                groundGameObject = Game.instance.assets.CloneGameObject("PvPGroundSolo0");
            }
            // If the clone fails, ground stays null.
            if (groundGameObject != null) {
                // Passing false keeps the prefab's local placement relative to worldRoot instead
                // of keeping its world placement.
                groundGameObject.transform.SetParent(worldRoot, false);
                _ground = groundGameObject.GetComponent<PvPGround>();
                _ground.pvpCamera = pvpCam;
            }
        }
        public void ActivateUI(bool activate) {
            // The call does nothing unless gameMachine.InIn reports StatePvP.
            if (Game.instance.gameMachine.InIn<StatePvP>()) {
                Game.instance.gameMachine.GetState<StatePvP>().manager.ActivateUI(activate);
            }
        }
    }
}
