/*
 * Holds a tile's sprite renderer and a placement-valid flag; it has no behaviour.
 */
using UnityEngine;

namespace Bellanor
{
public class PlacementTile : MonoBehaviour
{
	public SpriteRenderer spriteRenderer;
	public bool validPlacement;
}
}
