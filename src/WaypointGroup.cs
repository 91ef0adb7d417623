using UnityEngine;
using System.Collections.Generic;

namespace Bellanor
{

    /// <summary>
    /// A set of wander targets for NPCs, built in the editor.
    /// </summary>
    public class WaypointGroup : MonoBehaviour
    {
        public List<Waypoint> Waypoints = new List<Waypoint>();
        public float GizmoSize = 1.0f;
        public Color GizmoColor = UnityEngine.Color.yellow;

        public Waypoint AddWaypoint()
        {
            GameObject go = new GameObject();
            // Names follow the count, so deleting a waypoint can leave duplicate names.
            go.name = "Waypoint " + Waypoints.Count;

            Waypoint wp = go.AddComponent<Waypoint>();
            wp.Group = this;
            Waypoints.Add(wp);

            wp.transform.parent = transform;
            // A new waypoint starts at the group origin and is then snapped to the grid.
            wp.transform.localPosition = Vector3.zero;

            wp.IsoPlacement = wp.gameObject.AddComponent<IsoPlacement>();
            wp.IsoPlacement.Snap();

            return wp;
        }

        public void SnapWaypoints()
        {
            for (int i = 0; i < Waypoints.Count; ++i)
            {
                Waypoints[i].IsoPlacement.Snap();
            }
        }

        /// <summary>
        /// Randomly selects one of the waypoints in the waypoint group
        /// bannedCoordinates allows us to eliminate a waypoint from the random process if this entity occupies it
        /// If thats the only waypoint, this function will return that waypoint
        /// </summary>
        public Waypoint SelectRandomWaypoint(Vector2i bannedCoordinates)
        {
            // The scan starts at a random index and wraps around, so each waypoint is tried once.
            int index = Random.Range(0, Waypoints.Count);

            for (int i = 0; i < Waypoints.Count; ++i)
            {
                Waypoint wp = Waypoints[index];

                if (wp.IsoPlacement.isoPos.x != bannedCoordinates.x || 
                    wp.IsoPlacement.isoPos.y != bannedCoordinates.y)
                {
                    return wp;
                }

                index++;

                if (index >= Waypoints.Count)
                {
                    index = 0;
                }
            }

            // Every waypoint sits on the banned tile here, so any of them is returned. An empty
            // list throws.
            return Waypoints[Random.Range(0, Waypoints.Count)];
        }
    }

}
