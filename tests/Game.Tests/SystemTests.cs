using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;
using Bellanor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Settings, purchases, rewards and system: the settings popup from the HUD with the language
	/// and a game option, linking Facebook, the support SDK behind the help buttons, the dev
	/// cheats, the server lost while playing; the gem packages and special offers, the
	/// roulette, the daily gems gift, the daily goal and the city's news at sign-in, an
	/// exclusive reward and the level-up popups the server pushes.
	/// </summary>
	public class SystemTests
	{
		[Fact]
		public void FrenchAsksForARestartThenSignsInAgainInFrench()
		{
			using (Play play = new Play())
			{
				play.Do("click buttonSettings", "wait 1");
				Assert.Contains("SettingsControl/setupPanel/languageText: language", play.Screen());

				play.Do("click languageButtonFrench", "wait 1");
				Assert.Contains("OkCancelPopupControl/description: the game needs to restart.", play.Screen());
				play.Do("click OkCancelPopupControl/okButton");
				Assert.True(play.session.RunUntil(() => play.Commands("ChatConnect").Count == 2 && Play.InWorkshop(), 60f), "signs in again\n" + play.Screen());

				play.Sent("Authorize", 2);
				Assert.Equal("fr", (string)play.Sent("ChatConnect", 2)["lang"]);
				play.Do("wait 2", "click buttonSettings", "wait 1");
				Assert.Contains("SettingsControl/setupPanel/languageText: langue", play.Screen());
				Assert.Contains("SettingsControl/topTitle: paramètres", play.Screen());
				Assert.Contains("ShopHudControl/topLabel: investir dans la ville", play.Screen());
			}
		}

		[Fact]
		public void MulticraftKeptOnCraftsInTheFirstFreeSlotAndKeepsTheCraftScreen()
		{
			using (Play play = new Play())
			{
				play.Do("click buttonSettings", "wait 1", "click gameOptionsTabButton", "wait 1",
					"click multicraftToggle", "wait 1", "click SettingsControl/exitButton", "wait 1");

				// Opened for slot 1, the craft goes to the first free slot, 0; slot 1 is still
				// free, so the craft screen stays for the next one.
				play.Do("click CraftingSlotControl1", "wait 1",
					"click InventoryItemCardControl_Craft_walkingstick/selectionButton", "wait 1");
				JsonObject craft = play.Sent("CraftItem");
				Assert.Equal("walkingstick", (string)craft["object"]);
				Assert.Equal(0, (int)craft["slot"]);
				Assert.Contains("InfoPanel/messageText: crafting Walking Stick", play.Screen());
				Assert.Contains("InventoryControl/CardsListControl/exitButton", play.Screen());

				// A second tap on the same card crafts another in the next free slot.
				play.Do("click InventoryItemCardControl_Craft_walkingstick/selectionButton", "wait 1");
				Assert.Equal(1, (int)play.Sent("CraftItem", 2)["slot"]);
			}
		}

		[Fact]
		public void FaqAndContactReachTheSupportSdkWithThePlayersDetails()
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["gold"] = 777;
			player["user"]["gems"] = 12;
			List<string> log = new List<string>();
			Action<string, string, LogType> onLog = (text, stack, type) => log.Add(text);
			using (Play play = new Play(player))
			{
				Application.logMessageReceived += onLog;
				try
				{
					play.Do("click buttonSettings", "wait 1", "click faqButton", "wait 1", "click contactUsButton", "wait 1");
				}
				finally
				{
					Application.logMessageReceived -= onLog;
				}
				Assert.Contains(log, l => l.StartsWith("Helpshift: showFAQs level=2, gold=777, gems=12,"));
				Assert.Contains(log, l => l.StartsWith("Helpshift: showConversation level=2, gold=777, gems=12,"));
			}
		}

		// A device player links the Facebook user of facebook.json from the settings
		[Fact]
		public void LinkingFacebookSendsTheTokenAndTheSettingsThenOfferSignOut()
		{
			string replies = "{\"LinkAccount\":[{\"event\":\"LinkAccountResultEvent\",\"data\":{\"result\":\"success\"}}]}";
			using (Play play = new Play(null, replies))
			{
				Play.FacebookUser();
				play.Do("click buttonSettings", "wait 1");
				Assert.Contains("setupPanel/facebookButton/buttonText: sign in", play.Screen());
				play.Do("click facebookButton", "wait 1", "click FacebookLinkPopupControl/actionButton", "wait 1");
				JsonObject link = play.Sent("LinkAccount");
				Assert.Equal("facebook", (string)link["authType"]);
				Assert.Equal("fb-token-1", (string)link["token"]);
				Assert.Contains("OKPopupControl/description: your account is linked!", play.Screen());

				play.Do("click OKPopupControl/okButton", "wait 1", "click buttonSettings", "wait 1");
				Assert.Contains("setupPanel/facebookButton/buttonText: sign out", play.Screen());
				Assert.Contains("setupPanel/friendsButton: [button]", play.Screen());
			}
		}

		[Fact]
		public void CheatGiveGoldSendsItsCommandAndTheReplysGoldShows()
		{
			JsonObject player = Play.SamplePlayer();
			player["allowCheats"] = true;
			long gold = (long)player["user"]["gold"];
			string replies = "{\"CheatCommand\":[{\"event\":\"GoldChangeEvent\",\"data\":{\"gold\":" + (gold + 1000) + "}}]}";
			using (Play play = new Play(player, replies))
			{
				play.Do("click buttonCheat", "wait 1", "click ViewCheats/addGold1000", "wait 2");
				Assert.Equal("give(gold,1000)", (string)play.Sent("CheatCommand")["cheatCommand"]);
				Assert.Contains("PlayerHudControl/textGold: " + (gold + 1000).ToString("N0", CultureInfo.InvariantCulture), play.Screen());
			}
		}

		[Fact]
		public void AServerLostWhilePlayingShowsReconnectingThenTheLostConnection()
		{
			using (Play play = new Play())
			{
				play.server.Stop();
				play.Do("wait 1");
				Assert.Contains("OKPopupControl/topTitle: reconnecting", play.Screen());
				Assert.DoesNotContain("OKPopupControl/okButton", play.Screen());

				play.Do("wait 2");
				Assert.Contains("OKPopupControl/topTitle: reconnecting", play.Screen());

				play.Do("wait 5");
				Assert.Contains("OKPopupControl/topTitle: connection lost", play.Screen());
				Assert.Contains("OKPopupControl/okButton", play.Screen());
				Assert.Contains("ControlDevOptions/buttonDeviceId", play.Screen());
			}
		}

		[Fact]
		public void TheServerBackDuringTheRetriesSignsInAgain()
		{
			using (Play play = new Play())
			{
				play.server.Stop();
				play.Do("wait 1");
				Assert.Contains("OKPopupControl/topTitle: reconnecting", play.Screen());

				play.server.Start();
				Assert.True(play.session.RunUntil(() => play.Commands("Authorize").Count == 2 && Play.InWorkshop(), 60f), "signs in again\n" + play.Screen());
				Assert.DoesNotContain("OKPopupControl", play.Screen());
			}
		}

		[Fact]
		public void GemPackagesAndSpecialOffersList()
		{
			using (Play play = new Play())
			{
				play.Do("click buttonGems", "wait 1");
				Assert.Contains("GemPackageCardControl[2]/packageAmount: 550", play.Screen());
				Assert.Contains("GemPackageCardControl[2]/packagePrice: $4.99 USD", play.Screen());
				Assert.Contains("GemPackageCardControl[7]/packageAmount: 4,800 gems: 160 a day for 30 days", play.Screen());

				play.Do("click StarterPackageToggleControl/toggleController", "wait 1");
				Assert.Contains("StarterPackageCardControl/packName: starter pack", play.Screen());
				Assert.Contains("StarterPackageCardControl[2]/packName: warrior pack", play.Screen());
			}
		}

		[Fact]
		public void ABoughtStarterPackIsLeftOutOfTheSpecialOffers()
		{
			// The starter pack's one-time flag is 100: bit 36 of the second flag word.
			JsonObject player = Play.SamplePlayer();
			player["user"]["flags"]["f2"] = 1L << 36;
			using (Play play = new Play(player))
			{
				play.Do("click buttonGems", "wait 1", "click StarterPackageToggleControl/toggleController", "wait 1");
				Assert.Contains("StarterPackageCardControl/packName: warrior pack", play.Screen());
				Assert.DoesNotContain("starter pack", play.Screen());
			}
		}

		[Fact]
		public void ASpinSendsSpinRouletteAndTheReplysSpinsShow()
		{
			// Level 3, the third row of the roulette table. Seed 3 draws the row's second slot in the
			// data (gold x1), wherever the wheel shows it.
			JsonObject player = Play.SamplePlayer();
			player["user"]["level"] = 3;
			player["user"]["roulette"]["spins"] = 1;
			player["user"]["roulette"]["seed"] = 3;
			string replies = "{\"SpinRoulette\":[{\"event\":\"UpdateUserEvent\",\"data\":{\"roulette\":{\"spins\":0,\"seed\":777,\"streak\":1}}}]}";
			using (Play play = new Play(player, replies))
			{
				play.Do("click buttonPlayer", "wait 1", "click rouletteButton", "wait 3");
				Assert.Contains("RouletteControl/spinsText: 1", play.Screen());
				Assert.Contains("RouletteControl/spinButton: [button]\n", play.Screen());

				// The wheel turns (its tick sound played) and stops on the reward, announced.
				play.Do("click spinButton", "wait 4");
				play.Sent("SpinRoulette");
				Assert.Contains("RouletteControl/spinsText: 0", play.Screen());
				Assert.Contains("RouletteControl/streakText: 1", play.Screen());
				Assert.Contains("RouletteControl/spinButton: [button] [disabled]", play.Screen());
				Assert.Matches("RouletteControl/rewardText: (.+)\n(.|\n)*InfoPanel/messageText: \\1\n", play.Screen());
				Assert.Contains("RouletteControl/rewardText: 300 gold\n", play.Screen());
			}
		}

		[Fact]
		public void DailyGemsPushedShowTheGiftThenClose()
		{
			using (Play play = new Play())
			{
				play.Push("{\"event\":\"DailyGemsEvent\",\"data\":{\"gems\":1500}}");
				Assert.Contains("DailyGemsPopupControl/gems: x1,500", play.Screen());
				play.Do("click DailyGemsPopupControl/okButton", "wait 1");
				Assert.DoesNotContain("DailyGemsPopupControl", play.Screen());
			}
		}

		// A daily goal done (no goal left) shows the fragment; before the seventh day of the
		// streak no mystery bag follows
		[Fact]
		public void ADoneDailyGoalShowsTheFragmentAndBeforeTheSeventhDayNoMysteryBag()
		{
			using (Play play = new Play())
			{
				play.Push("{\"event\":\"DailyGoalUpdateEvent\",\"data\":{\"uid\":\"\",\"streak\":3}}");
				Assert.Contains("EventPopup/title: blueprint fragment", play.Screen());

				play.Do("click EventPopup/positiveButton", "wait 1");
				Assert.DoesNotContain("blueprint fragment", play.Screen());
				Assert.DoesNotContain("EventPopup/title: streak complete!\n", play.Screen());
				Assert.DoesNotContain("EventPopup/positiveButton2", play.Screen());
			}
		}

		// The seventh day's bag, which the player holds, opens in the chest room
		[Fact]
		public void TheSeventhDaysBagOpensInTheChestRoom()
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["inventory"].AsArray().Add(JsonNode.Parse("{\"uid\":\"bag_treasure\",\"q\":1,\"price\":100}"));
			using (Play play = new Play(player))
			{
				play.Push("{\"event\":\"DailyGoalUpdateEvent\",\"data\":{\"uid\":\"\",\"streak\":7}}");
				play.Do("click EventPopup/positiveButton", "wait 1");
				Assert.Contains("EventPopup/title: streak complete!\n", play.Screen());

				play.Do("click EventPopup/positiveButton2", "wait 3");
				Assert.Contains("ChestControl/chestQuantityText: x1", play.Screen());
				Assert.Contains("ChestControl/chestOpenText: OPEN     THE     TREASURE     BAG", play.Screen());
			}
		}

		// The city's news since the last visit, which the sign-in carries, open over the
		// workshop
		[Fact]
		public void TheCitysNewsSinceTheLastVisitShowAtSignInUntilClosed()
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["level"] = 6;
			player["city"] = JsonNode.Parse("""{"uid": "city1", "name": "Rivermoor", "pop": 1, "cap": 20, "free": 2, "mLvl": 3, "kick": [], "members": []}""");
			player["notifications"] = JsonNode.Parse("""[["{\"user\":\"alice\",\"type\":\"investment\",\"data\":{\"family\":\"townhall\",\"amount\":500}}", 1700000000]]""");
			using (Play play = new Play(player))
			{
				Assert.Contains("LoginNotificationControl/titleText: news", play.Screen());
				Assert.Contains("ChatNotificationControl[2]/username: alice", play.Screen());
				Assert.Contains("ChatNotificationControl[2]/text1: invested 500 in the town hall", play.Screen());

				play.Do("click LoginNotificationControl/exitButton", "wait 1");
				Assert.DoesNotContain("LoginNotificationControl", play.Screen());
			}
		}

		// An exclusive reward (here a piece of furniture for clearing an adventure) waits for
		// the screen to clear, then shows until continued
		[Fact]
		public void AnExclusiveRewardShowsTheRewardedFurnitureUntilContinued()
		{
			using (Play play = new Play())
			{
				play.Push("""{"event": "ExclusiveRewardEvent", "data": {"giver": "cleared_adventure", "rewardType": "module", "rewardId": "m1", "rewardData": "cave"}}""");
				Assert.Contains("EventPopup/title: reward", play.Screen());
				Assert.Contains("EventPopup/middleDescription: counter", play.Screen());

				play.Do("click EventPopup/positiveButton", "wait 1");
				Assert.DoesNotContain("EventPopup", play.Screen());
				Assert.True(Play.InWorkshop());
			}
		}

		[Fact]
		public void LevelUpThenItemLevelUpPopupsShowInTurn()
		{
			// Level 2 to 3: the reward of fame level 3 in the data is 10 gems. The walking stick
			// at level 2: its level-3 unlock in the data is a price bonus of 25%.
			JsonObject player = Play.SamplePlayer();
			player["user"]["inventory"][0]["level"] = 2;
			using (Play play = new Play(player))
			{
				play.Push("[{\"event\":\"XpChangeEvent\",\"data\":{\"xp\":310,\"level\":3,\"levelDelta\":1}},"
					+ "{\"event\":\"ItemLevelUpEvent\",\"data\":{\"inventoryItem\":{\"uid\":\"walkingstick\",\"q\":2,\"level\":3,\"crafted\":30,\"price\":25}}}]");
				Assert.Contains("playerLevelUpPopupControl/reward2: +10 gems", play.Screen());
				Assert.DoesNotContain("ItemPopupControl", play.Screen());

				// Exit waits for the end of the intro.
				play.Do("click playerLevelUpPopupControl/exitButton", "wait 0.2");
				Assert.Contains("playerLevelUpPopupControl/exitPanel", play.Screen());

				play.Do("wait 1");
				Assert.Contains("playerLevelUpPopupControl/playerLevel: 3", play.Screen());

				play.Do("click playerLevelUpPopupControl/exitButton", "wait 1");
				Assert.DoesNotContain("playerLevelUpPopupControl", play.Screen());
				Assert.Contains("ItemPopupControl/topTitle: PRICE", play.Screen());
				Assert.Contains("ItemPopupControl/bonus: +25%", play.Screen());

				play.Do("click ItemPopupControl/okButton", "wait 1");
				Assert.DoesNotContain("ItemPopupControl", play.Screen());
				Assert.True(Play.InWorkshop());
			}
		}

		// A charm and a saved team that the server changes for the first time join the player's
		[Fact]
		public void ACharmAndASavedTeamPushedForTheFirstTimeAreKept()
		{
			using (Play play = new Play())
			{
				play.Push("[{\"event\":\"CharmChangeEvent\",\"data\":{\"uid\":\"charm_luck\",\"total\":2}},"
					+ "{\"event\":\"SavedTeamChangeEvent\",\"data\":{\"index\":1,\"members\":\"blacksmith\"}}]");
				Assert.Equal(2, (int)Play.game.user.FindCharmByUid("charm_luck").Total);
				Assert.NotNull(Play.game.user.FindSavedTeamByIndex(1));
			}
		}

		[Fact]
		public void LevelUpsPushedDuringTheSignInShowOnceTheWorkshopIsUp()
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["inventory"][0]["level"] = 2;
			using (Play play = new Play(player, "{}", false))
			{
				// Pushed while the sign-in holds the server's events back.
				play.Do("click buttonDeviceId");
				Assert.True(play.session.RunUntil(() => !Play.game.ServerProcessMessage, 10f), "signs in");
				play.Push("[{\"event\":\"XpChangeEvent\",\"data\":{\"xp\":310,\"level\":3,\"levelDelta\":1}},"
					+ "{\"event\":\"ItemLevelUpEvent\",\"data\":{\"inventoryItem\":{\"uid\":\"walkingstick\",\"q\":2,\"level\":3,\"crafted\":30,\"price\":25}}}]");
				Assert.True(play.session.RunUntil(Play.InWorkshop, 60f), "reaches the workshop");
				play.Do("wait 2");
				Assert.Contains("playerLevelUpPopupControl/reward2: +10 gems", play.Screen());

				play.Do("click playerLevelUpPopupControl/exitButton", "wait 1");
				Assert.DoesNotContain("playerLevelUpPopupControl", play.Screen());
				Assert.Contains("ItemPopupControl/bonus: +25%", play.Screen());
			}
		}
	}
}
