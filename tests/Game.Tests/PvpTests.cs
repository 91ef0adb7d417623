using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The PvP arena (H). The arena itself (StatePvP) is entered only from the city-versus-city
	/// menu, which nothing places; the season's end, which the server pushes, leads to the
	/// rankings and the season's top players and prizes.
	/// </summary>
	public class PvpTests
	{
		// The honor reset popup, the player's rank, the last season's top players and a
		// player's profile asked for
		[Fact]
		public void TheSeasonsEndShowsTheRankThenTheTopPlayersAndAsksForAPlayersProfile()
		{
			string replies = """
				{"GetPvPRanks": [{"event": "GetPvPRanksEvent", "data": {"users": [
					{"id": "p9", "name": "zed#12", "playername": "Zed", "level": 2400, "city": "Northwall"},
					{"id": "player1", "name": "player1", "playername": "Tester", "level": 1200, "city": ""}]}}]}
				""";
			using (Play play = new Play(null, replies))
			{
				// 1,200 honor: the 13th rank of the data (1,200 to 1,300); the coin table rises at
				// 0, 2 and 5 wins.
				play.Push("""{"event": "PvpSeasonEndEvent", "data": {"elo": 1200, "season": 3}}""");
				Assert.Contains("pvpHonorChangedPrefab/title: honor reset", play.Screen());
				Assert.Contains("pvpHonorChangedPrefab/amountText: 1200", play.Screen());

				play.Do("click pvpHonorChangedPrefab/viewButton", "wait 1");
				Assert.Contains("PvPRankingsControl/rank: 13", play.Screen());
				Assert.Contains("PvPRankingsControl/progressText: 1200/1300", play.Screen());
				Assert.Contains("PvPRankingsControl/rewards2: 40", play.Screen());
				Assert.Contains("PvPRankingsControl/rewardsReq2: 5 wins", play.Screen());
				Assert.DoesNotContain("PvPTierRankControl", play.Screen());
				play.Do("click PvPRankingsControl/allRanksTab", "wait 1");
				Assert.Contains("PvPTierRankControl[2]/tierRequiredElo: 800+", play.Screen());
				// Only the last tier counts down to the honor reset.
				Assert.Contains("PvPTierRankControl[2]/resetHonorText: honor above 1000 resets in", play.Screen());
				Assert.DoesNotContain("PvPTierRankControl/resetHonorText", play.Screen());
				Assert.DoesNotContain("myRankPanel/leaderboard", play.Screen());

				play.Do("click PvPRankingsControl/infoButton", "wait 1");
				play.Sent("GetPvPRanks");
				Assert.Contains("PvpSeasonRankingControl/playerName: zed", play.Screen());
				Assert.Contains("PvpSeasonRankingControl/playerLevel: 2400", play.Screen());
				Assert.Contains("PvpSeasonRankingControl[2]/rank: rank 2.", play.Screen());

				play.Do("click PvpSeasonRankingControl/selectionButton", "wait 1");
				Assert.Equal("zed", (string)play.Sent("GetUserInfo")["playername"]);
			}
		}

		// The season's rankings list the top players and the player's rank, which the prizes show
		[Fact]
		public void TheRankingsListTheTopPlayersAndThePrizesShowThePlayersRank()
		{
			string replies = """
				{"PvpGetTopRankings": [{"event": "GetPvpTopRankingsEvent", "data": {"user": {"rank": 4}, "top": [
					{"name": "zed#12", "playername": "Zed", "rank": 1, "score": 2400, "city": "Northwall"},
					{"name": "ann#3", "playername": "Ann", "rank": 2, "score": 2100, "city": ""}]}}]}
				""";
			using (Play play = new Play(null, replies))
			{
				play.Push("""{"event": "PvpSeasonEndEvent", "data": {"elo": 1200, "season": 3}}""");
				play.Do("click pvpHonorChangedPrefab/viewButton", "wait 1");
				play.Sent("PvpGetTopRankings");
				Assert.Contains("myRankPanel/leaderboard/topPlayers/content/PvpSeasonRankingControl/playerName: zed", play.Screen());
				Assert.Contains("PvpSeasonRankingControl[2]/rank: rank 2.", play.Screen());
				Assert.Contains("PvPRankingsControl/myRankText: rank 4.", play.Screen());

				play.Do("click PvPRankingsControl/prizesButton", "wait 1");
				Assert.Contains("pvpSeasonRewardsPrefab/myRank: 4", play.Screen());
				Assert.Contains("pvpSeasonRewardsPrefab/myRewardsHolder/Gems_200/rewardQuantity: x200", play.Screen());
			}
		}
	}
}
