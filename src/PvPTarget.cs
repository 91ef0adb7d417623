/*
 * An opponent entry for PvP as sent by the server. It holds id, names, level, city and emblem, the
 * opposing team as a list of Customer objects, and the opponent's Elo score and rank.
 */
namespace Bellanor
{
	[NetworkObjectMetaData]
	public class PvPTarget : NetworkObject
    {
		#region NetworkObjectAttributes
		[NetworkObjectAttributeAlias("id")]
		public string id;

		[NetworkObjectAttributeAlias("name")]
		public string name;
		
		[NetworkObjectAttributeAlias("playerName")]
		public string playerName;
		
		[NetworkObjectAttributeAlias("level")]
		public long level;
		
		[NetworkObjectAttributeAlias("pvpTeam")]
		public FieldList<Customer> pvpTeam;

        [NetworkObjectAttributeAlias("city")]
        public string city;

        [NetworkObjectAttributeAlias("emblem")]
        public long emblem;

        [NetworkObjectAttributeAlias("pvpElo")]
		public long pvpElo;

		[NetworkObjectAttributeAlias("pvpRank")]
		public long pvpRank;
		#endregion
	}
}
