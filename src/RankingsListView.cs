/*
 * Streams leaderboard rows into a list view in blocks: it requests each block from the server by
 * rank and fills the rows when the rankings event comes back. GetBlockIdentifier turns _topRank
 * and _bottomRank into the start rank of the next block above or below. AddItems creates empty
 * rows for that block, and GetItems sends the request and parks the streamer's callback under the
 * block's rank floored to a hundred. OnRankingsEvent fires the parked callback with the ranks, and
 * OnServerResponse ends the stream when a reply carries no ranks. In nearby mode the first reply
 * is re-keyed to the rank the server returned, and the list focuses on the user's own row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Bellanor.UFE;

namespace Bellanor
{
	public class RankingsListView : ListViewStreamer 
	{
		public bool nearby = false;
		public bool isCity = false;
		public RankingsControl.Ranking rankingType;

		private string _currentRanking;
		/// <summary>
		/// Rank just past the lowest loaded block; it grows by dataBlockSize for each block added
		/// at the bottom.
		/// </summary>
		private int _topRank;
		/// <summary>
		/// Rank where the data ran out; it stays int.MaxValue until a response arrives without
		/// ranks.
		/// </summary>
		private int _bottomRank = int.MaxValue;
		private int _lastFlooredHundread;
		/// <summary>
		/// Set by OnRankingsEvent when ranks arrive and read by OnServerResponse to tell a filled
		/// block from the end of the data.
		/// </summary>
		private bool _lastRequestServed;
		private ServerCommand _command = new ServerCommand();
		/// <summary>
		/// Pending streamer callbacks keyed by block start rank floored to a hundred;
		/// Dictionary.Add throws if a request under the same key is already pending.
		/// </summary>
		private Dictionary<int, Action<List<object>>> callbacks = new Dictionary<int, Action<List<object>>>();

		public string currentRanking
		{
			get
			{
				return _currentRanking;
			}

			set
			{
				// Changing the ranking drops all loaded rows and pending callbacks, so the list
				// restarts from rank zero.
				_currentRanking = value;
				ResetData();
			}
		}

		protected override void Start()
		{
			base.Start();

			Game.instance.serverEventDispatcher.AddListener<GetRankingsEvent>(OnRankingsEvent);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			_command.ClearCallbacks();
			Game.instance.serverEventDispatcher.RemoveListener<GetRankingsEvent>(OnRankingsEvent);
		}

		protected override object GetBlockIdentifier(ListViewStreamer.Direction dir)
		{
			if (dir == ListViewStreamer.Direction.DOWN)
			{
				// Rounds _topRank up to a multiple of dataBlockSize. With a size of 100, a
				// _topRank of 0 gives 0 and 100 gives 100, so each block starts where the last one
				// ended; once that start reaches _bottomRank, no more blocks are requested.
				int newTop = Math.Max(0, Convert.ToInt32(Math.Floor((float)(_topRank + dataBlockSize - 1) / dataBlockSize) * dataBlockSize));
				
				if (newTop >= _bottomRank)
				{
					return null;
				}

				return newTop;
			}
			else
			{
				if (_topRank < dataBlockSize)
				{
					return null;
				}

				// Steps back past the blocks already loaded. With size 100, _topRank 500 and 3
				// blocks, (500 - 300 - 1) / 100 floors to 1, which gives the block starting at
				// 100; results below zero clamp to 0.
				return Math.Max(0, Convert.ToInt32(Math.Floor((float)(_topRank - dataBlockSize * currentBlocks - 1) / dataBlockSize) * dataBlockSize));
			}
		}

		protected override List<ListViewStreamer.Item> AddItems(ListViewStreamer.Direction dir)
		{
			List<Item> itemsAdded = new List<Item>();

			if (dir == ListViewStreamer.Direction.DOWN) 
			{
				// add to the bottom
				for(int i = 0; i < dataBlockSize; i++)
				{
					RankingControl.RankingInfo cardInfo = new RankingControl.RankingInfo();
					cardInfo.blockIndex = i;
					itemsAdded.Add(cardInfo);
					listView.AddItem(cardInfo);
				}

				_topRank += dataBlockSize;
			}
			else 
			{
				// add to the top
				for(int i = dataBlockSize - 1; i >= 0; i--)
				{
					RankingControl.RankingInfo cardInfo = new RankingControl.RankingInfo();
					cardInfo.blockIndex = i;
					itemsAdded.Add(cardInfo);
					listView.InsertItem(cardInfo, 0);
				}

				itemsAdded.Reverse();

				// _topRank tracks the bottom end, so it only moves back once currentBlocks has
				// reached maxBlocks.
				if ( currentBlocks >= maxBlocks ) 
				{
					_topRank -= dataBlockSize;
				}
			}

			return itemsAdded;
		}

		protected override void RemoveItems(object identifier)
		{
			// Drops the pending callback for a block that leaves the list, so a late reply for it
			// is not delivered.
			callbacks.Remove(FlooredHundred((int)identifier));
		}

		protected override void GetItems(object identifier, Action<List<object>> callback)
		{
			// identifier is the int from GetBlockIdentifier; for example, 437 is filed under 400.
			int flooredHundred = FlooredHundred((int)identifier);
			_lastFlooredHundread = flooredHundred;
			_lastRequestServed = false;
			// OnServerResponse unsubscribes itself on the first response, so each request adds one
			// subscription.
			_command.onServerResponseEvent += OnServerResponse;
			// Nearby requests send rank 0 and leave the window to the server; otherwise the rank
			// is 1-based, so block 100 asks for rank 101.
			_command.Send("command", "GetRankings", "ranking", _currentRanking, "rank", (nearby ? 0 : flooredHundred + 1), "nearby", nearby);
			callbacks.Add(flooredHundred, callback);
		}

		private void OnServerResponse()
		{
			_command.onServerResponseEvent -= OnServerResponse;

			// No ranks arrived, so the block is closed and both bounds are pinned to its start;
			// after that, DOWN yields null because newTop is no longer below _bottomRank.
			if ( !_lastRequestServed )
			{
				EndBlock(_lastFlooredHundread);
				_topRank = _lastFlooredHundread;
				_bottomRank = _lastFlooredHundread;
			}
		}

		protected override object ParseData(ListViewStreamer.Item item, object data)
		{
			// Returns null unless the payload is a dictionary and the item a RankingInfo. The
			// name, rank and score entries are cast directly, so they must be present as string,
			// long and long.
			var dataDict = data as Dictionary<string, object>;
			var ri = item as RankingControl.RankingInfo;

			if(dataDict != null && ri != null)
			{
				ri.name = (string)dataDict["name"];
				ri.rank = (long)dataDict["rank"];
				ri.score = (long)dataDict["score"];
				ri.type = rankingType;

				return ri;
			}

			return null;
		}

		protected override void ResetData()
		{
			base.ResetData();

			callbacks.Clear();
			
			_topRank = 0;
			_bottomRank = int.MaxValue;
		}

		private void OnRankingsEvent(object sender, NetworkEventDispatcher.EventArgs e)
		{
			GetRankingsEvent evt = e.evt as GetRankingsEvent;

			// A reply without ranks leaves _lastRequestServed false, so OnServerResponse treats
			// the block as the end of the data.
			if(evt.ranks != null)
			{
				_lastRequestServed = true;

				// The block key comes from the first row's rank; a first rank of 401 is filed
				// under 400.
				int nearbyTopFlooredHundred = FlooredHundred((long)(evt.ranks[0] as Dictionary<string, object>)["rank"]);

				if(nearby)
				{
					// In this case for nearby, we assume the first rank will always be flooredHundred rounedHundread + 1 to match the structure assumed exisitng elsewhere
					// We then reassign the callback and the blocks to match that assumption (since 0 block is no longer included)
					_topRank = nearbyTopFlooredHundred + dataBlockSize;

					if(callbacks.Count > 0)
					{
						var callback = callbacks[0];
						callbacks.Remove(0);

						callbacks.Add(nearbyTopFlooredHundred, callback);

						var block = blocks[0];
						blocks.Remove(0);
						blocks.Add(nearbyTopFlooredHundred, block);
						
						// Also iterate over the items and update their blockIdentifier accordingly
						for(int integer = 0; integer < listView.ItemCount; integer++)
						{
							((RankingControl.RankingInfo)listView.ItemAt(integer)).blockIdentifier = nearbyTopFlooredHundred;
						}
					}
				}
				
				// Replies for a block that was removed or reset find no key and are dropped.
				if(callbacks.ContainsKey(nearbyTopFlooredHundred))
				{
					Utils.Fire(callbacks[nearbyTopFlooredHundred], evt.ranks);
				}

				// Rebuild the list if this is for the nearby feature
				if(nearby)
				{
					// Find which row has the same user's name, starting from the top
					string nameToFind = string.Empty;

					// City rankings need an exact match with the user's city name, while player
					// rankings match the first row whose name starts with the player name; both
					// compare lower-cased text.
					if(!isCity)
					{
						nameToFind = (string)Game.instance.user.PlayerName;
					}
					else
					{
						nameToFind = (string)Game.instance.user.City.name;
					}

					if(!string.IsNullOrEmpty(nameToFind))
					{
						nameToFind = nameToFind.ToLower();
					}
					else
					{
						// A null or empty name becomes empty, and in player rankings StartsWith
						// then matches the first row.
						nameToFind = string.Empty;
					}

					for(int integer = 0; integer < listView.ItemCount; integer++)
					{
						RankingControl.RankingInfo ri = (RankingControl.RankingInfo)listView.ItemAt(integer);

						string name = string.Empty;

						if(!string.IsNullOrEmpty(ri.name))
						{
							name = ri.name.ToLower();
						}

						if((isCity && name == nameToFind) ||
						   (!isCity && name.StartsWith(nameToFind, StringComparison.Ordinal)))
						{
							// Found it, focus in on that item
							listView.FocusOnItemObject(ri, true);
							listView.UpdateList();
							break;
						}
					}

					// Cleared so that later blocks are requested by rank rather than around the
					// user.
					nearby = false;
				}
			}
		}

		private int FlooredHundred(double num)
		{
			// Floors to a hundred: 437 gives 400, 99 gives 0 and -1 gives -100.
			return Convert.ToInt32(Math.Floor(num / 100) * 100);
		}
	}
}
