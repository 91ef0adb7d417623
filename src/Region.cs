/*
 * Scene component describing a region by four corner points. It is drawn in the editor as an
 * outline and used to pick random iso tiles inside it.
 */
using UnityEngine;

namespace Bellanor
{
    public class Region : MonoBehaviour
    {
        public RegionPoint West;
        public RegionPoint North;
        public RegionPoint East;
        public RegionPoint South;

        public float RegionPointGizmoSize = 1.0f;
        public Color RegionPointGizmoColor = Color.yellow;

        // Draw these points as a rectangle
        private void OnDrawGizmos()
        {
            // Only North is checked; the other three points must be set whenever North is.
            if (North == null)
            {
                return;
            }

            Gizmos.color = RegionPointGizmoColor;
            // Draw lines between points
            Gizmos.DrawLine(North.transform.position, East.transform.position);
            Gizmos.DrawLine(East.transform.position, South.transform.position);
            Gizmos.DrawLine(South.transform.position, West.transform.position);
            Gizmos.DrawLine(West.transform.position, North.transform.position);
        }

        public void GetRandomIsoPos(out int x, out int y)
        {
            // Integer Random.Range excludes its maximum: North at (2, 3), East x of 8 and West y
            // of 10 give x in 2..7 and y in 3..9.
            x = Random.Range(North.IsoPlacement.isoPos.x, East.IsoPlacement.isoPos.x);
            y = Random.Range(North.IsoPlacement.isoPos.y, West.IsoPlacement.isoPos.y);
        }
    }

}
