/*
 * Moves the object's local position to the nearest iso grid cell as rounded by Floor, and records
 * that cell in isoPos; sizeX, sizeY and lockPosition are not read here.
 */
using UnityEngine;

namespace Bellanor
{
    [ExecuteInEditMode]
    public class IsoPlacement : MonoBehaviour
    {
        public Vector2i isoPos;
        public int sizeX = 1;
        public int sizeY = 1;
        public bool lockPosition;

        public void Snap()
        {
            int x, y;
            Floor.GetRoundIsoPosFromLocalPos(transform.localPosition, out x, out y);
            transform.localPosition = x * Floor.xUnitVector + y * Floor.yUnitVector;
            isoPos.x = x;
            isoPos.y = y;
        }
    }
}
