/*
 * Stores a friend's id, name and picture URL plus a lower-cased copy of the name; name must not be
 * null.
 */
using UnityEngine;

namespace Bellanor
{
	public class FacebookFriendData
	{
		public string id;
		public string name;
		public string nameLC;
		public string pictureUrl;
		
		public FacebookFriendData(string id, string name, string pictureUrl)
		{
			this.id = id;
			this.name = name;
			this.nameLC = name.ToLower();
			this.pictureUrl = pictureUrl;
		}
	}
}
