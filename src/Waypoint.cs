/*
 * Marks one wander target in a WaypointGroup with an iso placement; when it has a group, it is
 * drawn as a sphere in the group's gizmo color and size.
 */
using UnityEngine;

namespace Bellanor
{
    public class Waypoint : MonoBehaviour
    {
        public WaypointGroup Group;
        public IsoPlacement IsoPlacement;

        private void OnDrawGizmos()
        {
            if (Group == null)
            {
                return;
            }

            Gizmos.color = Group.GizmoColor;
            Gizmos.DrawSphere(transform.position, Group.GizmoSize);
        }
    }

}
