/*
 * Marks one corner of a Region and holds its iso placement; when linked to a region, it is drawn
 * as a sphere in the region's gizmo color and size.
 */
using UnityEngine;

namespace Bellanor
{
    public class RegionPoint : MonoBehaviour
    {
        public Region Region;
        public IsoPlacement IsoPlacement;

        private void OnDrawGizmos()
        {
            if (Region == null)
            {
                return;
            }

            Gizmos.color = Region.RegionPointGizmoColor;
            Gizmos.DrawSphere(transform.position, Region.RegionPointGizmoSize);
        }
    }

}
