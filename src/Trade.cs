/*
 * Defines a trade slot and the item and offer data it carries as synced objects. Trade keeps slot
 * flags, creation and incoming values, a cooldown with its local completion time, and whether
 * anything has sold. willBeInCooldown tells whether the slot is still within the cancel delay
 * counted from Creation.
 */
using System;

namespace Bellanor
{
	[NetworkObjectMetaData]
	public class TradeItemData : NetworkObject
	{
		[NetworkObjectAttributeAlias("itemUid")]
		public string ItemUid;
		[NetworkObjectAttributeAlias("quality")]
		public long Quality;
		[NetworkObjectAttributeAlias("gold")]
		public long Gold;
		[NetworkObjectAttributeAlias("gems")]
		public long Gems;
		[NetworkObjectAttributeAlias("count")]
		public long Count;
	}
	
	[NetworkObjectMetaData]
	public class TradeData : NetworkObject
	{
		[NetworkObjectAttributeAlias("type")]
		public string Type;
		[NetworkObjectAttributeAlias("userName")]
		public string Username;
		[NetworkObjectAttributeAlias("userId")]
		public string UserId;
		[NetworkObjectAttributeAlias("uid")]
		public string Uid;
        [NetworkObjectAttributeAlias("gold")]
		public long Gold;
        [NetworkObjectAttributeAlias("gems")]
		public long Gems;
		[NetworkObjectAttributeAlias("quality")]
		public long Quality;
		[NetworkObjectAttributeAlias("quantity")]
		public long Quantity;	
	}
	
	//index, locked, creation, incoming, cooldown, hasSold, TradeData "data"
	[NetworkObjectMetaData]
	public class Trade : NetworkObject
	{
		/// <summary>
		/// REQUEST is compared against the type of the slot's TradeData.
		/// </summary>
		public const string REQUEST = "request";
		public const string OFFER   = "offer";
		
		[NetworkObjectAttributeAlias("index")]
		public long      Index;
		[NetworkObjectAttributeAlias("locked")]
		public Field<bool>   Locked;
		[NetworkObjectAttributeAlias("premium")]
		public Field<bool> Premium;
		
		[NetworkObjectAttributeAlias("creation")]
		public Field<long> Creation;
		[NetworkObjectAttributeAlias("incoming")]
		public Field<long> Incoming;

		[NetworkObjectAttributeAlias("cooldown")]
		public Field<long> Cooldown;

        [NetworkObjectAttributeAlias("hasSold")]
		public Field<bool> hasSoldAny;

		[NetworkObjectAttributeAlias("data")]
		public TradeData Data;

		[NetworkObjectAttributeAlias("cooldownCompletedIn")]
        public FieldTime CooldownLocalCompleteAt;
        



        public bool willBeInCooldown
		{
			get
			{
				// Returns false at once for a slot that has sold anything or holds a request. A
				// null Data falls through to the time check.
				if ( hasSoldAny || (Data != null &&		Data.Type == REQUEST))
					return false;

				// The delay is multiplied by 1000 before it is added to Creation, so a
				// tradeCancelDelayCooldown of 300 adds 300000. The result is true until that
				// moment, in local time, has passed.
				var date = Utils.FromUnixTime(Creation + (Game.instance.data.constants.tradeCancelDelayCooldown * 1000)).ToLocalTime();
					
				return (date >= DateTime.Now);
			}
		}
	}
}
