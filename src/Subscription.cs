/*
 * Tracks a subscription by its expiry in milliseconds after Utils.EpochTime. isActive is false at
 * 0 or past expiry, and daysLeft gives whole days remaining. onPurchase extends by the day count
 * of the "offer8" package, counting from now or from the current expiry.
 */
using System;

namespace Bellanor
{
	[NetworkObjectMetaData]
	public class Subscription : NetworkObject
    {
		#region NetworkObjectAttributes
		[NetworkObjectAttributeAlias("expire")]
		public Field<long> Expire;
		#endregion

		#region Convenience
		public bool isActive()
		{
			DateTime lTime = Utils.EpochTime;
			DateTime expireDate = lTime.AddMilliseconds(Expire);
			// An Expire of 0 means no subscription.
			if(Expire == 0 || expireDate < DateTime.Now)
				return false;
			return true;
		}

		public int daysLeft()
		{
			if(	isActive() == false)
				return 0;
			DateTime lTime = Utils.EpochTime;
			DateTime expireDate = lTime.AddMilliseconds(Expire);
			TimeSpan span = expireDate - DateTime.Now;
			// Days truncates, so 2 days 23 hours left gives 2.
			return span.Days;
		}
        
		public void onPurchase()
		{
			GemPackageData gemPackage  = Game.instance.data.gemPackages["offer8"];

			if(!isActive())
			{
				// Example: with a 30-day package, an inactive subscription expires 30 days from
				// now, and one with 3 days left expires 33 days from now.
				Expire.Set((long)(DateTime.Now.AddDays(gemPackage.days) - Utils.EpochTime).TotalMilliseconds);
			}
			else
			{
				DateTime lTime = Utils.EpochTime;
				DateTime expireDate = lTime.AddMilliseconds(Expire);
				Expire.Set((long)(expireDate.AddDays(gemPackage.days) - Utils.EpochTime).TotalMilliseconds);
			}
		}
		#endregion
	}
}
