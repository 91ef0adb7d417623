using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace Bellanor
{
	public class StarterPackageData {
		
		public enum ExpiresType{
			Unknown,
			Consumable,
			TimeLimited,
			WindowLimited,
			DelayedRelease
		}
		
		public string uid;					//Unity Identifier string (for searching a store and matching with a receipt)
		public string usd;					//The real world longhand price, using the currency, http://www.xe.com/iso4217.php
		public int flag;						//Provide one time flag
		public int expiry;						//Amount of units before item expires.
		public string expiresFrom;				//Start counting from this variable when package purchases occurred
		public int gems;						//Amount of gems in store package
		public int days;						//Amount of days long pro subscription
		public int gold;						//Amount of gold in store package
		public string items;					//Place holder
		public string slots;					//Place holder
		public string blueprints;				//Comma sperated list of processor blueprint IDs
		public string modules;					//Comma sperated list of processor module IDs
		public string customizations;			//Place holder
		public int kreds;						//Price in the portal currency
		public string hash;
		
		static Dictionary<string, int> ly;

		public StarterPackageData()
		{
		}
		
		ExpiresType _expiresType;
		public ExpiresType expiresType
		{
			get
			{
				// The result is cached on first read, so changing expiresFrom afterwards has no
				// effect. Only "creation" makes the package time limited; any other value,
				// including null, makes it consumable.
				if(_expiresType == ExpiresType.Unknown)
				{
					switch(expiresFrom)
					{
						case "creation":
							_expiresType = ExpiresType.TimeLimited;
							break;
						default:
							_expiresType = ExpiresType.Consumable;
							break;
					}
				}
				return _expiresType;
			}
		}
		
		public bool isValid
		{
			get
			{
				// A flag of 0 means there is no one-time flag to check.
				bool flags = (flag != 0 && Game.instance.user.Flags.HasFlag(flag));
				return (!flags && !isExpired);
			}
		}
		
		public bool isExpired
		{
			get
			{
				switch(expiresType)
				{
					case ExpiresType.TimeLimited:
						// The deadline is the account creation time plus expiry days. For example,
						// with expiry 3 the package expires 72 hours after the account was
						// created.
						DateTime expireDate = new DateTime(Game.instance.user.Created.Get().Ticks).AddDays(expiry);
						return expireDate < DateTime.Now;
				}
				return false;
			}
		}
		
		public TimeSpan timeLeft
		{
			get
			{
				switch(expiresType)
				{
					case ExpiresType.TimeLimited:
						DateTime expireDate = new DateTime(Game.instance.user.Created.Get().Ticks).AddDays(expiry);
						// This is negative once the deadline has passed. Consumable packages
						// always return zero.
						return expireDate - DateTime.Now;
				}
				return new TimeSpan();
			}
		}
		
		public string name
		{
			get
			{
				return Game.instance.text.GetStarterPackageName(this);
			}
		}
		public string description
		{
			get
			{
				return Game.instance.text.GetStarterPackageDescription(this);
			}
		}
		
		/// <summary>
		/// Fields must be read in exactly the order they were written. A stream that ends early
		/// makes BinaryReader throw.
		/// </summary>
		public void DeSerialize(BinaryReader reader)
		{
			this.uid = reader.ReadString();
			this.usd = reader.ReadString();
			this.flag = reader.ReadInt32();
			this.expiry = reader.ReadInt32();
			this.expiresFrom = reader.ReadString();
			this.gems = reader.ReadInt32();
			this.days = reader.ReadInt32();
			this.gold = reader.ReadInt32();
			this.items = reader.ReadString();
			this.slots = reader.ReadString();			
			this.blueprints = reader.ReadString();
			this.modules = reader.ReadString();
			this.customizations = reader.ReadString();
			this.kreds = reader.ReadInt32();
			this.hash = reader.ReadString();
		}
	}//End StarterPackageData
}//End Bellanor
