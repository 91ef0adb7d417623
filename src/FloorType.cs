namespace Bellanor
{
	/// <summary>
	/// What a kind of tile allows; shared by every tile of that kind.
	/// </summary>
	public class FloorType
	{
		public eFloorId floorId;
		public bool walkable;
		public bool canPlaceModule;
		/// <summary>
		/// One letter drawn for the tile by the debug nav mesh dump.
		/// </summary>
		public string debugPrefab;
	}
}
