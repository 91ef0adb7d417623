/*
 * Holds the selected floor and wall and a string of unlocked ones for each. IsUnlocked tests
 * whether the identifier occurs as a substring of the unlocked string, and Reset clears both
 * selections but keeps the unlocks.
 */
namespace Bellanor
{
	[NetworkObjectMetaData]
	public class ShopCustomizations : NetworkObject
    {
		#region NetworkObjectAttributes
		[NetworkObjectAttributeAlias("floor")]
		public Field<string> Floor;

		[NetworkObjectAttributeAlias("floorUnlk")]
		public Field<string> UnlockedFloors;

		[NetworkObjectAttributeAlias("wall")]
		public Field<string> Wall;

		[NetworkObjectAttributeAlias("wallUnlk")]
		public Field<string> UnlockedWalls;
		#endregion

		#region Convenience
		public bool IsUnlocked(ShopCustomizationData cData)
		{
			if(cData.type == ShopCustomizationData.Type.Floor)
			{
				return UnlockedFloors.value.Contains(cData.identifier);
			}
			// Any type other than Floor is checked against the unlocked walls.
			return UnlockedWalls.value.Contains(cData.identifier);
		}

		public void Reset()
		{
			Floor.value = string.Empty;
			Wall.value = string.Empty;
		}
		#endregion
	}
}
