/*
 * Updates one hero, found as a customer by uid, from the event data. It clears every equipment
 * slot that arrives as an empty dictionary and records the previous level and xp. It logs a
 * level-up when the incoming level is higher, and finally merges the data into the hero.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bellanor
{
	[NetworkEventMetaData]
	public class HeroUpdateEvent : NetworkEvent
	{
		[NetworkEventAttributeAlias("uid")]
		public string uid;

		public HeroUpdateEvent()
		{
		}

		public override NetworkEventExecuteResult Execute()
		{
			Customer hero = Game.instance.user.FindCustomerByUid(uid);
			// An empty slot dictionary clears that equipment slot; every empty slot in
			// this event is cleared.
			if(data.ContainsKey("wp") && (data["wp"] as Dictionary<string,object>).Count == 0)
			{
				hero.Weapon.uid.value = null;
				hero.Weapon.quality.value = 0;
				hero.Weapon.broken.value = false;
			}
			if(data.ContainsKey("bd") && (data["bd"] as Dictionary<string,object>).Count == 0)
			{
				hero.BodyArmor.uid.value = null;
				hero.BodyArmor.quality.value = 0;
				hero.BodyArmor.broken.value = false;
			}
			if(data.ContainsKey("ht") && (data["ht"] as Dictionary<string,object>).Count == 0)
			{
				hero.HelmetArmor.uid.value = null;
				hero.HelmetArmor.quality.value = 0;
				hero.HelmetArmor.broken.value = false;
			}
			if(data.ContainsKey("gv") && (data["gv"] as Dictionary<string,object>).Count == 0)
			{
				hero.GloveArmor.uid.value = null;
				hero.GloveArmor.quality.value = 0;
				hero.GloveArmor.broken.value = false;
			}
			if(data.ContainsKey("bt") && (data["bt"] as Dictionary<string,object>).Count == 0)
			{
				hero.BootArmor.uid.value = null;
				hero.BootArmor.quality.value = 0;
				hero.BootArmor.broken.value = false;
			}
			if(data.ContainsKey("us") && (data["us"] as Dictionary<string,object>).Count == 0)
			{
				hero.Usable.uid.value = null;
				hero.Usable.quality.value = 0;
				hero.Usable.broken.value = false;
			}
			if(data.ContainsKey("jw") && (data["jw"] as Dictionary<string,object>).Count == 0)
			{
				hero.Jewel.uid.value = null;
				hero.Jewel.quality.value = 0;
				hero.Jewel.broken.value = false;
			}
			
			// oldLevel is taken before UpdateFrom runs, so it keeps the pre-update level; for
			// example, level 4 with an incoming level of 5 stores 4 and logs
			// "Hero:LevelUp:<uid>:5".
			if(data.ContainsKey("level"))
			{
				hero.oldLevel = hero.Level;
				if(hero.Level < (long)data["level"])
				{
					Analytics.LogEvent( string.Format("{0}:{1}:{2}", "Hero:LevelUp", hero.Uid, data["level"]));
				}
			}
			if(data.ContainsKey("xp"))
			{
				hero.oldXp = hero.Xp;
			}
			// A zero oldLevel or oldXp is filled with the current value, so when nothing was
			// recorded the baseline shows no change.
			if(hero.oldLevel == 0)
			{
				hero.oldLevel = hero.Level;
			}
			if(hero.oldXp == 0)
			{
				hero.oldXp = hero.Xp;
			}
			// The merge comes last, so every snapshot above reads the hero's values from before
			// this event.
			hero.UpdateFrom(data);
			return base.Execute();
		}
	}	
}
