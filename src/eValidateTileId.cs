namespace Bellanor
{
	/// <summary>
	/// Answer of Floor.ValidateModulePos: the first reason a footprint does not fit, or eValid.
	/// </summary>
	public enum eValidateTileId
	{
		eValid,
		eOutOfFloor,
		eInvalidFloor,
		eOccupied,
		eNotAgainstWall
	}
}
