/*
 * Holds one quest's networked state and the static rules that turn quest and adventure data into
 * experience, scores, equipment requirements and gem costs. Quest's aliased fields sync as a
 * NetworkObject. Reset blanks them inside one callback batch. The static helpers read game data
 * through Game.instance. CompiledPowers folds a party's unlocked powers into one shared set plus
 * one set per member. HeroStatus is the per-hero result held in a quest's Status list, and each
 * one carries QuestReward loot, gold, xp and per-slot equipment flags.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace Bellanor
{
	[NetworkObjectMetaData]
	public class Quest : NetworkObject
	{
		public const string STORY                       = "story";
		public const string ADVENTURE                   = "adventure";
		public const string BULK                        = "bulk";
		public const string QUEST_MEDALS_NOTIFICATION   = "quest_medals_notification";

		
		public const string QUEST_STATE_DONE            = "done";
		public const string QUEST_STATE_LEAVING         = "leaving";

		public const int    MAX_COMPANIONS              = 4;
		public const int    MAX_ADVENTURE_FLOORS        = 5;
		
		
		public System.EventHandler BulkEndEvent;
		
		[NetworkObjectAttributeAlias("index")]
		public long Index;
		[NetworkObjectAttributeAlias("locked")]
		public Field<bool> Locked;
		[NetworkObjectAttributeAlias("premium")]
		public Field<bool> Premium;

		[NetworkObjectAttributeAlias("uid")]
		public Field<string> Uid;
		[NetworkObjectAttributeAlias("type")]
		public Field<string> Type;
		[NetworkObjectAttributeAlias("begin")]
		public Field<long> Begin;
		[NetworkObjectAttributeAlias("end")]
		public Field<long> End;

		[NetworkObjectAttributeAlias("floor")]
		public Field<long> Floor;			    //Indicates floor (for adventures)
		
		[NetworkObjectAttributeAlias("secondsCompletedIn")]
		public FieldTime LocalCompleteAt;
		[NetworkObjectAttributeAlias("state")]
		public Field<string> State;
		
		
		[NetworkObjectAttributeAlias("party")]
		public FieldList<string> Party;
		
		
		[NetworkObjectAttributeAlias("status")]
		public FieldList<HeroStatus> Status;
		
		
		public Quest()
		{
		}		
		
		public void Reset()
		{
			// The assignments between BeginUpdate and EndUpdate form one batch, so EndUpdate must
			// be reached for the batch to close.
			callbackContext.BeginUpdate();
			
				Type.value   = null;
				// -1 stands for no floor, since the adventure score helper never asks for a floor
				// below 1.
				this.Floor.value = -1;
				this.State.value    = null;
				
				Party.Clear();
				Begin.value = 0;
				End.value   = 0;
				Status.Clear();
				
				Uid.value = null;

            callbackContext.EndUpdate();

		}
		
		/// <summary>
		/// Gives the experience for one adventure floor, keyed on the level of that floor's reward
		/// item. The floor must have reward data whose item exists. The base is the xp of hero
		/// level entry (level - 1) times adventureXpFactor raised to max(1, level / 2), and it is
		/// never below 1. For example, item level 6 gives exponent 3, and level 1 gives exponent 1.
		/// </summary>
		public static long GetAdventureXp(AdventureData adventureData, long floor)
		{
			AdventureRewardData ard = Game.instance.data.FindAdventureRewardData(adventureData.uid, floor);
			ItemData            id  = Game.instance.data.FindItem(ard.uid);

            float tempAdventureXp = Mathf.Max(1, Game.instance.data.GetHeroLevel(id.level - 1).xp * Mathf.Pow(Game.instance.data.Constants.adventureXpFactor, Mathf.Max(1, id.level / 2.0f)));
       		
			// Only adventures get this scaling. With item level 6 and difficulty 2 the factor is 1
			// + 8 × difficultyXpMultiplierPerLevel.
			tempAdventureXp *= (1.0f + (id.level + adventureData.difficulty) * Game.instance.data.Constants.difficultyXpMultiplierPerLevel);
			long adventureXp = Utils.roundToNiceNumber(tempAdventureXp);

            return adventureXp;
		}
		
		/// <summary>
		/// Uses the same base formula as GetAdventureXp, but with questXpFactor and the quest's own
		/// level, and with no difficulty scaling before rounding.
		/// </summary>
		public static long GetQuestXp(QuestData questData)
		{
			float tempQuestXp  = Mathf.Max(1, Game.instance.data.GetHeroLevel(questData.level - 1).xp * Mathf.Pow(Game.instance.data.Constants.questXpFactor, Mathf.Max(1, questData.level / 2.0f)));

            long questXp = Utils.roundToNiceNumber(tempQuestXp);

            return questXp;
		}
		
		public static long GetQuestScore(QuestData questData)
		{
			// For example, level 5 with difficulty 2 scores 7. The adventure overloads add
			// difficulty to the reward item's level in the same way.
			return questData.level + questData.difficulty;
		}
		
		/// <summary>
		/// Score of the floor the player fights next in an adventure: the one after the bosses
		/// already beaten (floor 1 without progress), at most the last floor.
		/// </summary>
		public static long GetAdventureScore(AdventureData adventureData)
		{
			long floor = 1;
			// With no user or no status record the floor stays 1. Otherwise it is boss + 1 capped
			// at maximumAdventureFloors, so boss 2 gives floor 3, and boss 5 with a cap of 5 gives
			// 5.
			AdventureStatus status = Game.instance.user != null ? Game.instance.user.FindAdventureStatusByUid(adventureData.uid) : null;
			if (status != null)
				floor = Math.Min(status.boss.value + 1, Game.instance.data.Constants.maximumAdventureFloors);
			return GetAdventureScore(adventureData, Math.Max(1, floor));
		}

		public static long GetAdventureScore(AdventureData adventureData, long floor)
		{
			AdventureRewardData ard = Game.instance.data.FindAdventureRewardData(adventureData.uid, floor);			
			ItemData            id  = Game.instance.data.FindItem(ard.uid);
			
			return id.level + adventureData.difficulty;
		}

        

        /// <summary>
        /// Returns the equipment uid required from this customer on this quest. It returns null
        /// when either argument is null, and an empty string when the customer is neither the
        /// quest's hero nor any companion.
        /// </summary>
        public static string GetItemRestriction(Customer customer, QuestData questData)
        {
            if (customer != null && questData != null)
            {
                string itemUid = string.Empty;
                if (questData.hero == customer.Uid)
                {
                    itemUid = questData.equipment0;
                }
                else
                {
                    // Companion N pairs with equipmentN, while equipment0 belongs to the hero; the
                    // first matching companion wins. QuestData must declare fields named
                    // companion1 to companion4 and equipment1 to equipment4, because GetField
                    // returns null for a missing name and the GetValue call then throws.
                    for (int j = 1; j <= Quest.MAX_COMPANIONS; j++)
                    {
                        // Craft a reflection field path to the member
                        FieldInfo fInfo = questData.GetType().GetField("companion" + j.ToString());

                        string companionId = (fInfo.GetValue(questData) as string);
                        if (companionId == customer.Uid)
                        {
                            fInfo = questData.GetType().GetField("equipment" + j.ToString());
                            itemUid = (fInfo.GetValue(questData) as string);
                            break;
                        }
                    }
                }

                return itemUid;
            }
            return null;

        }



        public long instantGemCost
		{
			get
			{	
				// Remaining time until local completion. It is rounded up to whole seconds, so
				// 90.2 s becomes 91, then priced on questCurves and rounded up again.
				TimeSpan ts = LocalCompleteAt.Get() - DateTime.Now;
                double cost = Utils.applySegmentedCurve(Game.instance.data.questCurves, (Int64) Math.Ceiling(ts.TotalSeconds));

				return (Int64) Math.Ceiling(cost);
			}			
		}
		
		public class CompiledPowers
		{
			/// <summary>
			/// Built in two passes over the party. The first pass creates one Powers per member.
			/// The second pass spreads each member's unlocked powers onto the shared set or onto
			/// the other members.
			/// </summary>
			public CompiledPowers(List<Customer> party)
			{
                @global = new Customer.Powers();

                heroes  = new List<Customer.Powers>();
				
				// heroes[i] lines up with party[i]. The boolean is true only for index 0, the
				// party leader.
				for (int i = 0; i < party.Count; i++)
					heroes.Add(new Customer.Powers(party[i], (i == 0)));
				
				for (int i = 0; i < party.Count; i++)
				{
					Customer        cst   = party[i];
						
					// Only powers whose levelReq the member has reached are counted.
					foreach (Customer.PowerInfo pwi in cst.PowersInfo.Where(x => x.levelReq <= cst.Level))
					{
						// Leader-conditioned powers take effect only when their owner is first in
						// the party.
						if (pwi.power.condition == "leader" && i > 0)
							continue;
						
						// Hero-targeted powers are skipped in this pass, and global ones go to the
						// shared set. Any other target applies to every other member that passes
						// the gender and class filters below. A target that is neither a gender
						// nor a class applies to all other members.
						if (pwi.power.target == "hero")
							continue;
						else if (pwi.power.target == "global")
							@global.AddValue(pwi.power.modifierField, Convert.ToDouble(pwi.power.modifierValue));
						else
						{
							for (int j = 0; j < party.Count; j++)
							{
								Customer party_cst  = party[j];
								CustomerData party_csd = party[j].data;
								
								//Check self
								if (cst == party_cst)
									continue;
								
								//Check gender
								if ((pwi.power.target == "male" || pwi.power.target == "female") && 
									party_csd.gender != pwi.power.target)
									continue;
								
								//Check class
							 	if ((pwi.power.target == "fighter" || pwi.power.target == "rogue" || pwi.power.target == "magic") && 
									party_csd.classtype != pwi.power.target)
									continue;
								
								heroes[j].AddValue(pwi.power.modifierField, Convert.ToDouble(pwi.power.modifierValue));
							}
						}
					}
				}
			}

            
            public Customer.Powers @global;
			public List<Customer.Powers> heroes;
		}
	 }
	
	 [NetworkObjectMetaData]
	 public class QuestReward : NetworkObject
	 {
		[NetworkObjectAttributeAlias("t")]
		public string   type;
		[NetworkObjectAttributeAlias("u")]
		public string   rewardUid;
		[NetworkObjectAttributeAlias("q")]
		public long     rewardQuality;
		[NetworkObjectAttributeAlias("a")]
		public long     amount;
	}
	
	[NetworkObjectMetaData]
	 public class HeroStatus : NetworkObject
	 {
		[NetworkObjectAttributeAlias("liv")]
		public bool                 alive;
		
		[NetworkObjectAttributeAlias("wp")]
		public bool                 weapon;
		[NetworkObjectAttributeAlias("bd")]
		public bool                 body;
		[NetworkObjectAttributeAlias("ht")]
		public bool                 helmet;
		[NetworkObjectAttributeAlias("gv")]
		public bool                 glove;
		[NetworkObjectAttributeAlias("bt")]
		public bool                 boot;
		[NetworkObjectAttributeAlias("us")]
		public bool                 usable;
		[NetworkObjectAttributeAlias("jw")]
		public bool                 jewel;
		
		[NetworkObjectAttributeAlias("l")]
		public FieldList<QuestReward>   loot;
		[NetworkObjectAttributeAlias("g")]
		public long                     gold;
		[NetworkObjectAttributeAlias("x")]
		public long                     xp;
		
		/// <summary>
		/// True when any of the seven equipment flags is set.
		/// </summary>
		public bool hasBrokenItems
		{
			get
			{
				return  (weapon || body || helmet || glove || boot || usable || jewel);
			}
		}
	}
}
