/*
 * A city member that also carries the name of its city from "cityName".
 */
namespace Bellanor
{
	[NetworkObjectMetaData]
	public class WorldMember : CityMember
    {
		#region NetworkObjectAttributes
		[NetworkObjectAttributeAlias("cityName")]
		public string cityName;
		#endregion
	}
}
