/*
 * Holds the synced roulette state and derives the wheel's prizes from it on demand. LevelData,
 * Items and streaks are lazy caches. Init hooks Seed and Streak so that a change to either drops
 * all three caches and raises onChange, and Shutdown must remove the same hooks. Items seeds a
 * PRNG from Seed, runs each level entry through PrepareItem, which reads the reached streak
 * bonuses, and then shuffles the list.
 */
using System.Linq;
using System;
using System.Collections.Generic;

namespace Bellanor
{
	[NetworkObjectMetaData]
	public class Roulette : NetworkObject
	{
		[NetworkObjectAttributeAlias("streak")]
		public Field<long>		Streak;
		[NetworkObjectAttributeAlias("last")]
		public Field<long>		Last;
		[NetworkObjectAttributeAlias("spins")]
		public Field<long>		Spins;
		[NetworkObjectAttributeAlias("rSpins")]
		public Field<long>		RewardedSpins;

        [NetworkObjectAttributeAlias("secondsNextIn")]
        public FieldTime LocalNextAt;

		[NetworkObjectAttributeAlias("seed")]
		public Field<long>		Seed;

		private RouletteLevelData _levelData;
		private List<RouletteItemData> _items;
		private RouletteStreaks _streaks;
		private int _streaksAt;

		public Roulette()
		{
		}

		public void Init()
		{
			Seed.onChange   += OnChange;
			Streak.onChange += OnChange;
		}

		public void Shutdown()
		{
			Seed.onChange   -= OnChange;
			Streak.onChange -= OnChange;
		}

		private void OnChange(object sender, CallbackArg e)
		{
			// Clearing all three caches makes the next read rebuild them from the new seed and
			// streak.
			_items     = null;
			_streaks   = null;
			_levelData = null;
			Utils.Fire(this.onChange);
		}

		public Action onChange { get; set; }
		
		public long TotalSpins
		{
			get
			{
				return (Int64) this.Spins + (Int64) this.RewardedSpins;
			}
		}
		
		public RouletteLevelData LevelData
		{
			get
			{
				// Level 1 reads index 0. The cache is dropped only through Seed or Streak changes,
				// not when the user's level changes.
				if (_levelData == null)
					_levelData = Game.instance.data.rouletteLevels[Convert.ToInt32(Game.instance.user.Level - 1)];

				return _levelData;
			}
		}

		public List<RouletteItemData> Items
		{
			get
			{
				if (_items == null)
				{
					_items = new List<RouletteItemData>();
					// All random picks in PrepareItem draw from this one generator in a fixed
					// order: item index, then quantity, then quality. Reordering those calls
					// changes what a given seed yields.
					var prng = new PRNG(this.Seed);
					foreach (var item in LevelData.Items)
					{
						_items.Add(PrepareItem(LevelData, item, prng));
					}
					Utils.Shuffle(_items);
				}
				return _items;
			}
		}
		
		public RouletteStreaks streaks
		{
			get
			{
				if (_streaks == null)
				{
					_streaks = new RouletteStreaks();
					_streaksAt = 0;

					var data = Game.instance.data;
					foreach (var s in data.rouletteStreaks)
					{
						// Relies on rouletteStreaks being sorted by ascending streak, because it
						// stops at the first entry above the current Streak. _streaksAt ends as
						// the count of entries reached.
						if (s.streak > this.Streak)
							break;

						_streaks.AddStreak(s);
						_streaksAt++;
					}
				}
				return _streaks;
			}
		}

		/// <summary>
		/// Only meaningful after streaks has been read, since the count is updated only when that
		/// cache is rebuilt.
		/// </summary>
		public int streaksAt
		{
			get
			{
				return _streaksAt;
			}
		}
		
		private RouletteItemData PrepareItem(RouletteLevelData data, RouletteLevelData.Item item, PRNG prng)
		{
			RouletteItemData roulette  = new RouletteItemData();
			roulette.type   = item.type;
			roulette.weight = item.weight;
			// order keeps the entry's position in the level data, which the shuffle in Items does
			// not change.
			roulette.order  = data.Items.IndexOf(item);

			switch (item.type)
			{
				case RouletteLevelData.Item.Type.Gems:
					roulette.quantity = data.gems + item.add + streaks.gemsAdd;
					break;

				case RouletteLevelData.Item.Type.Gold:
					// Convert.ToInt64 rounds the product to the nearest whole number rather than
					// truncating it.
					roulette.quantity = Convert.ToInt64(data.gold * item.mult * streaks.goldMultiplier);
					break;

				case RouletteLevelData.Item.Type.Item:
				{
					var rouletteItems = new List<ItemData>(Game.instance.data.RouletteItems.Where(i =>
					{
						if (i.type == "si" || i.type == "ch")
							return false;

						// A negative add opens the level window below data.item instead of above
						// it. For example, item 10 with add -2 accepts levels 8 to 10, and with
						// add 3 it accepts 10 to 13.
						if (item.add >= 0)
							return (i.level >= data.item) && (i.level <= data.item + item.add);
						else
							return (i.level <= data.item) && (i.level >= data.item + item.add);
					}));
					int idx = Convert.ToInt32(prng.nextRange(0, rouletteItems.Count - 1));
					
					roulette.uid      = rouletteItems[idx].uid;
					roulette.quantity = prng.nextRange(streaks.itemMinQuantity, streaks.itemMaxQuantity);
					roulette.quality  = prng.nextRange(streaks.itemMinQuality, streaks.itemMaxQuality);
					break;
				}

				case RouletteLevelData.Item.Type.Key:
					roulette.uid      = data.key;
					roulette.quantity = streaks.keyQuantity;
					break;

				case RouletteLevelData.Item.Type.Si:
				{
					var rouletteItems = new List<ItemData>(Game.instance.data.RouletteItems.Where(i =>
					{
						if (i.type != "si")
							return false;

						if (item.add >= 0)
							return (i.level >= data.item) && (i.level <= data.item + item.add);
						else
							return (i.level <= data.item) && (i.level >= data.item + item.add);

					}));
					int idx = Convert.ToInt32(prng.nextRange(0, rouletteItems.Count - 1));
					roulette.uid = rouletteItems[idx].uid;
					roulette.quantity = prng.nextRange(streaks.siMinQuantity, streaks.siMaxQuantity);
					break;
				}
				case RouletteLevelData.Item.Type.Spin:
				{
					// Spin prizes add the entry's own add to the streak bonus.
					roulette.quantity  = item.add + streaks.spinQuantity;
					break;
				}
				
			}

			return roulette;
		}
	}
}
