namespace Bellanor
{
	/// <summary>
	/// One sub-tile of a floor (a layout tile is 3 by 3 of them).
	/// </summary>
	public class FloorTile
	{
		public FloorType type;
		public int x;
		public int y;

		public FloorTile(FloorType type, int x, int y)
		{
			this.type = type;
			this.x = x;
			this.y = y;
		}

		public eFloorId floorId
		{
			get { return type.floorId; }
		}
	}
}
