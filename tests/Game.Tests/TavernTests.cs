/*
 * Drives the game through the tavern's screens the way a player would, then checks two things: the
 * command the server was sent, and what the screen shows after the canned reply. Each test builds
 * a player as JSON, usually Play.SamplePlayer with a few fields changed, sometimes through the
 * Questing, QuestDone and BrokenStick helpers. InTavern hands that player to a Play, signs in and
 * opens the tavern. The replies string maps each command name to the list of events answered to
 * it; Play.Replies swaps that map mid-test, and Play.Push delivers an event that no command asked
 * for. Assertions read play.Screen() as text lines of control path and value, and play.Sent or
 * play.Commands for what the client sent, so a screen check only holds after the waits of the Do
 * call before it.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The tavern, its quests, heroes and chests: each job
	/// clicked from the workshop through the tavern's screens, the command the server received and
	/// the screen after its reply; then the jobs' own checks (item not in stock, too few gems or
	/// gold, the city below level 5).
	/// </summary>
	public class TavernTests
	{
		/// <summary>
		/// Signs in with the player and walks into the tavern.
		/// </summary>
		static Play InTavern(JsonObject player, string replies = "{}")
		{
			// The Play is created outside the try, so if signing in throws there is nothing to
			// dispose. Once it exists, a failure in the clicks disposes it before rethrowing,
			// because the caller's using block never receives the instance.
			Play play = new Play(player, replies);
			try
			{
				// Every test that calls this starts from the tavern screen, so the four-second
				// wait must be long enough for it to load.
				play.Do("click TavernButton", "wait 4");
				return play;
			}
			catch
			{
				play.Dispose();
				throw;
			}
		}

		/// <summary>
		/// The sample player with Garreth on the cave's first floor (quest slot 0), the given
		/// seconds left.
		/// </summary>
		static JsonObject Questing(int secondsLeft)
		{
			JsonObject player = Play.SamplePlayer();
			// Slot 0 is replaced as a whole, so any quest the sample had there is gone. The empty
			// state marks the quest as running, and secondsLeft becomes the secondsCompletedIn
			// that the slot timer counts down from.
			player["user"]["quests"][0] = JsonNode.Parse($$"""
				{"index": 0, "locked": false, "premium": false, "uid": "cave", "type": "adventure", "floor": 1, "begin": 0, "end": 600000,
				"secondsCompletedIn": {{secondsLeft}}, "state": "", "party": ["garreth"]}
				""");
			return player;
		}

		/// <summary>
		/// The sample player with Garreth back alive from the cave (quest slot 0 done, 150 gold,
		/// 20 xp) and the given gems.
		/// </summary>
		static JsonObject QuestDone(int gems)
		{
			JsonObject player = Questing(0);
			// QuestDone starts from Questing(0), which leaves no time on the clock, and then sets
			// the done state on top of it.
			player["user"]["quests"][0]["state"] = "done";
			// The array's one entry stands for Garreth, the only party member. The result screen
			// shows its g as goldText 150 and its x as xpText 20.
			player["user"]["quests"][0]["status"] = JsonNode.Parse("""[{"liv": true, "g": 150, "x": 20}]""");
			// Gems are set after the quest, so each test can pick a value on either side of a
			// cost: 500 for the chest, 2500 or exactly 2190 for healing, 50 for a repair.
			player["user"]["gems"] = gems;
			return player;
		}

		/// <summary>
		/// The sample player with Garreth's walking stick equipped and broken (1 gem to repair).
		/// </summary>
		static JsonObject BrokenStick(int gems)
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["gems"] = gems;
			// This replaces the first customer's weapon slot, who is Garreth in every test that
			// uses it. The b flag being true is what the repair and discard tests act on.
			player["user"]["customers"][0]["wp"] = JsonNode.Parse("""{"u": "walkingstick", "q": 0, "b": true}""");
			return player;
		}

		[Fact]
		public void TheTavernLeadsToTheCityAndBackToTheShop()
		{
			JsonObject player = Play.SamplePlayer();
			// Level 5 is the level at which the city button shows.
			// TheCityButtonStaysHiddenBelowLevel5 checks the sample's own, lower level.
			player["user"]["level"] = 5;
			using (Play play = InTavern(player))
			{
				Assert.Contains("LayoutTavern/TavernHud/contentPanel/TavernHudControl/shop: [button]", play.Screen());
				// The shop button is seen before the city is opened, so the trip starts from the
				// tavern hud. The city's back button returns to the tavern, and the tavern's shop
				// button goes to the workshop, which Play.InWorkshop confirms apart from the
				// screen text.
				play.Do("click cityContainer/city", "wait 3");
				Assert.Contains("LayoutCity/City/cityPanel/CityHudControl/back: [button]", play.Screen());
				play.Do("click CityHudControl/back", "wait 3");
				Assert.Contains("TavernHudControl/shop: [button]", play.Screen());
				play.Do("click TavernHudControl/shop", "wait 3");
				Assert.True(Play.InWorkshop());
				Assert.Contains("ShopHudControl/TavernButton: [button]", play.Screen());
			}
		}

		[Fact]
		public void APlayerSignedInAtLevel1WhoReachesLevel2EntersTheTavern()
		{
			// The loader goes on past the level asked at sign-in by itself.
			JsonObject player = Play.SamplePlayer();
			player["user"]["level"] = 1;
			using (Play play = new Play(player))
			{
				// No command is sent here. The pushed XpChangeEvent arrives as if the server had
				// sent it unprompted and raises the level-up popup, which the next step closes
				// before it clicks the tavern button.
				play.Push("{\"event\":\"XpChangeEvent\",\"data\":{\"xp\":120,\"level\":2,\"levelDelta\":1}}");
				play.Do("click playerLevelUpPopupControl/exitButton", "wait 1", "click TavernButton", "wait 4");
				Assert.Contains("TavernHudControl/shop: [button]", play.Screen());
			}
		}

		[Fact]
		public void TheCityButtonStaysHiddenBelowLevel5()
		{
			using (Play play = InTavern(Play.SamplePlayer()))
			{
				// The shop button is checked first so that the hud is known to be loaded before
				// the city's absence is read.
				Assert.Contains("TavernHudControl/shop: [button]", play.Screen());
				Assert.DoesNotContain("cityContainer/city", play.Screen());
			}
		}

		[Fact]
		public void AnAdventureSetsOutWithThePickedHero()
		{
			// Events are listed in the order they are applied: the slot gets its 600-second cave
			// quest first, then Garreth's hero record is updated.
			string replies = """
				{"StartQuest": [
					{"event": "QuestUpdateEvent", "data": {"index": 0, "uid": "cave", "type": "adventure", "floor": 1, "begin": 0, "end": 600000, "secondsCompletedIn": 600, "state": "", "party": ["garreth"]}},
					{"event": "HeroUpdateEvent", "data": {"uid": "garreth", "questAt": -1}}]}
				""";
			using (Play play = InTavern(Play.SamplePlayer(), replies))
			{
				// The path is the empty slot, the adventure card, the hero picker and then
				// Garreth. The QuesterControl check proves the pick landed before the quest is
				// started.
				play.Do("click QuestSlotControl0/button", "wait 2", "click caveCard/selectionButton", "wait 2",
					"click heroSelectionButton", "wait 2", "click garrethCard/selectionButton", "wait 2");
				Assert.Contains("QuesterControl/heroName: garreth", play.Screen());
				play.Do("click QuestControl/actionButton", "wait 3");

				JsonObject sent = play.Sent("StartQuest");
				// The command names the adventure and floor taken from the card, the slot index as
				// quest, and exactly one adventurer.
				Assert.Equal("cave", (string)sent["adventure"]);
				Assert.Equal(1, (int)sent["floor"]);
				Assert.Equal(0, (int)sent["quest"]);
				Assert.Equal("garreth", (string)sent["adventurers"][0]["uid"]);
				Assert.Single(sent["adventurers"].AsArray());
				// The reply gave 600 seconds, and after the three-second wait the timer reads 9m
				// 5x s. The regex leaves the last digit free, so a little more or less waiting
				// still matches. Once the quest is running, the action button is gone.
				Assert.Matches(@"QuestSlotControl0/questTimer: 9m 5\ds", play.Screen());
				Assert.DoesNotContain("QuestControl/actionButton", play.Screen());
			}
		}

		[Fact]
		public void AStoryQuestQuickEquipsItsItemThenSetsOut()
		{
			// EquipHero is answered with Garreth holding an unbroken walking stick and the stock
			// down to 1. StartQuest is answered with the 60-second story quest garreth01.
			string replies = """
				{"EquipHero": [
					{"event": "HeroUpdateEvent", "data": {"uid": "garreth", "wp": {"u": "walkingstick", "q": 0, "b": false}}},
					{"event": "InventoryChangeEvent", "data": {"uid": "walkingstick", "q": 1}}],
				"StartQuest": [
					{"event": "QuestUpdateEvent", "data": {"index": 0, "uid": "garreth01", "type": "story", "begin": 0, "end": 60000, "secondsCompletedIn": 60, "state": "", "party": ["garreth"]}},
					{"event": "HeroUpdateEvent", "data": {"uid": "garreth", "questAt": -1}}]}
				""";
			using (Play play = InTavern(Play.SamplePlayer(), replies))
			{
				// Clicking Garreth's hero opens his story quest. Its action button stays disabled
				// because the quest's item, the Walking Stick, is not yet equipped.
				play.Do("click Hero_garreth", "wait 2", "click TavernCardControl/selectionButton", "wait 2");
				Assert.Contains("QuestControl/questNameText: rats in the cellar", play.Screen());
				Assert.Contains("questContent/questItemName: Walking Stick", play.Screen());
				Assert.Contains("QuestControl/actionButton: [button] [disabled]", play.Screen());

				// questButton quick-equips that item: EquipHero carries the hero, the item uid and
				// quality 0. The reply's events are what enable the action button.
				play.Do("click questButton", "wait 2");
				JsonObject equip = play.Sent("EquipHero");
				Assert.Equal("garreth", (string)equip["hero"]);
				Assert.Equal("walkingstick", (string)equip["item"]);
				Assert.Equal(0, (int)equip["quality"]);
				Assert.DoesNotContain("QuestControl/actionButton: [button] [disabled]", play.Screen());

				play.Do("click QuestControl/actionButton", "wait 3");
				// A story quest is sent with hero in place of adventure and floor. The 60-second
				// quest reads 5x s after the wait.
				JsonObject sent = play.Sent("StartQuest");
				Assert.Equal("garreth", (string)sent["hero"]);
				Assert.Equal(0, (int)sent["quest"]);
				Assert.Equal("garreth", (string)sent["adventurers"][0]["uid"]);
				Assert.Matches(@"QuestSlotControl0/questTimer: 5\ds", play.Screen());
			}
		}

		[Fact]
		public void QuickEquipWithoutTheItemInStockWarnsAndSendsNothing()
		{
			JsonObject player = Play.SamplePlayer();
			// Removes the first inventory entry; the warning below shows it is the sample's
			// Walking Stick.
			player["user"]["inventory"].AsArray().RemoveAt(0);
			using (Play play = InTavern(player))
			{
				// The screen is read after only half a second, while the warning message is still
				// up.
				play.Do("click Hero_garreth", "wait 2", "click TavernCardControl/selectionButton", "wait 2", "click questButton", "wait 0.5");
				Assert.Contains("InfoPanel/messageText: no Walking Stick in stock", play.Screen());
				Assert.Contains("QuestControl/actionButton: [button] [disabled]", play.Screen());
				// The extra second gives a late EquipHero time to show up before the test checks
				// that none was sent.
				play.Do("wait 1");
				Assert.Empty(play.Commands("EquipHero"));
			}
		}

		[Fact]
		public void ADoneQuestIsCollectedIntoItsResult()
		{
			string replies = """
				{"CompleteQuest": [
					{"event": "CompleteQuestEvent", "data": {"chest": "chest_wood"}},
					{"event": "InventoryChangeEvent", "data": {"uid": "chest_wood", "q": 1}}]}
				""";
			// Built like QuestDone, but the sample's gems are kept, since nothing is paid in this
			// test.
			JsonObject player = Questing(0);
			player["user"]["quests"][0]["state"] = "done";
			player["user"]["quests"][0]["status"] = JsonNode.Parse("""[{"liv": true, "g": 150, "x": 20}]""");
			using (Play play = InTavern(player, replies))
			{
				// A done quest's timer reads completed before the slot is even clicked. Clicking
				// the slot sends CompleteQuest with the slot index, and after the reply it shows
				// the result drawn from the quest and its status entry.
				Assert.Contains("QuestSlotControl0/questTimer: completed", play.Screen());
				play.Do("click QuestSlotControl0/button", "wait 6");

				Assert.Equal(0, (int)play.Sent("CompleteQuest")["quest"]);
				Assert.Contains("QuestResultControl/titleText: quest complete!", play.Screen());
				Assert.Contains("QuestResultControl/questName: the damp cave", play.Screen());
				Assert.Contains("QuestResultControl/goldText: 150", play.Screen());
				Assert.Contains("QuesterResultControl/xpText: 20 xp", play.Screen());
				// The OPEN button appears on the result once the reply names chest_wood and adds
				// one to stock.
				Assert.Contains("QuestResultControl/openChestButton/buttonText: OPEN", play.Screen());
			}
		}

		[Fact]
		public void TheChestOfAQuestResultOpensInTheChestRoom()
		{
			string replies = """
				{"CompleteQuest": [
					{"event": "CompleteQuestEvent", "data": {"chest": "chest_wood"}},
					{"event": "InventoryChangeEvent", "data": {"uid": "chest_wood", "q": 1}}],
				"OpenChest": [
					{"event": "GemsChangeEvent", "data": {"gems": 475}},
					{"event": "InventoryChangeEvent", "data": {"uid": "chest_wood", "q": 0}},
					{"event": "InventoryChangeEvent", "data": {"uid": "knife", "q": 2, "q2": 1}},
					{"event": "OpenChestEvent", "data": {"content": {"u": "knife", "q": 2, "c": 1, "r": false}}}]}
				""";
			// OPEN leads to the chest room instead of opening the chest itself: the result closes
			// and the room shows the one chest the reply added. Opening then goes through the gems
			// button and a confirmation.
			using (Play play = InTavern(QuestDone(500), replies))
			{
				play.Do("click QuestSlotControl0/button", "wait 6", "click QuestResultControl/openChestButton", "wait 4");
				Assert.DoesNotContain("QuestResultControl", play.Screen());
				Assert.Contains("ChestControl/chestQuantityText: x1", play.Screen());
				play.Do("click ChestControl/gemsButton", "wait 1", "click confirmControl/confirmButton", "wait 4");

				Assert.Equal("chest_wood", (string)play.Sent("OpenChest")["itemUid"]);
				// The found text comes from the OpenChestEvent content: c gives the count 1, u
				// gives the Knife, and q 2 is shown as great. The x0 stock and the 475 gems are
				// the reply's own values.
				Assert.Contains("ChestControl/itemContentText: you found 1 great Knife!", play.Screen());
				Assert.Contains("ChestControl/chestQuantityText: x0", play.Screen());
				Assert.Contains("PlayerHudControl/textGems: 475", play.Screen());
			}
		}

		[Fact]
		public void HealAllOnAQuestResultHealsItsInjuredQuesters()
		{
			JsonObject player = QuestDone(2500);
			player["user"]["customers"][0]["injured"] = true;
			// Garreth comes back injured, with 7200 seconds until his next quest. The 2500 gems
			// cover the 2,190 heal, and the reply's 310 is 2500 minus 2190.
			player["user"]["customers"][0]["secondsNextQuestIn"] = 7200;
			string replies = """
				{"ResetAllHeroesCooldown": [
					{"event": "HeroUpdateEvent", "data": {"uid": "garreth", "injured": false, "secondsNextQuestIn": 0}},
					{"event": "GemsChangeEvent", "data": {"gems": 310}}]}
				""";
			using (Play play = InTavern(player, replies))
			{
				play.Do("click QuestSlotControl0/button", "wait 6");
				// For 7200 seconds, the heal-all price is the same 2,190 that the speed-up test
				// derives for a two-hour quest.
				Assert.Contains("QuestResultControl/healAll/buttonText: 2,190", play.Screen());
				play.Do("click QuestResultControl/healAll", "wait 1", "click healConfirm/confirmButton", "wait 2");

				JsonNode heroes = play.Sent("ResetAllHeroesCooldown")["heroes"];
				// The heroes array has one entry per quester healed, here only Garreth. Each entry
				// carries customer and the gemsPrediction shown on the button.
				Assert.Single(heroes.AsArray());
				Assert.Equal("garreth", (string)heroes[0]["customer"]);
				Assert.Equal(2190, (int)heroes[0]["gemsPrediction"]);
				// After the reply nothing is left to heal, so the button's cost drops to 0 and the
				// button is disabled.
				Assert.Contains("QuestResultControl/healAll: [button] [disabled]", play.Screen());
				Assert.Contains("QuestResultControl/healAll/buttonText: 0", play.Screen());
				Assert.Contains("PlayerHudControl/textGems: 310", play.Screen());
			}
		}

		[Fact]
		public void HealAllWithGemsJustEqualToItsCostOffersGemsInstead()
		{
			// Exactly 2,190 gems, the heal's cost, is not enough. The missing-gems panel opens
			// instead of the confirmation, and nothing is sent.
			JsonObject player = QuestDone(2190);
			player["user"]["customers"][0]["injured"] = true;
			player["user"]["customers"][0]["secondsNextQuestIn"] = 7200;
			using (Play play = InTavern(player))
			{
				play.Do("click QuestSlotControl0/button", "wait 6", "click QuestResultControl/healAll", "wait 1");
				Assert.Contains("MissingGemsControl/topText: not enough gems", play.Screen());
				Assert.DoesNotContain("healConfirm/confirmButton", play.Screen());
				Assert.Empty(play.Commands("ResetAllHeroesCooldown"));
			}
		}

		[Fact]
		public void RepairAllOnAQuestResultRepairsTheBrokenEquipment()
		{
			JsonObject player = QuestDone(50);
			// QuestDone's quest plus a broken walking stick on Garreth. The 50 gems cover the
			// 1-gem repair, and the reply leaves 49.
			player["user"]["customers"][0]["wp"] = JsonNode.Parse("""{"u": "walkingstick", "q": 0, "b": true}""");
			string replies = """
				{"RepairAllItems": [
					{"event": "HeroUpdateEvent", "data": {"uid": "garreth", "wp": {"u": "walkingstick", "q": 0, "b": false}}},
					{"event": "GemsChangeEvent", "data": {"gems": 49}}]}
				""";
			using (Play play = InTavern(player, replies))
			{
				play.Do("click QuestSlotControl0/button", "wait 6");
				Assert.Contains("QuestResultControl/repairAll/buttonText: 1", play.Screen());
				play.Do("click QuestResultControl/repairAll", "wait 1", "click repairConfirm/confirmButton", "wait 2");

				// Each entry names the hero, the equip slot wp and the expected cost. Once the
				// stick is repaired, the quester's broken notice goes and the button is disabled.
				JsonNode items = play.Sent("RepairAllItems")["items"];
				Assert.Single(items.AsArray());
				Assert.Equal("garreth", (string)items[0]["hero"]);
				Assert.Equal("wp", (string)items[0]["equip"]);
				Assert.Equal(1, (int)items[0]["gemsPrediction"]);
				Assert.Contains("QuestResultControl/repairAll: [button] [disabled]", play.Screen());
				Assert.DoesNotContain("QuesterResultControl/brokenText", play.Screen());
				Assert.Contains("PlayerHudControl/textGems: 49", play.Screen());
			}
		}

		[Fact]
		public void GemsFinishARunningQuestAfterTheInPlaceConfirmation()
		{
			JsonObject player = Questing(7200);
			// Two hours are still left on the running quest, and the 2500 gems leave 310 once the
			// reply takes the 2,190.
			player["user"]["gems"] = 2500;
			string replies = """
				{"FinishQuest": [
					{"event": "QuestUpdateEvent", "data": {"index": 0, "state": "done", "secondsCompletedIn": 0}},
					{"event": "GemsChangeEvent", "data": {"gems": 310}}]}
				""";
			using (Play play = InTavern(player, replies))
			{
				// Two hours left on the data's quest curve: 60 s at 1 gem, 3,540 s at 0.5, 3,600 s at 0.1.
				play.Do("click QuestSlotControl0/button", "wait 2");
				Assert.Contains("PaySpeedUpControl/gemsButton/buttonText: 2,190", play.Screen());
				play.Do("click PaySpeedUpControl/gemsButton", "wait 1");
				// The first gem click only asks for confirmation inside the same panel.
				// FinishQuest is sent only when the confirm button within PaySpeedUpControl is
				// clicked.
				Assert.Empty(play.Commands("FinishQuest"));
				play.Do("click PaySpeedUpControl/confirmPurchasePrefab/confirmButton", "wait 2");

				JsonObject sent = play.Sent("FinishQuest");
				// The command carries the slot index and the cost the client showed. The reply's
				// done state turns the timer to completed and closes the speed-up panel.
				Assert.Equal(0, (int)sent["quest"]);
				Assert.Equal(2190, (int)sent["gemsPrediction"]);
				Assert.Contains("QuestSlotControl0/questTimer: completed", play.Screen());
				Assert.Contains("PlayerHudControl/textGems: 310", play.Screen());
				Assert.DoesNotContain("PaySpeedUpControl", play.Screen());
			}
		}

		[Fact]
		public void SpeedingUpWithTooFewGemsOffersGemsInstead()
		{
			JsonObject player = Questing(7200);
			// One gem short of the 2,190 cost.
			player["user"]["gems"] = 2189;
			using (Play play = InTavern(player))
			{
				play.Do("click QuestSlotControl0/button", "wait 2", "click PaySpeedUpControl/gemsButton", "wait 1");
				Assert.Contains("MissingGemsControl/topText: not enough gems", play.Screen());
				Assert.Empty(play.Commands("FinishQuest"));
			}
		}

		[Fact]
		public void GoldUnlocksTheNextQuestSlot()
		{
			JsonObject player = Play.SamplePlayer();
			// At level 3, slot 1 shows its locked button and no idle text, which the first
			// assertion below checks.
			player["user"]["level"] = 3;
			string replies = """
				{"UnlockNextSlot": [
					{"event": "UnlockNextSlotEvent", "data": {"kind": "quests", "index": 1}},
					{"event": "GoldChangeEvent", "data": {"gold": 500}}]}
				""";
			using (Play play = InTavern(player, replies))
			{
				Assert.DoesNotContain("QuestSlotControl1/idleText", play.Screen());
				play.Do("click QuestSlotControl1/lockedButton", "wait 2");
				Assert.Contains("PaySlotUnlockControl/goldButton/buttonText: 1K", play.Screen());
				play.Do("click PaySlotUnlockControl/goldButton", "wait 2");

				JsonObject sent = play.Sent("UnlockNextSlot");
				Assert.Equal("quests", (string)sent["kind"]);
				// Because the slot is paid in gold, useGems is false and gemsPrediction is 0. The
				// UnlockNextSlotEvent for index 1 turns the slot idle, and the reply's gold
				// becomes the hud value.
				Assert.False((bool)sent["useGems"]);
				Assert.Equal(0, (int)sent["gemsPrediction"]);
				Assert.Contains("QuestSlotControl1/idleText: start a quest", play.Screen());
				Assert.Contains("PlayerHudControl/textGold: 500", play.Screen());
			}
		}

		[Fact]
		public void TooLittleGoldLeavesTheSlotsGoldButtonDisabled()
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["level"] = 3;
			// With 999 gold, under the 1K price, the button is shown but disabled, rather than
			// hidden or sending a command.
			player["user"]["gold"] = 999;
			using (Play play = InTavern(player))
			{
				play.Do("click QuestSlotControl1/lockedButton", "wait 2");
				Assert.Contains("PaySlotUnlockControl/goldButton: [button] [disabled]", play.Screen());
			}
		}

		[Fact]
		public void GemsHealAnInjuredHeroFromItsDetail()
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["gems"] = 2500;
			player["user"]["customers"][0]["injured"] = true;
			// The same injury as the quest-result heal, but healed from the hero list: the same
			// 2,190 cost and the same 310 left after the reply.
			player["user"]["customers"][0]["secondsNextQuestIn"] = 7200;
			string replies = """
				{"ResetHeroCooldown": [
					{"event": "HeroUpdateEvent", "data": {"uid": "garreth", "injured": false, "secondsNextQuestIn": 0}},
					{"event": "GemsChangeEvent", "data": {"gems": 310}}]}
				""";
			using (Play play = InTavern(player, replies))
			{
				play.Do("click NavigationControl/heroes", "wait 2", "click garrethCard/selectionButton", "wait 2");
				// The detail reads healing while Garreth is injured and ready after the reply; the
				// heal button disappears once he is ready.
				Assert.Contains("DetailHeroControl/statusInfoText: healing", play.Screen());
				Assert.Contains("healPanel/healButton/buttonText: 2,190", play.Screen());
				play.Do("click healButton", "wait 1", "click confirmHealControl/confirmButton", "wait 2");

				JsonObject sent = play.Sent("ResetHeroCooldown");
				// The single-hero command puts customer and gemsPrediction at the top level, not
				// inside a heroes array.
				Assert.Equal("garreth", (string)sent["customer"]);
				Assert.Equal(2190, (int)sent["gemsPrediction"]);
				Assert.Contains("DetailHeroControl/statusInfoText: ready", play.Screen());
				Assert.DoesNotContain("healButton", play.Screen());
				Assert.Contains("PlayerHudControl/textGems: 310", play.Screen());
			}
		}

		[Fact]
		public void HealingWithTooFewGemsOffersGemsInstead()
		{
			JsonObject player = Play.SamplePlayer();
			// One gem under the heal's cost, with the same injury as above.
			player["user"]["gems"] = 2189;
			player["user"]["customers"][0]["injured"] = true;
			player["user"]["customers"][0]["secondsNextQuestIn"] = 7200;
			using (Play play = InTavern(player))
			{
				play.Do("click NavigationControl/heroes", "wait 2", "click garrethCard/selectionButton", "wait 2", "click healButton", "wait 1");
				Assert.Contains("MissingGemsControl/topText: not enough gems", play.Screen());
				Assert.Empty(play.Commands("ResetHeroCooldown"));
			}
		}

		[Fact]
		public void ABrokenItemIsRepairedFromTheHerosDetail()
		{
			string replies = """
				{"RepairItem": [
					{"event": "HeroUpdateEvent", "data": {"uid": "garreth", "wp": {"u": "walkingstick", "q": 0, "b": false}}},
					{"event": "GemsChangeEvent", "data": {"gems": 49}}]}
				""";
			using (Play play = InTavern(BrokenStick(50), replies))
			{
				play.Do("click NavigationControl/heroes", "wait 2", "click garrethCard/selectionButton", "wait 2");
				// The broken stick adds nothing to the score, which reads 10, the same as with no
				// weapon in the equip test. Repairing the stick brings the 13.2 that an unbroken
				// stick gives.
				Assert.Contains("DetailHeroControl/heroScore: 10", play.Screen());
				// Clicking the equipped stick opens its repair panel with the gem cost.
				play.Do("click Equipwalkingstick", "wait 1");
				Assert.Contains("DetailHeroRepairControl/amountText: 1", play.Screen());
				// The repair goes through the panel's own confirm. RepairItem names the hero and
				// the slot, just as one entry of RepairAllItems does.
				play.Do("click DetailHeroRepairControl/repairButton", "wait 1", "click DetailHeroRepairControl/confirmControl/confirmButton", "wait 2");

				JsonObject sent = play.Sent("RepairItem");
				Assert.Equal("garreth", (string)sent["hero"]);
				Assert.Equal("wp", (string)sent["equip"]);
				Assert.Equal(1, (int)sent["gemsPrediction"]);
				Assert.DoesNotContain("DetailHeroRepairControl", play.Screen());
				Assert.Contains("DetailHeroControl/heroScore: 13.2", play.Screen());
				Assert.Contains("PlayerHudControl/textGems: 49", play.Screen());
			}
		}

		[Fact]
		public void ABrokenItemIsDiscardedFromTheHerosDetail()
		{
			// The reply's empty wp object is what removes the item from Garreth.
			string replies = """
				{"UnequipHero": [
					{"event": "HeroUpdateEvent", "data": {"uid": "garreth", "wp": {}}}]}
				""";
			using (Play play = InTavern(BrokenStick(50), replies))
			{
				play.Do("click NavigationControl/heroes", "wait 2", "click garrethCard/selectionButton", "wait 2");
				// The stick shows +4 power while it is equipped, even broken; discarding it clears
				// the line.
				Assert.Contains("DetailHeroEquipmentControl/powerTxt: +4", play.Screen());
				// The unequip button sends UnequipHero straight away, with no confirmation and no
				// repair.
				play.Do("click Equipwalkingstick", "wait 1", "click DetailHeroRepairControl/unequipButton", "wait 2");

				JsonObject sent = play.Sent("UnequipHero");
				Assert.Equal("garreth", (string)sent["hero"]);
				Assert.Equal("wp", (string)sent["equip"]);
				Assert.Empty(play.Commands("RepairItem"));
				Assert.DoesNotContain("DetailHeroRepairControl", play.Screen());
				Assert.DoesNotContain("DetailHeroEquipmentControl/powerTxt", play.Screen());
			}
		}

		[Fact]
		public void RepairingWithTooFewGemsOffersGemsInstead()
		{
			// With no gems at all, the repair button cannot go ahead.
			using (Play play = InTavern(BrokenStick(0)))
			{
				play.Do("click NavigationControl/heroes", "wait 2", "click garrethCard/selectionButton", "wait 2",
					"click Equipwalkingstick", "wait 1", "click DetailHeroRepairControl/repairButton", "wait 1");
				Assert.Contains("MissingGemsControl/topText: not enough gems", play.Screen());
				Assert.Empty(play.Commands("RepairItem"));
			}
		}

		[Fact]
		public void ARecruitShowsItsCardThenJoinsTheHeroesOnceUnlocked()
		{
			// Willow is recruitable from level 3 (the data's recruit level); the server unlocks her.
			JsonObject player = Play.SamplePlayer();
			player["user"]["level"] = 3;
			using (Play play = InTavern(player))
			{
				// The recruit card only describes Willow; exiting it sends nothing.
				play.Do("click Recruit_willow", "wait 2");
				Assert.Contains("HeroDescriptionControl/heroName: willow", play.Screen());
				Assert.Contains("HeroDescriptionControl/heroClassType: rogue", play.Screen());
				Assert.Contains("HeroDescriptionControl/heroDescription: a quiet rogue with quick hands.", play.Screen());
				play.Do("click HeroDescriptionControl/exitButton", "wait 1");
				Assert.DoesNotContain("HeroDescriptionControl", play.Screen());

				// The unlock arrives pushed by the server. After that she appears among the heroes
				// with the New! mark.
				play.Push("""{"event": "HeroUpdateEvent", "data": {"uid": "willow", "locked": false}}""");
				play.Do("click NavigationControl/heroes", "wait 2");
				Assert.Contains("willowCard/notificationText: New!", play.Screen());
			}
		}

		[Fact]
		public void TheHeroesListOpensTheDetailToEquipAndUnequip()
		{
			string replies = """
				{"EquipHero": [
					{"event": "HeroUpdateEvent", "data": {"uid": "garreth", "wp": {"u": "walkingstick", "q": 0, "b": false}}},
					{"event": "InventoryChangeEvent", "data": {"uid": "walkingstick", "q": 1}}],
				"UnequipHero": [
					{"event": "HeroUpdateEvent", "data": {"uid": "garreth", "wp": {}}},
					{"event": "InventoryChangeEvent", "data": {"uid": "walkingstick", "q": 2}}]}
				""";
			using (Play play = InTavern(Play.SamplePlayer(), replies))
			{
				play.Do("click NavigationControl/heroes", "wait 2", "click garrethCard/selectionButton", "wait 2");
				Assert.Contains("DetailHeroControl/heroName: Garreth", play.Screen());
				Assert.Contains("DetailHeroControl/heroScore: 10", play.Screen());
				play.Do("click EquipButtonwp", "wait 2", "click InventoryItemCardControl_Quest_walkingstick/selectionButton", "wait 2");

				JsonObject equip = play.Sent("EquipHero");
				Assert.Equal("garreth", (string)equip["hero"]);
				Assert.Equal("walkingstick", (string)equip["item"]);
				Assert.Equal(0, (int)equip["quality"]);
				Assert.Contains("DetailHeroEquipmentControl/powerTxt: +4", play.Screen());
				Assert.Contains("DetailHeroControl/heroScore: 13.2", play.Screen());

				play.Do("click Equipwalkingstick", "wait 2");
				JsonObject unequip = play.Sent("UnequipHero");
				Assert.Equal("garreth", (string)unequip["hero"]);
				Assert.Equal("wp", (string)unequip["equip"]);
				Assert.DoesNotContain("DetailHeroEquipmentControl/powerTxt", play.Screen());
				Assert.Contains("DetailHeroControl/heroScore: 10", play.Screen());
			}
		}

		[Fact]
		public void OpeningANewHerosDetailMarksItSeen()
		{
			JsonObject player = Play.SamplePlayer();
			// customers[1] is Willow, as the willowCard assertions show. Unlocking her in the data
			// makes her card show as new from sign-in on.
			player["user"]["customers"][1]["locked"] = false;
			using (Play play = InTavern(player))
			{
				play.Do("click NavigationControl/heroes", "wait 2");
				Assert.Contains("willowCard/notificationText: New!", play.Screen());
				Assert.DoesNotContain("garrethCard/notificationText", play.Screen());
				play.Do("click willowCard/selectionButton", "wait 2");

				// Willow's flag in the data is 12 (Garreth's, 11, is already set in the sample's f1).
				JsonObject sent = play.Sent("SetFlag");
				Assert.Equal(12, (int)sent["flag"]);
				Assert.True((bool)sent["value"]);
				// Only one SetFlag is sent. When the list is seen again after exiting, her card is
				// still there but without the mark.
				Assert.Single(play.Commands("SetFlag"));
				play.Do("click DetailHeroControl/exitButton", "wait 1");
				Assert.Contains("willowCard/heroName", play.Screen());
				Assert.DoesNotContain("willowCard/notificationText", play.Screen());
			}
		}

		[Fact]
		public void AChestOpensWithItsKeyThenWithGems()
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["gems"] = 500;
			player["user"]["inventory"].AsArray().Add(JsonNode.Parse("""{"uid": "chest_wood", "q": 2, "price": 100}"""));
			// Two wooden chests and one key. The chest's price of 100 is what the gems text shows.
			player["user"]["inventory"].AsArray().Add(JsonNode.Parse("""{"uid": "key_chest_wood", "q": 1, "price": 50}"""));
			string replies = """
				{"OpenChest": [
					{"event": "InventoryChangeEvent", "data": {"uid": "key_chest_wood", "q": 0}},
					{"event": "InventoryChangeEvent", "data": {"uid": "chest_wood", "q": 1}},
					{"event": "InventoryChangeEvent", "data": {"uid": "knife", "q": 1, "q2": 1}},
					{"event": "OpenChestEvent", "data": {"content": {"u": "knife", "q": 2, "c": 1, "r": false}}}]}
				""";
			using (Play play = InTavern(player, replies))
			{
				play.Do("click NavigationControl/chests", "wait 3");
				Assert.Contains("ChestControl/chestQuantityText: x2", play.Screen());
				Assert.Contains("ChestControl/gemsText: 100", play.Screen());
				// With a key in stock, the key button opens a chest at once, with no confirmation.
				// The reply uses up the only key, so the button goes.
				play.Do("click ChestControl/keyButton", "wait 4");

				Assert.Equal("chest_wood", (string)play.Sent("OpenChest")["itemUid"]);
				Assert.Contains("ChestControl/itemContentText: you found 1 great Knife!", play.Screen());
				Assert.Contains("ChestControl/chestQuantityText: x1", play.Screen());
				Assert.DoesNotContain("ChestControl/keyButton", play.Screen());

				// A recipe won in the chest room is shown by the chest itself, not by the unlock popup.
				play.Push("""{"event": "UnlockNewRecipeEvent", "data": {"uid": "shortsword", "q": 0, "canCraft": true, "level": 1, "crafted": 0, "price": 90}}""");
				Assert.DoesNotContain("RecipeUnlockPopupControl", play.Screen());

				// New replies for the second OpenChest, this time paid in gems: 500 minus the
				// chest's 100 leaves 400.
				play.Replies("""
					{"OpenChest": [
						{"event": "GemsChangeEvent", "data": {"gems": 400}},
						{"event": "InventoryChangeEvent", "data": {"uid": "chest_wood", "q": 0}},
						{"event": "InventoryChangeEvent", "data": {"uid": "walkingstick", "q": 4}},
						{"event": "OpenChestEvent", "data": {"content": {"u": "walkingstick", "q": 1, "c": 2, "r": false}}}]}
					""");
				play.Do("click ChestControl/gemsButton", "wait 2", "click ChestControl/gemsButton", "wait 1");
				// Neither click on the gems button sends anything. Only the confirm does, so the
				// key-paid OpenChest is still the only one.
				Assert.Single(play.Commands("OpenChest"));
				play.Do("click confirmControl/confirmButton", "wait 4");

				// The 2 reads the second OpenChest sent. The found text takes c 2 as the count and
				// shows q 1 as good.
				Assert.Equal("chest_wood", (string)play.Sent("OpenChest", 2)["itemUid"]);
				Assert.Contains("ChestControl/itemContentText: you found 2 good Walking stick!", play.Screen());
				Assert.Contains("ChestControl/chestQuantityText: x0", play.Screen());
				Assert.Contains("PlayerHudControl/textGems: 400", play.Screen());
			}
		}

		[Fact]
		public void AChestWithoutKeyAndTooFewGemsOffersGemsInstead()
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["gems"] = 99;
			// 99 gems is under the chest's price of 100, and there is no key, so the key button is
			// absent and the gems button opens the missing-gems panel.
			player["user"]["inventory"].AsArray().Add(JsonNode.Parse("""{"uid": "chest_wood", "q": 1, "price": 100}"""));
			using (Play play = InTavern(player))
			{
				play.Do("click NavigationControl/chests", "wait 3");
				Assert.DoesNotContain("ChestControl/keyButton", play.Screen());
				play.Do("click ChestControl/gemsButton", "wait 1");
				Assert.Contains("MissingGemsControl/topText: not enough gems", play.Screen());
				Assert.Empty(play.Commands("OpenChest"));
			}
		}

		[Fact]
		public void TheCaveDialogAdvancesOnTapThenEnds()
		{
			using (Play play = InTavern(Play.SamplePlayer()))
			{
				// The sample's first slot is empty, so clicking it opens the quest list with the
				// cave's dialog in front. Each tap shows the next line, and after the last one the
				// dialog goes, leaving the list's exit button.
				play.Do("click QuestSlotControl0/button", "wait 1");
				Assert.Contains("CardsListShortControl/contextTextContainer/contextText: the damp cave is back there, past the old well.", play.Screen());
				play.Do("click contextTextButton", "wait 1");
				Assert.Contains("CardsListShortControl/contextTextContainer/contextText: bring back whatever you find down there.", play.Screen());
				play.Do("click contextTextButton", "wait 1");
				Assert.DoesNotContain("contextTextContainer", play.Screen());
				Assert.Contains("CardsListShortControl/exitButton: [button]", play.Screen());
			}
		}

		[Fact]
		public void TheInnsVisitorTalksWhenTappedThenLeaves()
		{
			using (Play play = InTavern(Play.SamplePlayer()))
			{
				// Yue walks in from the door and answers a tap once her bubble is up, as a player
				// taps her until she does.
				for (int i = 0; i < 30 && !play.Screen().Contains("InteractiveNPCControl"); i++)
					play.Do("wait 1", "click NPC_yue");
				// The loop stops as soon as the panel shows. After 30 rounds without it, this
				// assertion is what fails.
				Assert.Contains("InteractiveNPCControl/visitorName: yue", play.Screen());
				Assert.Contains("InteractiveNPCControl/visitorDialog: a fine inn. the tea is better than the heroes.", play.Screen());
				// The ok button sends her away, and her panel is gone after two seconds.
				play.Do("click InteractiveNPCControl/okButton", "wait 2");
				Assert.DoesNotContain("InteractiveNPCControl", play.Screen());
			}
		}
	}
}
