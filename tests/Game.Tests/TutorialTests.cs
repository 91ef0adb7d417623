/*
 * Drives the tutorial through a scripted Play session. Each test builds a player JSON at one point
 * of the tutorial, starts Play with canned server replies keyed by command name, and performs
 * taps, waits and pushed events. It then checks the commands the client sends. The builders stack:
 * Starting sets the tutorial flag bits, Equipped adds what the first steps buy, and Level2 adds
 * the flags of all earlier tests plus any extra, so each later test resumes where the previous one
 * ended. Step is the shared move: close the step's bubble, perform its taps, then require a
 * SetTutorial command carrying that step's flag.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The tutorials: a new player through every step of the data (by stretches, each
	/// signed in with the earlier flags set), the bin of its step where the step puts it and installed
	/// there, skipping them all, and naming the player.
	/// </summary>
	public class TutorialTests
	{
		/// <summary>
		/// A player who has done no tutorial, with a blacksmith, iron and a metal workshop.
		/// </summary>
		static JsonObject NewPlayer()
		{
			// Starts from the sample player and overwrites only the fields used here; every flag
			// word f1 to f8 is zero, so no step counts as done.
			JsonObject player = Play.SamplePlayer();
			JsonObject user = player["user"].AsObject();
			user["level"] = 1;
			user["xp"] = 0;
			user["tutorials"] = JsonNode.Parse("{\"f1\":0,\"f2\":0,\"f3\":0,\"f4\":0,\"f5\":0,\"f6\":0,\"f7\":0,\"f8\":0}");
			user["resources"] = JsonNode.Parse("[{\"uid\":\"wood\",\"stored\":12},{\"uid\":\"iron\",\"stored\":10}]");
			user["employees"] = JsonNode.Parse("[{\"index\":0,\"uid\":\"carpenter\",\"locked\":false},{\"index\":1,\"uid\":\"blacksmith\",\"locked\":false}]");
			// Adds the metal workshop as m4 beside the sample's own modules; the modifier values
			// below give iron and metalworking their capacities.
			user["modules"].AsArray().Add(JsonNode.Parse("{\"id\":\"m4\",\"family\":\"metalworking\",\"level\":1,\"inLimbo\":false,\"x\":24,\"y\":15,\"o\":0}"));
			user["modifier"]["iron_capacity"] = 20;
			user["modifier"]["metalworking"] = 12;
			user["modifier"]["metalworking_capacity"] = 12;
			return player;
		}

		/// <summary>
		/// A new player as the starting constants make one: a counter, an iron bin and a metal
		/// workshop, the blacksmith (the carpenter to hire), a knife and a walking stick to craft,
		/// Theor; no name, no tutorial done but the given flags. Theor comes in for a knife.
		/// </summary>
		static JsonObject Starting(params int[] done)
		{
			JsonObject player = Play.SamplePlayer();
			JsonObject user = player["user"].AsObject();
			// An empty playername makes the naming dialog come first, which is why the first test
			// types a name before any step.
			user["playername"] = "";
			user["level"] = 1;
			user["xp"] = 0;
			user["gold"] = 500;
			user["gems"] = 20;
			// Each done flag becomes one bit of f1: for flags 31 and 8, f1 = 2^31 + 2^8 =
			// 2147483904. The shift is on a long because Level2 passes 32 and 33; with an int, 1
			// << 32 would give 1, since C# takes an int shift count mod 32.
			long f1 = 0;
			foreach (int flag in done)
				f1 |= 1L << flag;
			user["tutorials"] = JsonNode.Parse("{\"f1\":" + f1 + ",\"f2\":0,\"f3\":0,\"f4\":0,\"f5\":0,\"f6\":0,\"f7\":0,\"f8\":0}");
			user["inventory"] = JsonNode.Parse("[{\"uid\":\"knife\",\"q\":0,\"canCraft\":true,\"level\":1,\"crafted\":0,\"price\":30},{\"uid\":\"walkingstick\",\"q\":0,\"canCraft\":true,\"level\":1,\"crafted\":0,\"price\":20}]");
			// Theor goes in at index 0, which moves the sample's first customer to index 1, and
			// that one is then locked.
			user["customers"].AsArray().Insert(0, JsonNode.Parse("{\"uid\":\"theor\",\"level\":1,\"xp\":0,\"locked\":false,\"injured\":false}"));
			user["customers"][1]["locked"] = true;
			// Theor waits as a buyer wanting a knife of quality 0, which the sell step (flag 2) of
			// the first test answers.
			user["visitors"] = JsonNode.Parse("[{\"index\":0,\"locked\":false,\"uid\":\"theor\",\"type\":\"buyer\",\"level\":1,\"reqUid\":\"knife\",\"reqQual\":0,\"seed\":1}]");
			// The iron bin m2 holds 5 ready units for the collect step (flag 3); the StoreResource
			// reply then reports 15 stored and the bin empty.
			user["resources"] = JsonNode.Parse("[{\"uid\":\"iron\",\"stored\":10,\"bins\":[{\"id\":\"m2\",\"quantity\":5,\"begin\":0,\"end\":60000,\"secondsNextIn\":30}]},{\"uid\":\"wood\",\"stored\":0}]");
			user["modules"] = JsonNode.Parse("[{\"id\":\"m1\",\"family\":\"counter\",\"level\":1,\"inLimbo\":false,\"x\":27,\"y\":17,\"o\":0},{\"id\":\"m2\",\"family\":\"iron\",\"level\":1,\"inLimbo\":false,\"x\":30,\"y\":24,\"o\":0},{\"id\":\"m3\",\"family\":\"metalworking\",\"level\":1,\"inLimbo\":false,\"x\":33,\"y\":24,\"o\":0}]");
			// The second employee slot is locked and empty, so the hiring stretch first unlocks it
			// with gems (flag 5) and then hires the carpenter (flag 4).
			user["employees"] = JsonNode.Parse("[{\"index\":0,\"uid\":\"blacksmith\",\"locked\":false},{\"index\":1,\"locked\":true}]");
			JsonObject modifier = user["modifier"].AsObject();
			modifier["workers"] = JsonNode.Parse("[\"blacksmith\",\"carpenter\"]");
			modifier["iron_capacity"] = 20;
			modifier["iron_storage"] = 20;
			modifier["metalworking"] = 5;
			modifier["metalworking_capacity"] = 5;
			return player;
		}

		static long Now()
		{
			// Wall-clock milliseconds since the Unix epoch, used as both begin and end in craft
			// replies, which also report zero seconds left.
			return System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		/// <summary>
		/// Plays the step that shows: closes its bubble, taps its goals in turn (a JSON event is
		/// pushed), and checks that it sends its flag.
		/// </summary>
		static void Step(Play play, int flag, params string[] taps)
		{
			// Every step opens with a bubble: waiting 3 and pressing button 0 dismisses it before
			// any goal is tapped.
			play.Do("wait 3", "button 0", "wait 1");
			foreach (string tap in taps)
			{
				// A tap starting with a brace is a server event pushed into the session. One
				// containing a space is a full command such as wait or type. Any other is a UI
				// path to click. Clicks and commands are each followed by wait 1; pushed events
				// are not.
				if (tap.StartsWith("{"))
					play.Push(tap);
				else
					play.Do(tap.Contains(" ") ? tap : "click " + tap, "wait 1");
			}
			// Passes if any SetTutorial sent so far carries the flag, not only the last one; the
			// screen dump goes into the failure message.
			Assert.True(play.Commands("SetTutorial").Exists(f => (int)f["flag"] == flag), "step " + flag + " sends its flag\n" + play.Screen());
		}

		[Fact]
		public void ANewPlayerCraftsSellsCollectsHiresAndBuys()
		{
			// Replies are written with single quotes and turned into double quotes afterwards, so
			// no value in them may contain an apostrophe. Each command name maps to the events
			// sent back when the client issues that command.
			string replies = ("{'RenamePlayer':[{'event':'PlayerNameEvent','data':{'message':'success','name':'Hero Smith'}}],"
				+ "'CraftItem':[{'event':'SlotCraftQualityEvent','data':{'index':0,'type':'item','uid':'knife','begin':" + Now() + ",'end':" + Now() + ",'secondsCompletedIn':0,'craftQuality':0}}],"
				+ "'StoreItem':[{'event':'InventoryChangeEvent','data':{'uid':'knife','q':1}}],"
				+ "'VisitorDialog':[{'event':'InventoryChangeEvent','data':{'uid':'knife','q':0,'soldCount':1}},{'event':'VisitorLeaveEvent','data':{'index':0}}],"
				+ "'StoreResource':[{'event':'ResourceChangeEvent','data':{'uid':'iron','stored':15,'bins':[{'id':'m2','quantity':0,'begin':0,'end':60000,'secondsNextIn':60}]}}],"
				+ "'UnlockNextSlot':[{'event':'UnlockNextSlotEvent','data':{'index':1,'kind':'employees'}}],"
				+ "'HireWorker':[{'event':'EmployeeUpdateEvent','data':{'index':1,'uid':'carpenter','locked':false}}]}").Replace('\'', '"');
			using (Play play = new Play(Starting(), replies))
			{
				play.Do("type inputField Hero Smith", "click acceptButton", "wait 2");
				// Accepting the name sends flag 31, which every later builder lists first among
				// the done flags.
				Assert.Equal(31, (int)play.Sent("SetTutorial")["flag"]);
				// The steps run in the order 8, 2, 3, 5, 4, 6, 7, 1, the same order later tests
				// pass as done flags.
				Step(play, 8, "CraftingSlotControl0", "InventoryItemCardControl_Craft_knife/selectionButton");
				Assert.Equal("knife", (string)play.Sent("CraftItem")["object"]);
				Step(play, 2, "CraftingSlotControl0", "Visitor_theor", "sellButton");
				Step(play, 3, "ResourceBubble(Clone)");
				Step(play, 5, "NavigationControl/workers", "WorkerSlotCard/selectionButton", "PaySlotUnlockControl/gemsButton");
				Step(play, 4, "NavigationControl/workers", "carpenterCardControl/selectionButton", "carpenterHireButton");
				// Steps 6 and 7 buy the woodworking bench and the wood bin with gems and place
				// each one by clicking Grass.
				Step(play, 6, "NavigationControl/modules", "woodworking1Card/selectionButton", "DetailModuleControl/gemsButton", "Grass");
				Step(play, 7, "NavigationControl/modules", "wood1Card/selectionButton", "DetailModuleControl/gemsButton", "Grass");
				// Step 1 presses button 0 a second time, past a second bubble, before crafting the
				// walking stick.
				Step(play, 1, "button 0", "CraftingSlotControl0", "InventoryItemCardControl_Craft_walkingstick/selectionButton");
			}
		}

		/// <summary>
		/// The new player after the first steps: the carpenter hired, the woodworking bench and
		/// the wood bin bought (the bin where its step puts it), 14 knives made.
		/// </summary>
		static JsonObject Equipped(params int[] done)
		{
			// Built on Starting, so the given flags become bits of f1 and the rest of the starting
			// state stays.
			JsonObject player = Starting(done);
			JsonObject user = player["user"].AsObject();
			user["playername"] = "Hero Smith";
			user["gold"] = 1500;
			// No visitor waits, so Theor's sale counts as over.
			user["visitors"] = new JsonArray();
			user["inventory"][0]["crafted"] = 14;
			user["inventory"][0]["q"] = 1;
			user["inventory"][1]["crafted"] = 14;
			user["employees"] = JsonNode.Parse("[{\"index\":0,\"uid\":\"blacksmith\",\"locked\":false},{\"index\":1,\"uid\":\"carpenter\",\"locked\":false}]");
			// m4 and m5 sit where the bench and the bin land in their steps; the bin's (27, 25) is
			// checked in TheBinOfItsStepStandsWhereTheStepPutsIt.
			user["modules"].AsArray().Add(JsonNode.Parse("{\"id\":\"m4\",\"family\":\"woodworking\",\"level\":1,\"inLimbo\":false,\"x\":24,\"y\":15,\"o\":0}"));
			user["modules"].AsArray().Add(JsonNode.Parse("{\"id\":\"m5\",\"family\":\"wood\",\"level\":1,\"inLimbo\":false,\"x\":27,\"y\":25,\"o\":0}"));
			// Index 1 is the wood entry Starting put after iron; it now holds 12.
			user["resources"][1] = JsonNode.Parse("{\"uid\":\"wood\",\"stored\":12}");
			user["modifier"]["wood_storage"] = 20;
			user["modifier"]["woodworking"] = 5;
			user["modifier"]["woodworking_capacity"] = 5;
			return player;
		}

		static Bellanor.GameModule Piece(string name)
		{
			// Looks up a scene object by name through UiHost and returns its GameModule component.
			return UnityEngine.UI.UiHost.Find(name).GetComponent<Bellanor.GameModule>();
		}

		[Fact]
		public void TheBinOfItsStepStandsWhereTheStepPutsIt()
		{
			// Flags through 6 are done, so step 7 shows next. Index 4 of modules is m5, the wood
			// bin Equipped added; removing it leaves the bin to be bought in this step.
			JsonObject player = Equipped(31, 8, 2, 3, 5, 4, 6);
			player["user"]["modules"].AsArray().RemoveAt(4);
			using (Play play = new Play(player))
			{
				Step(play, 7, "NavigationControl/modules", "wood1Card/selectionButton", "DetailModuleControl/gemsButton");
				// After paying but before the Grass click, the bin named wood01 already stands at
				// the step's place, unflipped.
				Bellanor.GameModule bin = Piece("wood01");
				Assert.Equal(new Bellanor.Vector2i(27, 25), bin.IsoPosition);
				Assert.False(bin.flipped);
				// Clicking Grass confirms the placement; the InstallModule command must carry the
				// same coordinates and pay with gems.
				play.Do("click Grass", "wait 1");

				JsonObject sent = play.Sent("InstallModule");
				Assert.Equal("wood", (string)sent["module"]);
				Assert.Equal(27, (int)sent["x"]);
				Assert.Equal(25, (int)sent["y"]);
				Assert.True((bool)sent["useGems"]);
			}
		}

		[Fact]
		public void ANewPlayerMakesTheShortSwordAndGrowsTheShop()
		{
			// The shortsword craft reply finishes at once, and UnlockNextSlot opens crafting slot
			// 2, which step 10 pays for.
			string replies = ("{'CraftItem':[{'event':'SlotCraftQualityEvent','data':{'index':0,'type':'item','uid':'shortsword','begin':" + Now() + ",'end':" + Now() + ",'secondsCompletedIn':0,'craftQuality':0}}],"
				+ "'StoreItem':[{'event':'InventoryChangeEvent','data':{'uid':'shortsword','q':1}}],"
				+ "'UnlockNextSlot':[{'event':'UnlockNextSlotEvent','data':{'index':2,'kind':'slots'}}]}").Replace('\'', '"');
			using (Play play = new Play(Equipped(31, 8, 2, 3, 5, 4, 6, 7, 1), replies))
			{
				play.Do("wait 3");
				// The knife reaching 15 crafted and the shortsword recipe are pushed by hand; the
				// recipe popup is closed before step 32 shows.
				play.Push("{\"event\":\"InventoryChangeEvent\",\"data\":{\"uid\":\"knife\",\"crafted\":15}}");
				play.Push("{\"event\":\"UnlockNewRecipeEvent\",\"data\":{\"uid\":\"shortsword\",\"q\":0,\"canCraft\":true,\"level\":1,\"crafted\":0,\"price\":90}}");
				play.Do("click RecipeUnlockPopupControl/exitPanel", "wait 1");
				// Step 32 asks for no tap beyond closing its bubble.
				Step(play, 32);
				Step(play, 33, "CraftingSlotControl0", "InventoryItemCardControl_Craft_shortsword/selectionButton");
				Step(play, 9, "CraftingSlotControl0");
				Step(play, 10, "CraftingSlotControl2/button", "PaySlotUnlockControl/gemsButton");
				Step(play, 12, "NavigationControl/modules", "wardrobe1Card/selectionButton", "DetailModuleControl/gemsButton", "Grass");
				Assert.Equal("wardrobe", (string)play.Sent("InstallModule")["module"]);
				// Step 13 upgrades the shop, paying gold, and then closes the card list.
				Step(play, 13, "NavigationControl/modules", "UpgradeShopCard/selectionButton", "AlertPopupPrefab/goldButton", "CardsListControl/exitButton");
				// Steps 14 and 15 finish on pushed events alone: a level-up to 2 and the walking
				// stick reaching 15 crafted.
				Step(play, 14, "{\"event\":\"XpChangeEvent\",\"data\":{\"level\":2,\"xp\":0}}");
				Step(play, 15, "{\"event\":\"InventoryChangeEvent\",\"data\":{\"uid\":\"walkingstick\",\"crafted\":15}}");
			}
		}

		/// <summary>
		/// The new player at level 2, signed in again after unlocking the crow stick (its recipe
		/// asks for a bag of gold).
		/// </summary>
		static JsonObject Level2(params int[] more)
		{
			// The flags every earlier test completed, in the order they played; more is appended
			// for the later stretches.
			List<int> done = new List<int> { 31, 8, 2, 3, 5, 4, 6, 7, 1, 32, 33, 9, 10, 12, 13, 14, 15 };
			done.AddRange(more);
			JsonObject player = Equipped(done.ToArray());
			JsonObject user = player["user"].AsObject();
			user["level"] = 2;
			// The crow stick arrives as a new recipe, and the shortsword crafted in the previous
			// stretch stays with one in stock.
			user["inventory"].AsArray().Add(JsonNode.Parse("{\"uid\":\"crowstick\",\"q\":0,\"canCraft\":true,\"level\":1,\"crafted\":0,\"price\":60}"));
			user["inventory"].AsArray().Add(JsonNode.Parse("{\"uid\":\"shortsword\",\"q\":1,\"canCraft\":true,\"level\":1,\"crafted\":1,\"price\":90}"));
			return player;
		}

		[Fact]
		public void ANewPlayerQuestsOpensTheChestAndEquipsTheor()
		{
			// A raw string literal holds real double quotes, so this block needs no quote
			// replacement.
			string replies = """
				{"EquipHero": [
					{"event": "HeroUpdateEvent", "data": {"uid": "theor", "wp": {"u": "shortsword", "q": 0, "b": false}}},
					{"event": "InventoryChangeEvent", "data": {"uid": "shortsword", "q": 0}}],
				"StartQuest": [
					{"event": "QuestUpdateEvent", "data": {"index": 0, "uid": "cave", "type": "adventure", "floor": 4, "begin": 0, "end": 600000, "secondsCompletedIn": 600, "state": "", "party": ["theor"]}}],
				"FinishQuest": [
					{"event": "QuestUpdateEvent", "data": {"index": 0, "secondsCompletedIn": 0, "state": "done", "status": [{"liv": true, "g": 150, "x": 20}]}}],
				"CompleteQuest": [
					{"event": "CompleteQuestEvent", "data": {"chest": "chest_wood"}},
					{"event": "InventoryChangeEvent", "data": {"uid": "chest_wood", "q": 1}}],
				"OpenChest": [
					{"event": "InventoryChangeEvent", "data": {"uid": "chest_wood", "q": 1}},
					{"event": "OpenChestEvent", "data": {"content": {"u": "knife", "q": 2, "c": 1, "r": false}}}]}
				""";
			using (Play play = new Play(Level2(), replies))
			{
				// Step 17 enters the tavern and waits for it to load.
				Step(play, 17, "TavernButton", "wait 3");
				// Step 18 picks the cave quest, opens its gold bag reward, puts Theor in the party
				// and starts it; the StartQuest reply gives the quest 600 seconds.
				Step(play, 18, "QuestSlotControl0/button", "caveCard/selectionButton", "Rewardsi_goldbag", "heroSelectionButton", "theorCard/selectionButton", "QuestControl/actionButton");
				// Step 19 pays gems to speed the quest up; step 20 then collects it, and step 21
				// opens the chest screen.
				Step(play, 19, "QuestSlotControl0/button", "PaySpeedUpControl/gemsButton");
				Step(play, 20, "QuestSlotControl0/button", "wait 5");
				Step(play, 21, "QuestResultControl/openChestButton", "wait 3");
				// Gems read 20 just before the chest's gems button is clicked, and exactly one
				// OpenChest must follow.
				Assert.Contains("PlayerHudControl/textGems: 20", play.Screen());
				play.Do("click ChestControl/gemsButton", "wait 4");
				Assert.Single(play.Commands("OpenChest"));
				// Only the tutorial's chest is free: the next one asks for its gems first.
				play.Do("click ChestControl/gemsButton", "wait 2", "click ChestControl/gemsButton", "wait 2");
				// A confirm button shows instead, and the OpenChest count stays at one.
				Assert.Contains("ChestControl/confirmControl/confirmButton", play.Screen());
				Assert.Single(play.Commands("OpenChest"));
				play.Do("click ChestControl/exitButton", "wait 3");
				// Step 22 equips the shortsword in Theor's weapon slot, matching the EquipHero
				// reply.
				Step(play, 22, "NavigationControl/heroes", "theorCard/selectionButton", "EquipButtonwp");
			}
		}

		[Fact]
		public void ANewPlayerRepairsTheTownHallAndInvestsInTheCity()
		{
			// INV is replaced with the tutInv amount each TutorialInvest reply reports: 100 for
			// step 27, then 500 for step 28.
			const string invest = "{\"TutorialInvest\":[{\"event\":\"UpdateUserEvent\",\"data\":{\"tutInv\":INV}}],"
				+ "\"CityInvestment\":[{\"event\":\"GoldChangeEvent\",\"data\":{\"gold\":500}}]}";
			JsonObject player = Level2(17, 18, 19, 20, 21, 22);
			// The player already has 100 invested in the mine.
			player["user"]["modifier"]["investments"] = JsonNode.Parse("{\"mine\":{\"amount\":100}}");
			using (Play play = new Play(player, invest.Replace("INV", "100")))
			{
				Step(play, 27, "TutInvestButton");
				// Swaps the replies so that the second TutorialInvest reports 500.
				play.Replies(invest.Replace("INV", "500"));
				Step(play, 28, "TutInvestButton");
				Step(play, 25, "CityButton", "wait 3");
				Step(play, 26, "CitySlotControl[2]/selectionButton", "DetailBuildingControl/investmentButton");
				// Step 26 invests through the third city slot, and the sent command names the
				// improvement ironmine.
				Assert.Equal("ironmine", (string)play.Sent("CityInvestment")["improvement"]);
				play.Do("click DetailBuildingControl/exitButton", "wait 1", "click CityHudControl/back");
				// RunUntil waits up to 10 seconds for Play.InWorkshop to hold; leaving the city
				// has no tutorial flag to check.
				Assert.True(play.session.RunUntil(Play.InWorkshop, 10f), "back in the workshop\n" + play.Screen());
				// Step 11 upgrades the wood bin wood01 with gems.
				Step(play, 11, "wood01", "ModuleOptionsControl/upgradeBtn", "DetailModuleControl/gemsButton");
			}
		}

		[Fact]
		public void ANewPlayerTalksRepairsJoinsACityAndTrades()
		{
			JsonObject player = Level2(17, 18, 19, 20, 21, 22, 27, 28, 25, 26, 11);
			JsonObject user = player["user"].AsObject();
			// Level 4, an invest total of 500, and Theor carrying a shortsword whose b is true;
			// Theor also returns as a knife buyer.
			user["level"] = 4;
			user["tutInv"] = 500;
			user["customers"][0]["wp"] = JsonNode.Parse("{\"u\":\"shortsword\",\"q\":0,\"b\":true}");
			user["visitors"] = JsonNode.Parse("[{\"index\":0,\"locked\":false,\"uid\":\"theor\",\"type\":\"buyer\",\"level\":1,\"reqUid\":\"knife\",\"reqQual\":0,\"seed\":1}]");
			string replies = """
				{"GetCities": [{"event": "GetCitiesEvent", "data": {"candidates": [{"_id": "city2", "name": "Stonegate", "pop": 4, "cap": 20, "mLvl": 1}]}}],
				"RenameCity": [{"event": "NameCityEvent", "data": {"message": "success", "name": "Riverdale"}}],
				"JoinCity": [{"event": "UpdateCityEvent", "data": {"uid": "city2", "name": "Stonegate", "pop": 1, "cap": 20, "free": 2, "mLvl": 1, "members": []}}]}
				""";
			using (Play play = new Play(player, replies))
			{
				// Step 23 taps the shortsword on Theor. The next line closes the repair panel and
				// the hero views, then clicks Theor the visitor.
				Step(play, 23, "NavigationControl/heroes", "theorCard/selectionButton", "Equipshortsword");
				play.Do("click DetailHeroRepairControl/exitButton", "wait 1", "click DetailHeroControl/exitButton", "wait 1", "click CardsListShortControl/exitButton", "wait 1", "click Visitor_theor", "wait 1");
				// Step 16 is Theor's dialog, answered by its first button.
				Step(play, 16, "button 0");
				play.Do("click VisitorDialogControl/exitButton", "wait 1");
				// Step 29 comes with a level-up to 5 and ends by joining the one candidate city
				// from the GetCities reply.
				Step(play, 29, "{\"event\":\"XpChangeEvent\",\"data\":{\"level\":5,\"xp\":0}}", "wait 3", "NavigationControl/cityFinder", "CityFinderItemControl/joinButton", "ConfirmPopupControl/confirmButton");
				// Step 30 names the city, and the RenameCity reply confirms the name.
				Step(play, 30, "type inputField Riverdale", "acceptButton");
				// Step 24 comes at level 10 and ends once the trade house is opened back in the
				// workshop.
				Step(play, 24, "{\"event\":\"XpChangeEvent\",\"data\":{\"level\":10,\"xp\":0}}", "wait 3", "button 0", "CityHudControl/back", "wait 3", "NavigationControl/tradeHouse");
			}
		}

		[Fact]
		public void SkippingAllSetsEveryFlagWord()
		{
			using (Play play = new Play(NewPlayer()))
			{
				// Button 1 of the first bubble asks to skip, and the popup's ok confirms it.
				play.Do("button 1", "wait 1", "click OkCancelPopupControl/okButton", "wait 1");
				List<JsonObject> flags = play.Commands("SetTutorial");
				// Expects one SetTutorial per flag word f1 to f8, each with flag -1 and value
				// true, and no tutorial bubble left on screen.
				Assert.Equal(8, flags.FindAll(f => (int)f["flag"] == -1 && (bool)f["value"]).Count);
				Assert.DoesNotContain("info_genericLeft", play.Screen());
			}
		}

		[Fact]
		public void NamingThePlayerTakesOnlyALongEnoughName()
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["playername"] = "";
			player["user"]["tutorials"]["f1"] = -2147483650L;
			string replies = "{\"RenamePlayer\":[{\"event\":\"PlayerNameEvent\",\"data\":{\"message\":\"success\",\"name\":\"Hero Smith\"}}]}";
			using (Play play = new Play(player, replies))
			{
				// A two-letter name leaves the accept button disabled.
				play.Do("wait 3", "type inputField ab", "wait 1");
				Assert.Contains("acceptButton: [button] [disabled]", play.Screen());
				play.Do("type inputField Hero Smith", "wait 1", "click acceptButton", "wait 1");

				Assert.Equal("Hero Smith", (string)play.Sent("RenamePlayer")["name"]);
				// The accepted name goes out as typed, the naming flag 31 follows, and the name
				// field then closes.
				Assert.Equal(31, (int)play.Sent("SetTutorial")["flag"]);
				Assert.DoesNotContain("inputField", play.Screen());
			}
		}

		[Fact]
		public void ARefusedNameSaysWhy()
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["playername"] = "";
			player["user"]["tutorials"]["f1"] = -2147483650L;
			// The reply refuses the name with message invalid and an empty name.
			string replies = "{\"RenamePlayer\":[{\"event\":\"PlayerNameEvent\",\"data\":{\"message\":\"invalid\",\"name\":\"\"}}]}";
			using (Play play = new Play(player, replies))
			{
				play.Do("wait 3", "type inputField Hero Smith", "wait 1", "click acceptButton", "wait 1");
				play.Sent("RenamePlayer");
				// The refusal is shown to the player as text naming the cause.
				Assert.Contains("this name holds a character that is not allowed.", play.Screen());
			}
		}
	}
}
