/*
 * Applies profile info to another city member. It finds the member in the user's city whose id
 * equals the event id, then copies the sign-in and sign-out strings, the achievement stats and the
 * shopkeeper data into that member.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class GetUserInfoEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("_id")]
		public string id;
		[NetworkEventAttributeAlias("signin")]
		public string signin;
		[NetworkEventAttributeAlias("signout")]
		public string signout;
		[NetworkEventAttributeAlias("achStats")]
		public Dictionary<string, object> achievementStats;
		[NetworkEventAttributeAlias("shopkeeper")]
		public Dictionary<string, object> shopkeeper;
		
		public GetUserInfoEvent()
		{
		}
		
		public override NetworkEventExecuteResult Execute()
		{
			// SingleOrDefault gives null when no member matches, so an unknown id is ignored; it
			// throws if two members share the id.
			CityMember member = Game.instance.user.City.members.SingleOrDefault(x => x.id == id);
			
			if (member != null)
			{
				member.signin = signin;
				member.signout = signout;
				member.achievementStats.UpdateFrom(achievementStats);
				member.shopkeeper.UpdateFrom(shopkeeper);
			}
			
			return NetworkEventExecuteResult.Stop;
		}
	}	
}
