using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// A walkable sub-tile. baseAI is the AI that holds it (standing there or walking to it);
	/// blocked is set while a module stands on it.
	/// </summary>
	public class NavMeshNode
	{
		public Vector2i isoPosition;
		public Vector3 position;
		public eFloorId floorId;
		public BaseAI baseAI;
		public bool blocked;
		public bool walkable = true;

		public NavMeshNode(Vector2i isoPosition, eFloorId floorId)
		{
			this.isoPosition = isoPosition;
			this.floorId = floorId;
			position = isoPosition.x * Floor.xUnitVector + isoPosition.y * Floor.yUnitVector;
		}

		/// <summary>
		/// A node stands for its position where a position is asked (Teleport to a node).
		/// </summary>
		public static implicit operator Vector2i(NavMeshNode node)
		{
			return node.isoPosition;
		}

		/// <summary>
		/// Free for that AI: walkable, not under a module, and held by nobody else.
		/// </summary>
		public bool IsFreeFor(BaseAI ai)
		{
			return walkable && !blocked && (baseAI == null || baseAI == ai);
		}
	}
}
