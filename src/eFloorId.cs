namespace Bellanor
{
	/// <summary>
	/// Kind of floor under a tile or nav node: the shop front, the workshop, the shopkeeper's
	/// counter, the outside, and in the tavern the hall and the bar.
	/// </summary>
	public enum eFloorId
	{
		eShop,
		eExterior,
		eWorkshop,
		eTavern,
		eBarMan,
		eShopCounter
	}
}
