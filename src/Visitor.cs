/*
 * Network-synced shop visitor whose fields are filled from server attributes by alias. It prices
 * trades and works out the energy cost of each shop action from static game data, the user's
 * modifiers and its own per-visit state. Surcharge, discount, suggestion and bargain costs share
 * one formula. That formula scales the item level by an action ratio, adjusts it for the
 * customer's proficiency with the item type, then scales it by the customer's intelligence and
 * patience. Reset clears the per-visit fields.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

namespace Bellanor
{
	[NetworkObjectMetaData()]
	public class Visitor : NetworkObject
	{
		public const string SELLER = "seller";
		public const string BUYER = "buyer";
		public const string BULK = "bulk";

		[NetworkObjectAttributeAlias("index")]
		public long Index;
		
		[NetworkObjectAttributeAlias("locked")]
		public bool IsLocked;
		
		[NetworkObjectAttributeAlias("uid")]
		public Field<string> Uid;
		
		[NetworkObjectAttributeAlias("type")]
		public string Type;

		[NetworkObjectAttributeAlias("isCom")]
		public Field<bool> HasBeenComplimented;
		
		[NetworkObjectAttributeAlias("isDis")]
		public Field<bool> HasBeenDiscounted;
		
		[NetworkObjectAttributeAlias("isSur")]
		public Field<bool> HasBeenSurcharged;
		
		[NetworkObjectAttributeAlias("level")]
		public long Level;
		
		[NetworkObjectAttributeAlias("bargain")]
		public Field<long> BargainCount;
		
		[NetworkObjectAttributeAlias("surcharge")]
		public Field<long> Surcharge;
		
		[NetworkObjectAttributeAlias("discount")]
		public Field<long> Discount;
		
		[NetworkObjectAttributeAlias("reqUid")]
		public string RequestedUid;

		[NetworkObjectAttributeAlias("cCh")]
		public Field<long> CountChange;
		
		[NetworkObjectAttributeAlias("seed")]
		public long Seed;
		
		[NetworkObjectAttributeAlias("reqQual")]
		public long RequestedQuality;
		
		[NetworkObjectAttributeAlias("bulk")]
		public FieldList<Dictionary<string, System.Object>> BulkItems;
		
		/// <summary>
		/// Fired through Utils.Fire by TransactionSucceed.
		/// </summary>
		public Action onTransactionSucceed;

		/// <summary>
		/// Looked up from the user's customers by Uid on every read.
		/// </summary>
		public Customer Customer
		{
			get 
			{ 
				return Game.instance.user.FindCustomerByUid((string)Uid);
			}
		}

		/// <summary>
		/// Clears the request and bargaining state. Index, IsLocked, Seed, Surcharge, Discount and
		/// BulkItems are left as they are.
		/// </summary>
		public void Reset()
		{
			Uid.Set(null);
			Type = null;
			
			HasBeenComplimented.Set(false);
			HasBeenDiscounted.Set(false);
			HasBeenSurcharged.Set(false);
			Level = 0;

			BargainCount.Set(0);
			CountChange.Set(0);
			RequestedUid = null;
			RequestedQuality = 0;
		}

		/// <summary>
		/// Items that can be offered instead of the requested one. Each must be in stock, usable by
		/// the customer's item type, not the exact requested item and quality, not
		/// quality-disabled, and no more than maxCustomerSuggestLevelDelta levels above the
		/// visitor.
		/// </summary>
		public List<InventoryItemProxy> GetSuggestableItems()
		{
			ItemData itemData = Game.instance.data.FindItem(RequestedUid);
			List<InventoryItemProxy> items = new List<InventoryItemProxy>(Game.instance.user.InventoryProxy
				.Where(item => 
					{
						// For example, item level 7 and visitor level 4 give a delta of 3, which
						// passes only if the constant is at least 3. Items at or below the
						// visitor's level pass whenever the constant is zero or more.
						int itemLevelDelta = item.InventoryItem.itemData.level - (int)this.Level;
						return item.Quantity > 0 && 
							this.Customer.CanUseItemType(item.ItemData.type) && 
							(itemData.uid != item.InventoryItem.itemData.uid || item.Quality != this.RequestedQuality) && 
							!item.IsQualityDisabled && 
							!(itemLevelDelta > Game.instance.data.Constants.maxCustomerSuggestLevelDelta);
					})
				);

			// Sorted by price per suggestion energy, highest first. For example, price 60 at cost
			// 2 (rate 30) comes before price 100 at cost 4 (rate 25). The cost is at least 1, so
			// the division is safe from zero.
			items.Sort((x, y) =>
			{
				float xRate = x.Price/(float)this.GetSuggestEnergyCost(x.ItemData);
				float yRate = y.Price/(float)this.GetSuggestEnergyCost(y.ItemData);
				return yRate.CompareTo(xRate);
			});

			return items;
		}

		/// <summary>
		/// Starts from the proxy's price when one is given, otherwise from the item's base price.
		/// Surcharge takes priority over discount when both flags are set, and either ratio result
		/// is passed through Utils.RealRound.
		/// </summary>
		public long GetSellPrice(ItemData itemData, InventoryItemProxy requestedItem)
		{
			double sellPrice = Convert.ToDouble(requestedItem != null ? requestedItem.Price : itemData.price);
			if((bool)HasBeenSurcharged)
			{
				sellPrice = (float)sellPrice * Game.instance.data.Constants.surchargeRatio;
				sellPrice = Utils.RealRound((float)sellPrice);
			}
			else if((bool)HasBeenDiscounted)
			{
				sellPrice = (float)sellPrice * Game.instance.data.Constants.discountRatio;
				sellPrice = Utils.RealRound((float)sellPrice);
			}
			return (long)sellPrice;
		}

		/// <summary>
		/// Starts from the item price times sellerBaseRatio, floored. Each bargain then subtracts
		/// the larger of 1 and the price minus the rounded price times sellerBargainRatio. For
		/// example, price 100 with ratio 0.5 gives 50, and one bargain at ratio 0.9 subtracts 50 -
		/// 45 = 5, leaving 45.
		/// </summary>
		public long GetBuyPrice(ItemData itemData)
		{
			float buyPrice = Mathf.Floor((float)(itemData.price * Game.instance.data.Constants.sellerBaseRatio));
			for(int i = 0 ; i < (long)BargainCount ; i++)
			{
				float bargainPrice = buyPrice - Utils.RealRound((float)(buyPrice * Game.instance.data.Constants.sellerBargainRatio));
				buyPrice -= Mathf.Max(1f, bargainPrice);
			}
			return (long)buyPrice;
		}

		long GetEnergyCost(float levelRatio, bool invertedProf)
		{
			ItemData itemData = Game.instance.data.FindItem(RequestedUid);
			return GetEnergyCost(itemData, levelRatio, invertedProf);

		}

		/// <summary>
		/// Returns 0 when the item or customer data is missing; otherwise the result is at least 1.
		/// </summary>
		long GetEnergyCost(ItemData itemData, float levelRatio, bool invertedProf)
		{
			CustomerData customerData = Game.instance.data.FindCustomer((string)(Uid));
			Customer customer = this.Customer;
			if (itemData != null && customerData != null)
			{
				// The base cost is item level times the action's level ratio. Proficiency B, C or
				// none multiplies it by its constant, or divides by it when invertedProf is set.
				// Any other proficiency leaves it unchanged.
				float energyCost = ((itemData.level) * levelRatio);
				string itemProf = customer.GetProficiencyForType (itemData.type);
				if (itemProf is string && itemProf == "B") 
				{
					if (invertedProf) 
					{
						energyCost /= Game.instance.data.Constants.energyProfBMult;
					}
					else 
					{
						energyCost *= Game.instance.data.Constants.energyProfBMult;
					}
				}
				else if (itemProf is string && itemProf == "C") 
				{
					if (invertedProf) 
					{
						energyCost /= Game.instance.data.Constants.energyProfCMult;
					}
					else 
					{
						energyCost *= Game.instance.data.Constants.energyProfCMult;
					}
				}
				else if (string.IsNullOrEmpty(itemProf)) 
				{
					if (invertedProf) 
					{
						energyCost /= Game.instance.data.Constants.energyProfDMult;
					}
					else 
					{
						energyCost *= Game.instance.data.Constants.energyProfDMult;
					}
				}
						
				// G adds each multiplier scaled by the stat's distance from 5, divided by 5. For
				// example, intelligence 10 adds the full intelligence multiplier, 5 adds nothing,
				// and 0 subtracts it.
				float G = 1;
					
				G += Game.instance.data.Constants.energyIntelligenceMultiplier * (Convert.ToSingle(customerData.intelligence) - 5)/5;
				G += Game.instance.data.Constants.energyPatienceMultiplier * (Convert.ToSingle(customerData.patience) - 5)/5;
				energyCost *= G;
				
				return Convert.ToInt64(Mathf.Max(1, Convert.ToSingle(Utils.RealRound(energyCost))));
			}
			return 0;
		}

		/// <summary>
		/// Returns 0 when item or customer data is missing. It returns 1 when the item is below the
		/// visitor's level by more than minCustomerSuggestLevelDelta allows. Otherwise it uses the
		/// user's energy_bonus modifier for the item type, with a minimum of 1, or 1 if that
		/// modifier is absent.
		/// </summary>
		public long SellEnergyCost
		{
			get
			{
				ItemData itemData = Game.instance.data.FindItem(RequestedUid);
				CustomerData customerData = Game.instance.data.FindCustomer((string)(Uid));
				
				if (itemData != null && customerData != null)
				{
					int levelDelta = itemData.level - (int)Level;

					if (levelDelta < Game.instance.data.Constants.minCustomerSuggestLevelDelta)
					{
						return 1;
					}
					
					string modifierBonusType = "energy_bonus." + itemData.type;
					
					if(Game.instance.user.Modifier.value.ContainsKey(modifierBonusType))
					{
						return Math.Max(1, (long)Game.instance.user.Modifier.value[modifierBonusType]);
					}
					else
					{
						return 1;
					}
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Adds a positive surcharge and subtracts a positive discount when their flags are set, so
		/// the result can be negative. For example, surcharge 3 and discount 5 with both flags set
		/// give -2.
		/// </summary>
		public long RefuseEnergyCost
		{
			get
			{
				long energyRefuseCost = 0;
				if ((bool)HasBeenSurcharged && (long)Surcharge > 0)
				{
					energyRefuseCost += (long)Surcharge;
				}
				if ((bool)HasBeenDiscounted && (long)Discount > 0)
				{
					energyRefuseCost -= (long)Discount;
				}
				return energyRefuseCost;
			}
		}

		/// <summary>
		/// Same as SellEnergyCost but without the level-delta check.
		/// </summary>
		public long BuyEnergyCost
		{
			get
			{
				ItemData itemData = Game.instance.data.FindItem(RequestedUid);
				CustomerData customerData = Game.instance.data.FindCustomer((string)(Uid));
				
				if (itemData != null && customerData != null)
				{
					string modifierBonusType = "energy_bonus." + itemData.type;
					
					if(Game.instance.user.Modifier.value.ContainsKey(modifierBonusType))
					{
						return Math.Max(1, (long)Game.instance.user.Modifier.value[modifierBonusType]);
					}
					else
					{
						return 1;
					}
				}
				else
				{
					return 0;
				}
			}
		}
		public long SurchargeEnergyCost
		{
			get
			{
				return GetEnergyCost(Game.instance.data.Constants.energySurchargeLevelRatio, false);
			}
		}
		
		/// <summary>
		/// Checks the delta against the Customer's level, not the visitor's Level. Below
		/// minCustomerSuggestLevelDelta the cost is 1; otherwise it uses the inverted-proficiency
		/// formula.
		/// </summary>
		public long DiscountEnergyCost
		{
			get
			{
				ItemData itemData = Game.instance.data.FindItem(RequestedUid);
				if(itemData != null)
				{
					int levelDelta = itemData.level - (int)this.Customer.Level;	
					if (levelDelta < Game.instance.data.Constants.minCustomerSuggestLevelDelta)
					{
						return 1;
					}
				}

				return GetEnergyCost(Game.instance.data.Constants.energyDiscountLevelRatio, true);
			}
		}
		
		/// <summary>
		/// The shared formula with energySuggestLevelRatio, multiplied by CountChange + 1, then
		/// halved and floored when the suggested item has the requested item's type, with a minimum
		/// of 1. For example, a base of 5 with CountChange 2 gives 15, which becomes 7 for the same
		/// type.
		/// </summary>
		public long GetSuggestEnergyCost(ItemData suggestedItem)
		{
			ItemData requestedItemData = Game.instance.data.FindItem (RequestedUid);
			
			long energyCost = 0;
			if (suggestedItem != null) { 
				energyCost = GetEnergyCost (suggestedItem, Game.instance.data.Constants.energySuggestLevelRatio, false);
				energyCost *= (long)CountChange + 1;

				if (suggestedItem.type == requestedItemData.type) {
					energyCost = (long)Mathf.Floor (energyCost / 2f);
				}
			}
				
			return Convert.ToInt64(Mathf.Max(1f, energyCost));
		}
		
		public long BargainEnergyCost
		{
			get
			{
				return GetEnergyCost(Game.instance.data.Constants.energyBargainLevelRatio, true);
			}
		}
		
		/// <summary>
		/// Integer math in hundredths on the gap between energy_capacity and current energy, never
		/// below 2. For example, a gap of 40 with a ratio of 0.25 gives 4000 * 25 / 10000 = 10.
		/// </summary>
		public long ComplimentEnergyGain
		{
			get
			{
				long energyGap = Convert.ToInt64(Game.instance.user.Modifier.value["energy_capacity"]) - Game.instance.user.Energy;
				energyGap *= 100;
				long complimentRatio = Convert.ToInt64(Game.instance.data.Constants.energyComplimentRefillRatio*100);
				long energyAfterRatio = (energyGap) * complimentRatio / 10000;

				return Math.Max(2, energyAfterRatio);
			}
		}
		
		public void TransactionSucceed()
		{
			Utils.Fire(onTransactionSucceed);
		}
	}
}//namespace
