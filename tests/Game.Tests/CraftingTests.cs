/*
 * Drives the game's crafting, fusion and inventory screens through Play, then checks what the
 * client sends and what it draws. Each test builds a player as JSON from Play.SamplePlayer with a
 * few fields edited, and a replies string that maps a command name to the events answered for it.
 * Play.Do runs taps and waits, and Play.Push feeds an event as if the server had sent it.
 * Play.Sent and Play.Commands read the commands that went out, and Play.Screen gives the drawn
 * controls as lines of path, colon and value. Where replies hold no entry for a command, as for
 * CraftItem in the auto-craft test, the screen checks after it test the client's own bookkeeping.
 */
using System;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Crafting and items: a craft in a workshop slot, its missing components,
	/// collecting, speeding up and cancelling it, the exceptional-craft upgrade, unlocking a slot,
	/// an item's detail (favourite, disable, trash) and a fusion; then the code's own checks on a
	/// harmless mistake (not enough gems, a full inventory, a level or gold short).
	/// Costs come from data/source/static.json: a walking stick takes 3 wood and sells for 20; a
	/// short sword takes 6 iron and a knife (3 iron); a speed-up costs 1 gem a second for the first
	/// minute, 0.5 up to an hour and 0.1 beyond; a resource refill 0.1 gem a unit (at least 1);
	/// the third craft slot 500 gold or 10 gems from level 2; auto-craft 5 gems.
	/// </summary>
	public class CraftingTests
	{
		/// <summary>
		/// Screen path of the first craft slot. Later slots are drawn with a bracketed index that
		/// counts from 1, so slot index 1 appears as CraftingSlotControl[2].
		/// </summary>
		const string Slot0 = "content/CraftingSlotControl/";
		/// <summary>
		/// Path part of the panel that lists what a chosen recipe lacks. The checks put it before
		/// the component controls' paths.
		/// </summary>
		const string Missing = "MissingComponentsControl/";

		/// <summary>
		/// A replies file or pushed event written with single quotes.
		/// </summary>
		static string J(string json)
		{
			// Every single quote becomes a double quote, so no value written through J can hold an
			// apostrophe. The pushes that need no conversion are written as raw double-quoted
			// strings instead.
			return json.Replace('\'', '"');
		}

		static long Now()
		{
			// Milliseconds since the Unix epoch, the unit of the begin and end fields in slot
			// JSON. A test reads it once and builds all of its times from that one value.
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		/// <summary>
		/// The sample player whose first craft slot holds a walking stick with seconds left to go
		/// (0: done).
		/// </summary>
		static JsonObject CraftingPlayer(long secondsLeft)
		{
			JsonObject player = Play.SamplePlayer();
			long now = Now();
			// The craft began 30 s ago and ends secondsLeft later. With 10800 (3 h), end is now +
			// 10,800,000 ms; with 0, end equals now, so the slot is finished and reads collect.
			player["user"]["slots"][0] = JsonNode.Parse(J("{'index':0,'locked':false,'premium':false,'type':'item','uid':'walkingstick','begin':"
				+ (now - 30000) + ",'end':" + (now + secondsLeft * 1000) + ",'secondsCompletedIn':" + secondsLeft + "}"));
			return player;
		}

		/// <summary>
		/// The sample player with metalworking, a mastered short sword recipe (the data holds no
		/// short sword levels below), no knife and some iron: the sword misses its knife and perhaps
		/// iron.
		/// </summary>
		static JsonObject ShortSwordPlayer(long iron, long gems)
		{
			JsonObject player = Play.SamplePlayer();
			JsonObject user = player["user"].AsObject();
			user["gems"] = gems;
			JsonObject modifier = user["modifier"].AsObject();
			// Both iron limits are 20, which the iron quantity shows as x/20. The bin test lowers
			// iron_storage alone to 5, below the 6 iron a sword needs.
			modifier["iron_capacity"] = 20;
			modifier["iron_storage"] = 20;
			modifier["iron_rate"] = 10;
			modifier["metalworking"] = 1;
			modifier["metalworking_capacity"] = 1;
			// inventory[1] is the knife, the entry FusionPlayer fills with knives. A count of 0
			// makes the knife a missing component of the sword.
			user["inventory"][1]["q"] = 0;
			user["inventory"].AsArray().Add(JsonNode.Parse(J("{'uid':'shortsword','q':0,'canCraft':true,'level':5,'crafted':40,'price':90}")));
			// The stored iron decides the case. With 2 the sword shows 2 / 6 and needs a refill of
			// 4; with 9 there is enough for the sword's 6 and the auto-crafted knife's 3.
			user["resources"].AsArray().Add(JsonNode.Parse(J("{'uid':'iron','stored':" + iron + "}")));
			return player;
		}

		static void OpenShortSword(Play play)
		{
			// Taps the empty first slot to open the recipe list, applies Filter_ws and chooses the
			// short sword. What opens next depends on the player: the missing-components panel, or
			// a question when the only knife is of higher quality.
			play.Do("click CraftingSlotControl0", "wait 1", "click Filter_ws", "wait 0.5",
				"click InventoryItemCardControl_Craft_shortsword/selectionButton", "wait 1");
		}

		/// <summary>
		/// The sample player with fusion unlocked (one fusion slot), 3 walking sticks and 2 knives.
		/// </summary>
		static JsonObject FusionPlayer()
		{
			JsonObject player = Play.SamplePlayer();
			JsonObject user = player["user"].AsObject();
			user["modifier"]["fusion_max"] = 1;
			user["modifier"]["fusion_slots"] = 1;
			// Five items in all, exactly the five the fusion test picks, so the count falls to
			// 0/20 once they are used.
			user["inventory"][0]["q"] = 3;
			user["inventory"][1]["q"] = 2;
			// A single unlocked fusion slot at index 0, in line with fusion_slots 1.
			user["fusions"] = JsonNode.Parse(J("[{'index':0,'locked':false,'premium':false}]"));
			return player;
		}

		[Fact]
		public void CraftAWalkingStickInAnEmptySlot()
		{
			// The server's craft lasts 90 s (the prediction, 2 min, waits for it with no progress bar).
			long now = Now();
			// The reply's begin is taken before Play starts, so by the screen check a few seconds
			// of the 90 have passed. The timer then reads 1m 2x s, which the check matches only up
			// to the tens digit.
			string replies = J("{'CraftItem':[{'event':'SlotCraftQualityEvent','data':{'index':0,'type':'item','uid':'walkingstick','begin':" + now
				+ ",'end':" + (now + 90000) + ",'secondsCompletedIn':90,'craftQuality':0}},{'event':'ResourceChangeEvent','data':{'uid':'wood','stored':9}}]}");
			using (Play play = new Play(null, replies))
			{
				play.Do("click CraftingSlotControl0", "wait 1", "click Filter_wt", "wait 0.5",
					"click InventoryItemCardControl_Craft_walkingstick/selectionButton", "wait 2");

				JsonObject sent = play.Sent("CraftItem");
				Assert.Equal("walkingstick", (string)sent["object"]);
				Assert.Equal(0, (int)sent["slot"]);
				// A plain craft sends neither auto-craft nor gems.
				Assert.False((bool)sent["useAuto"]);
				Assert.False((bool)sent["useGems"]);
				string screen = play.Screen();
				Assert.Contains(Slot0 + "craftingTimer: 1m 2", screen);
				Assert.Contains(Slot0 + "progressSlider:", screen);
				// Wood 9 comes from the ResourceChangeEvent in the reply.
				Assert.Contains("woodResourceQuantityControl: 9/20", screen);
				// The recipe list has closed once the recipe was chosen.
				Assert.DoesNotContain("InventoryControl", screen);
			}
		}

		// Till the server answers, the slot shows the craft's own time: 10 woodworking at 5 a
		// minute, times the walking stick's build time modifier (1), 2 min
		[Fact]
		public void ACraftShowsItsPredictedTimeTillTheServerAnswers()
		{
			using (Play play = new Play())
			{
				play.Do("click CraftingSlotControl0", "wait 1", "click Filter_wt", "wait 0.5",
					"click InventoryItemCardControl_Craft_walkingstick/selectionButton", "wait 1");
				play.Sent("CraftItem");
				// No replies are given, so no server answer replaces the prediction. The pattern
				// takes 2m or 1m 5Xs to allow for the second or so spent waiting, and the newline
				// pins the end of the line.
				Assert.Matches(Slot0 + "craftingTimer: (2m|1m 5\\ds)\n", play.Screen());
			}
		}

		[Fact]
		public void RefillAMissingResourceForGems()
		{
			string replies = J("{'RefillResource':[{'event':'ResourceChangeEvent','data':{'uid':'iron','stored':6}},{'event':'GemsChangeEvent','data':{'gems':49}}]}");
			using (Play play = new Play(ShortSwordPlayer(2, 50), replies))
			{
				OpenShortSword(play);
				// The sword has 2 of its 6 iron. The knife is the second missing component, hence
				// its [2].
				Assert.Contains(Missing + "itemContent/MissingComponentControl/componentQuantity: 2 / 6", play.Screen());
				Assert.Contains(Missing + "itemContent/MissingComponentControl[2]/componentName: Knife", play.Screen());

				play.Do("click MissingComponentControl/refillButton", "wait 0.5", "click refillConfirm/confirmButton", "wait 1");

				JsonObject sent = play.Sent("RefillResource");
				Assert.Equal("iron", (string)sent["resource"]);
				// 4 = 6 needed − 2 stored. At 0.1 gem a unit that is 0.4 gem, which is raised to
				// the minimum of 1 gem.
				Assert.Equal(4, (long)sent["amount"]);
				Assert.Equal(1, (long)sent["gemsPrediction"]);
				string screen = play.Screen();
				// After the reply the iron reads 6 / 6, the refill button is gone and the gems
				// read the reply's 49.
				Assert.Contains(Missing + "itemContent/MissingComponentControl/componentQuantity: 6 / 6", screen);
				Assert.DoesNotContain("MissingComponentControl/refillButton", screen);
				Assert.Contains("PlayerHudControl/textGems: 49", screen);

				// Crafting itself costs no gems: with the knife in stock and no gems left the craft is
				// still sent.
				play.Push("""{"event": "InventoryChangeEvent", "data": {"uid": "knife", "q": 1}}""");
				play.Push("""{"event": "GemsChangeEvent", "data": {"gems": 0}}""");
				play.Do("click MissingComponentsControl/craftButton", "wait 1");
				Assert.False((bool)play.Sent("CraftItem")["useGems"]);
			}
		}

		[Fact]
		public void UnlockAutoCraftThenCraftWithTheMissingKnifeCraftedToo()
		{
			// 9 iron: 6 for the sword and 3 for the knife auto-craft makes first.
			string replies = J("{'UnlockSlotAutoCraft':[{'event':'SlotUpdateEvent','data':{'index':0,'auto':true}},{'event':'GemsChangeEvent','data':{'gems':45}}]}");
			using (Play play = new Play(ShortSwordPlayer(9, 50), replies))
			{
				OpenShortSword(play);
				play.Do("click unlockButton", "wait 0.5", "click unlockConfirm/confirmButton", "wait 1");

				JsonObject unlock = play.Sent("UnlockSlotAutoCraft");
				Assert.Equal(0, (int)unlock["slot"]);
				// Unlocking auto-craft costs 5 gems, and the reply's GemsChangeEvent takes the
				// player from 50 to 45.
				Assert.Equal(5, (long)unlock["gemsPrediction"]);
				Assert.Contains("PlayerHudControl/textGems: 45", play.Screen());
				Assert.DoesNotContain(Missing + "unlockButton", play.Screen());

				play.Do("click autoButton", "wait 0.5");
				// With auto on, the iron needed grows from 6 to 9 because the knife's 3 are added,
				// and the 9 stored iron covers it.
				Assert.Contains(Missing + "itemContent/MissingComponentControl/componentQuantity: 9 / 9", play.Screen());
				play.Do("click MissingComponentsControl/craftButton", "wait 1");

				JsonObject craft = play.Sent("CraftItem");
				Assert.Equal("shortsword", (string)craft["object"]);
				Assert.True((bool)craft["useAuto"]);
				Assert.False((bool)craft["useGems"]);
				// Replies hold nothing for CraftItem, so this 0/20 is the client's own deduction:
				// 9 stored − 9 used.
				Assert.Contains("ironResourceQuantityControl: 0/20", play.Screen());
				Assert.Contains(Slot0 + "craftingTimer:", play.Screen());
			}
		}

		[Fact]
		public void WithoutGemsRefillAndAutoCraftUnlockOpenMissingGems()
		{
			// With 0 gems both prices fall short: the 4-iron refill costs 1 gem and the unlock
			// costs 5. Each tap therefore opens the missing-gems panel instead of a confirmation.
			using (Play play = new Play(ShortSwordPlayer(2, 0)))
			{
				OpenShortSword(play);
				play.Do("click MissingComponentControl/refillButton", "wait 0.5");
				Assert.Contains("MissingGemsControl/topText: not enough gems", play.Screen());
				Assert.DoesNotContain("refillConfirm/confirmButton", play.Screen());

				play.Do("click MissingGemsControl/exitButton", "wait 0.5", "click unlockButton", "wait 0.5");
				Assert.Contains("MissingGemsControl/topText: not enough gems", play.Screen());
				Assert.DoesNotContain("unlockConfirm/confirmButton", play.Screen());
				// Neither command went out at all, not even unconfirmed.
				Assert.Empty(play.Commands("RefillResource"));
				Assert.Empty(play.Commands("UnlockSlotAutoCraft"));
			}
		}

		[Fact]
		public void ARefillBeyondTheBinWarnsAndSendsNothing()
		{
			JsonObject player = ShortSwordPlayer(2, 50);
			// A bin of 5 cannot hold the 6 iron the sword needs, so the refill is refused before
			// any gem price is asked.
			player["user"]["modifier"]["iron_storage"] = 5;
			using (Play play = new Play(player))
			{
				OpenShortSword(play);
				play.Do("click MissingComponentControl/refillButton", "wait 0.5");
				Assert.Contains("InfoPanel/messageText: this bin is too small to refill.", play.Screen());
				Assert.DoesNotContain("refillConfirm/confirmButton", play.Screen());
				Assert.Empty(play.Commands("RefillResource"));
			}
		}

		[Fact]
		public void CraftingFromAHigherQualityComponentAsksFirst()
		{
			// The only knife is a good one: the sword is crafted once the player agrees to use it.
			JsonObject player = ShortSwordPlayer(6, 50);
			// q1 adds one knife of quality 1, drawn as Good, while the plain knife count stays 0.
			player["user"]["inventory"][1]["q1"] = 1;
			using (Play play = new Play(player))
			{
				OpenShortSword(play);
				// The question comes up as soon as the recipe is chosen, and no craft is sent
				// until the player answers it.
				Assert.Contains("ConfirmPopupControl/topText: higher quality", play.Screen());
				Assert.Contains("ConfirmPopupControl/quality: Good", play.Screen());
				Assert.Empty(play.Commands("CraftItem"));
				play.Do("click ConfirmPopupControl/confirmButton", "wait 1");

				JsonObject sent = play.Sent("CraftItem");
				Assert.Equal("shortsword", (string)sent["object"]);
				Assert.Equal(0, (int)sent["slot"]);
				// The 6 stored iron are all used. The item count drops by the good knife that went
				// into the sword.
				Assert.Contains("ironResourceQuantityControl: 0/20", play.Screen());
				Assert.Contains("inventoryHudControl/countText: 2/20", play.Screen());
			}
		}

		[Fact]
		public void CollectAFinishedItemFreesTheSlotAndCountsIt()
		{
			string replies = J("{'StoreItem':[{'event':'InventoryChangeEvent','data':{'uid':'walkingstick','q':3}}]}");
			// CraftingPlayer(0) has already ended, so the slot reads collect and a tap stores the
			// item instead of opening a speed-up.
			using (Play play = new Play(CraftingPlayer(0), replies))
			{
				Assert.Contains(Slot0 + "craftingTimer: collect", play.Screen());
				play.Do("click CraftingSlotControl0", "wait 1");

				Assert.Equal(0, (int)play.Sent("StoreItem")["slot"]);
				Assert.Contains(Slot0 + "idleText: craft", play.Screen());
				// 4/20 counts the reply's 3 walking sticks together with the rest of the
				// inventory.
				Assert.Contains("inventoryHudControl/countText: 4/20", play.Screen());
				play.Do("click inventoryHudControl/inventoryButton", "wait 1");
				Assert.Contains("InventoryItemCardControl_Inventory_walkingstick/inventoryText: 3", play.Screen());
			}
		}

		[Fact]
		public void CollectingIntoAFullInventoryWarnsAndSendsNothing()
		{
			JsonObject player = CraftingPlayer(0);
			// A storage capacity of 3 leaves no room for the finished stick. The tap is refused on
			// the client, and the slot still offers collect.
			player["user"]["modifier"]["storage_capacity"] = 3;
			using (Play play = new Play(player))
			{
				play.Do("click CraftingSlotControl0", "wait 0.5");
				Assert.Contains("InfoPanel/messageText: your inventory is full.", play.Screen());
				Assert.Contains(Slot0 + "craftingTimer: collect", play.Screen());
				Assert.Empty(play.Commands("StoreItem"));
			}
		}

		[Fact]
		public void SpeedUpACraftForGems()
		{
			// 3 h left: 60 + 3540 x 0.5 + 7200 x 0.1 = 2550 gems.
			JsonObject player = CraftingPlayer(3 * 3600);
			// 3000 gems cover the 2550. The reply's 450 is 3000 − 2550.
			player["user"]["gems"] = 3000;
			string replies = J("{'FinishSlotCraft':[{'event':'SlotUpdateEvent','data':{'index':0,'secondsCompletedIn':0}},{'event':'GemsChangeEvent','data':{'gems':450}}]}");
			using (Play play = new Play(player, replies))
			{
				play.Do("click CraftingSlotControl0", "wait 0.5");
				// The price is drawn with a thousands separator.
				Assert.Contains("PaySpeedUpControl/gemsButton/buttonText: 2,550", play.Screen());
				play.Do("click PaySpeedUpControl/gemsButton", "wait 0.5", "click confirmPurchasePrefab/confirmButton", "wait 1");

				JsonObject sent = play.Sent("FinishSlotCraft");
				Assert.Equal(0, (int)sent["slot"]);
				Assert.Equal(2550, (long)sent["gemsPrediction"]);
				// The reply's secondsCompletedIn of 0 finishes the slot, so it shows collect and
				// the speed-up panel closes.
				Assert.Contains(Slot0 + "craftingTimer: collect", play.Screen());
				Assert.Contains("PlayerHudControl/textGems: 450", play.Screen());
				Assert.DoesNotContain("PaySpeedUpControl", play.Screen());
			}
		}

		[Fact]
		public void ASpeedUpBeyondTheGemsOpensMissingGems()
		{
			// The sample player's own gems, left unchanged here, are short of the 2550 needed for
			// 3 h left.
			using (Play play = new Play(CraftingPlayer(3 * 3600)))
			{
				play.Do("click CraftingSlotControl0", "wait 0.5", "click PaySpeedUpControl/gemsButton", "wait 0.5");
				Assert.Contains("MissingGemsControl/topText: not enough gems", play.Screen());
				Assert.DoesNotContain("confirmPurchasePrefab/confirmButton", play.Screen());
				Assert.Empty(play.Commands("FinishSlotCraft"));
			}
		}

		[Fact]
		public void CancelARunningCraft()
		{
			// With 40 s left the slot is still running, so a tap opens the speed-up panel with its
			// cancel button.
			using (Play play = new Play(CraftingPlayer(40)))
			{
				play.Do("click CraftingSlotControl0", "wait 0.5", "click PaySpeedUpControl/cancelButton", "wait 0.5");
				Assert.Contains("ConfirmPopupControl/topText: cancel crafting", play.Screen());
				play.Do("click ConfirmPopupControl/confirmButton", "wait 1");

				// No reply is scripted, yet the slot goes back to idle and loses its timer.
				Assert.Equal(0, (int)play.Sent("CancelSlotCraft")["slot"]);
				Assert.Contains(Slot0 + "idleText: craft", play.Screen());
				Assert.DoesNotContain(Slot0 + "craftingTimer", play.Screen());
			}
		}

		/// <summary>
		/// A pushed event saying that slot 0 made a walking stick of quality 1, drawn as Good.
		/// Pushing it opens the exceptional-craft popup.
		/// </summary>
		const string GoodWalkingStick = "{'event':'CraftHighQualityEvent','data':{'uid':'walkingstick','qual':1,'slot':0}}";

		[Fact]
		public void UpgradeAnExceptionalCraftOneQuality()
		{
			// A good walking stick (price 20 x 1.25 = 25) costs 25 x 0.01, rounded up: 1 gem.
			string replies = J("{'UpgradeLastStoredItem':[{'event':'GemsChangeEvent','data':{'gems':49}},{'event':'RefineItemResultEvent','data':{'slot':0,'uid':'walkingstick','quality':2}}]}");
			using (Play play = new Play(null, replies))
			{
				play.Push(J(GoodWalkingStick));
				Assert.Contains("ExceptionnalCraftPopupControl/itemName: Good Walking Stick", play.Screen());
				// One step up from Good is Great, quality 2, which the reply then confirms.
				Assert.Contains("ExceptionnalCraftPopupControl/upgradeQuality: Great", play.Screen());
				play.Do("click ExceptionnalCraftPopupControl/upgradeButton", "wait 0.5", "click upgradeConfirm/confirmButton", "wait 1");

				JsonObject sent = play.Sent("UpgradeLastStoredItem");
				Assert.Equal(0, (int)sent["slot"]);
				Assert.Equal(1, (long)sent["gemsPrediction"]);
				Assert.Contains("ExceptionnalCraftPopupControl/itemName: Great Walking Stick", play.Screen());
				// The upgrade is offered only once, even though gems remain after it.
				Assert.DoesNotContain("ExceptionnalCraftPopupControl/upgradeButton", play.Screen());
				Assert.Contains("PlayerHudControl/textGems: 49", play.Screen());
			}
		}

		[Fact]
		public void AnUpgradeWithoutGemsOpensMissingGems()
		{
			JsonObject player = Play.SamplePlayer();
			// 0 gems is below the 1-gem price, so the tap opens the missing-gems panel.
			player["user"]["gems"] = 0;
			using (Play play = new Play(player))
			{
				play.Push(J(GoodWalkingStick));
				play.Do("click ExceptionnalCraftPopupControl/upgradeButton", "wait 0.5");
				Assert.Contains("MissingGemsControl/topText: not enough gems", play.Screen());
				Assert.Empty(play.Commands("UpgradeLastStoredItem"));
			}
		}

		/// <summary>
		/// Server event for the third slot, index 2, of kind slots. Both unlock tests reply with
		/// it.
		/// </summary>
		const string ThirdSlotUnlocked = "{'event':'UnlockNextSlotEvent','data':{'index':2,'kind':'slots'}}";

		[Fact]
		public void UnlockTheThirdCraftSlotWithGold()
		{
			string replies = J("{'UnlockNextSlot':[" + ThirdSlotUnlocked + ",{'event':'GoldChangeEvent','data':{'gold':1000}}]}");
			using (Play play = new Play(null, replies))
			{
				play.Do("click CraftingSlotControl2", "wait 0.5");
				Assert.Contains("PaySlotUnlockControl/goldButton/buttonText: 500", play.Screen());
				// Gold pays without a confirmation step, unlike gems in the next test.
				play.Do("click PaySlotUnlockControl/goldButton", "wait 2");

				JsonObject sent = play.Sent("UnlockNextSlot");
				Assert.False((bool)sent["useGems"]);
				// Paying in gold predicts 0 gems.
				Assert.Equal(0, (long)sent["gemsPrediction"]);
				Assert.Equal("slots", (string)sent["kind"]);
				// Slot index 2 is drawn as CraftingSlotControl[3], and the new slot is now idle.
				Assert.Contains("CraftingSlotControl[3]/idleText: craft", play.Screen());
				// The reply sets the gold to 1000, which is drawn as 1,000.
				Assert.Contains("PlayerHudControl/textGold: 1,000", play.Screen());
			}
		}

		[Fact]
		public void UnlockTheThirdCraftSlotWithGemsAfterConfirming()
		{
			string replies = J("{'UnlockNextSlot':[" + ThirdSlotUnlocked + ",{'event':'GemsChangeEvent','data':{'gems':40}}]}");
			using (Play play = new Play(null, replies))
			{
				play.Do("click CraftingSlotControl2", "wait 0.5", "click PaySlotUnlockControl/gemsButton", "wait 0.5");
				// The gems button only opens a confirmation, and nothing is sent until it is
				// confirmed.
				Assert.Empty(play.Commands("UnlockNextSlot"));
				play.Do("click PaySlotUnlockControl/confirmControl/confirmButton", "wait 1");

				JsonObject sent = play.Sent("UnlockNextSlot");
				Assert.True((bool)sent["useGems"]);
				// 10 gems is the third slot's gem price.
				Assert.Equal(10, (long)sent["gemsPrediction"]);
				Assert.Equal("slots", (string)sent["kind"]);
				Assert.Contains("CraftingSlotControl[3]/idleText: craft", play.Screen());
				Assert.Contains("PlayerHudControl/textGems: 40", play.Screen());
			}
		}

		/// <summary>
		/// Row one has the gold but not level 2, so the required level 2 is drawn. Row two has the
		/// level but 499 gold, one short of 500. Both rows have 9 gems, one short of 10.
		/// </summary>
		[Theory]
		[InlineData(1, 1500, true)]
		[InlineData(2, 499, false)]
		public void ASlotUnlockShortOfLevelGoldOrGemsRefuses(int level, int gold, bool levelShown)
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["level"] = level;
			player["user"]["gold"] = gold;
			player["user"]["gems"] = 9;
			using (Play play = new Play(player))
			{
				play.Do("click CraftingSlotControl2", "wait 0.5");
				Assert.Contains("PaySlotUnlockControl/goldButton: [button] [disabled]", play.Screen());
				Assert.Equal(levelShown, play.Screen().Contains("PaySlotUnlockControl/levelRequirement/levelRequiredText: 2"));

				play.Do("click PaySlotUnlockControl/gemsButton", "wait 0.5");
				Assert.Contains("MissingGemsControl/topText: not enough gems", play.Screen());
				Assert.Empty(play.Commands("UnlockNextSlot"));
			}
		}

		static JsonObject GoodWalkingStickPlayer()
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["level"] = 5;
			// inventory[0] is the walking stick, and q1 adds one of quality 1, whose detail reads
			// Good Walking Stick.
			player["user"]["inventory"][0]["q1"] = 1;
			return player;
		}

		static void OpenGoodWalkingStick(Play play)
		{
			// Opens the inventory and the walking stick's card. The check below proves the detail
			// shown is the Good stick that the next tests act on.
			play.Do("click inventoryHudControl/inventoryButton", "wait 1",
				"click InventoryItemCardControl_Inventory_walkingstick/selectionButton", "wait 1");
			Assert.Contains("DetailItemControl/topTitle: Good Walking Stick", play.Screen());
		}

		[Fact]
		public void FavouriteAnItemAndDisableOneOfItsQualities()
		{
			// Each button waits for the server's answer before it takes another tap.
			string replies = J("{'FavoriteItem':[{'event':'InventoryChangeEvent','data':{'uid':'walkingstick','isFav':true}}],"
				+ "'DisableItem':[{'event':'InventoryChangeEvent','data':{'uid':'walkingstick','disQ1':true}}]}");
			using (Play play = new Play(GoodWalkingStickPlayer(), replies))
			{
				OpenGoodWalkingStick(play);
				play.Do("click DetailItemControl/favButton", "wait 1");
				JsonObject favourite = play.Sent("FavoriteItem");
				Assert.Equal("walkingstick", (string)favourite["itemUid"]);
				Assert.True((bool)favourite["favorite"]);
				Assert.Contains("InfoPanel/messageText: Walking Stick added to favorites", play.Screen());
				// The newline ends the line right after [button], so a [disabled] mark would fail
				// this check. The button takes taps again once the reply has come.
				Assert.Contains("DetailItemControl/favButton: [button]\n", play.Screen());

				play.Do("click DetailItemControl/disableButton", "wait 1");
				JsonObject disable = play.Sent("DisableItem");
				Assert.Equal("walkingstick", (string)disable["itemUid"]);
				Assert.True((bool)disable["disable"]);
				// Quality 1 is the Good stick shown in the detail.
				Assert.Equal(1, (long)disable["quality"]);
				Assert.Contains("DetailItemControl/disableButton: [button]\n", play.Screen());

				play.Do("click DetailItemControl/exitButton", "wait 1");
				// Filter_fav is enabled once the item has become a favourite.
				Assert.Contains("InventoryFiltersControl/Filter_fav: [button]\n", play.Screen());
			}
		}

		// A chest in stock is listed with the other items, and the chests filter lists it
		[Fact]
		public void AChestInStockIsListedWithEveryItemAndByTheChestsFilter()
		{
			JsonObject player = Play.SamplePlayer();
			// A chest with a count of 1, listed beside the sample's knife and walking stick.
			player["user"]["inventory"].AsArray().Add(JsonNode.Parse(J("{'uid':'chest_wood','q':1,'price':100}")));
			using (Play play = new Play(player))
			{
				play.Do("click inventoryHudControl/inventoryButton", "wait 1");
				string screen = play.Screen();
				Assert.Contains("InventoryItemCardControl_Inventory_chest_wood/itemName: Wooden Chest", screen);
				Assert.Contains("InventoryItemCardControl_Inventory_knife/itemName: Knife", screen);
				Assert.Contains("InventoryItemCardControl_Inventory_walkingstick/itemName: Walking Stick", screen);

				play.Do("click InventoryFiltersControl/Filter_fav", "wait 1");
				screen = play.Screen();
				// Here Filter_fav lists the chest alone. The pattern allows a bracketed index
				// after the card name, as a repeated card would carry.
				Assert.Matches("InventoryItemCardControl_Inventory_chest_wood(\\[\\d\\])?/itemName: Wooden Chest", screen);
				Assert.DoesNotContain("itemName: Knife", screen);
				Assert.DoesNotContain("itemName: Walking Stick", screen);
			}
		}

		// The key's card opens its chest in the chest room, where the key can open it
		[Fact]
		public void TheKeysCardOpensItsChest()
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["inventory"].AsArray().Add(JsonNode.Parse(J("{'uid':'chest_wood','q':1,'price':100}")));
			player["user"]["inventory"].AsArray().Add(JsonNode.Parse(J("{'uid':'key_chest_wood','q':1,'price':50}")));
			using (Play play = new Play(player))
			{
				play.Do("click inventoryHudControl/inventoryButton", "wait 1",
					"click InventoryItemCardControl_Inventory_key_chest_wood/selectionButton", "wait 3");
				Assert.Contains("ChestControl/chestQuantityText: x1", play.Screen());
				// The newline rules out a [disabled] mark on the key button.
				Assert.Contains("ChestControl/keyButton: [button]\n", play.Screen());
			}
		}

		[Fact]
		public void TrashAnItemThenLeaveItsDetail()
		{
			string replies = J("{'DeleteInventoryItems':[{'event':'InventoryChangeEvent','data':{'uid':'walkingstick','q1':0}}]}");
			using (Play play = new Play(GoodWalkingStickPlayer(), replies))
			{
				OpenGoodWalkingStick(play);
				play.Do("click DetailItemControl/trashButton", "wait 0.5");
				Assert.Contains("ConfirmPopupControl/topText: throw away", play.Screen());
				play.Do("click ConfirmPopupControl/confirmButton", "wait 0.5");
				// Confirming only disables the trash button. The delete waits until the detail is
				// left, so nothing is sent yet.
				Assert.Contains("DetailItemControl/trashButton: [button] [disabled]", play.Screen());
				Assert.Empty(play.Commands("DeleteInventoryItems"));
				play.Do("click DetailItemControl/exitButton", "wait 1");

				JsonObject sent = play.Sent("DeleteInventoryItems");
				// One Good stick, with quality and quantity sent as strings.
				Assert.Equal(J("[{'uid':'walkingstick','quality':'1','quantity':'1'}]"), sent["items"].ToJsonString());
				string screen = play.Screen();
				// The reply's q1 of 0 removes the Good stick's repeated card and keeps the plain
				// one, and 3/20 is one item fewer.
				Assert.DoesNotContain("InventoryItemCardControl_Inventory_walkingstick[2]", screen);
				Assert.Contains("InventoryItemCardControl_Inventory_walkingstick/itemName: Walking Stick", screen);
				Assert.Contains("inventoryHudControl/countText: 3/20", screen);
			}
		}

		[Fact]
		public void FuseFiveItemsInAFreeSlot()
		{
			// Fusion items use the short keys u and q. The same list is what the client must send
			// and what the reply echoes in the slot.
			const string stick = "{'u':'walkingstick','q':0}", knife = "{'u':'knife','q':0}";
			string items = "[" + stick + "," + stick + "," + stick + "," + knife + "," + knife + "]";
			long now = Now();
			string replies = J("{'FuseItems':[{'event':'StartFusionEvent','data':{'index':0,'type':'fusion','begin':" + now + ",'end':" + (now + 60000)
				+ ",'secondsCompletedIn':60,'fItems':" + items + "}},{'event':'SlotUpdateEvent','data':{'index':0,'type':'fusion','begin':" + now
				+ ",'end':" + (now + 60000) + ",'secondsCompletedIn':60,'fItems':" + items + "}},{'event':'InventoryChangeEvent','data':{'uid':'walkingstick','q':0}},"
				+ "{'event':'InventoryChangeEvent','data':{'uid':'knife','q':0}}]}");
			using (Play play = new Play(FusionPlayer(), replies))
			{
				play.Do("click fusionBtn", "wait 1");
				string[] picks = { "walkingstick", "walkingstick", "walkingstick", "knife", "knife" };
				for (int i = 0; i < picks.Length; i++)
				{
					// This is checked before each of the five picks, so start stays disabled while
					// fewer than five ingredients are set.
					Assert.Contains("FusionControl/startButton: [button] [disabled]", play.Screen());
					// Each ingredient button opens the fusion list, and one card is chosen from
					// it.
					play.Do("click FusionControl/ingredient" + (i + 1) + "Button", "wait 1",
						"click InventoryItemCardControl_Fusion_" + picks[i] + "/selectionButton", "wait 1");
				}
				play.Do("click FusionControl/startButton", "wait 1");

				JsonObject sent = play.Sent("FuseItems");
				Assert.Equal(0, (int)sent["slot"]);
				Assert.Equal(J(items), sent["items"].ToJsonString());
				string screen = play.Screen();
				Assert.DoesNotContain("FusionControl", screen);
				// The fusion takes slot 0 on the crafting screen. Its 60 s run from a begin taken
				// before Play started, less the waits, so the timer shows 59s.
				Assert.Contains(Slot0 + "craftingTimer: 59s", screen);
				// The reply sets both counts to 0, and FusionPlayer held only these five items.
				Assert.Contains("inventoryHudControl/countText: 0/20", screen);
			}
		}

		[Fact]
		public void CompleteAFinishedFusion()
		{
			JsonObject player = FusionPlayer();
			long now = Now();
			// Slot index 1 holds a fusion that ended now, so tapping it offers complete.
			player["user"]["slots"][1] = JsonNode.Parse(J("{'index':1,'locked':false,'premium':false,'type':'fusion','begin':" + (now - 60000)
				+ ",'end':" + now + ",'secondsCompletedIn':0,'fItems':[{'u':'walkingstick','q':0},{'u':'walkingstick','q':0},{'u':'walkingstick','q':0},{'u':'knife','q':0},{'u':'knife','q':0}]}"));
			string replies = J("{'CompleteFusion':[{'event':'CompleteFusionEvent','data':{'index':1,'uid':'walkingstick','quality':1}},"
				+ "{'event':'InventoryChangeEvent','data':{'uid':'walkingstick','q':3,'q1':1}}]}");
			using (Play play = new Play(player, replies))
			{
				play.Do("click CraftingSlotControl1", "wait 1");
				Assert.Contains("FusionControl/startButton/buttonText: complete", play.Screen());
				play.Do("click FusionControl/startButton", "wait 1");

				Assert.Equal(1, (int)play.Sent("CompleteFusion")["slot"]);
				// Slot index 1 is drawn as CraftingSlotControl[2], and it goes back to idle.
				Assert.Contains("CraftingSlotControl[2]/idleText: craft", play.Screen());
				// 6 = the reply's 3 plain and 1 Good walking stick, plus FusionPlayer's 2 knives.
				Assert.Contains("inventoryHudControl/countText: 6/20", play.Screen());
			}
		}
	}
}
