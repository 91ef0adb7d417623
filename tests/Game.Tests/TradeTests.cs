/*
 * Drives the market screens through a scripted game session. Each test builds a player as JSON and
 * hands it to Play with canned server replies. It then clicks and types through the interface and
 * checks two things: the command payloads Play recorded as sent, and the rendered screen text.
 * Replies are JSON fragments keyed by command name and joined into one object by Replies. When a
 * later click needs a different answer for the same command, the test swaps them with play.Replies
 * before that click. Player builders stack: Trader adds two free slots to the sample, and
 * KnifeOfferer puts a knife offer in slot 0. Gold checks start from the sample's 1,500 gold.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The market: browsing offers, requests and the player's own trade slots; buying an
	/// offer with gold or gems; fulfilling a request; posting an offer or a request; cancelling
	/// one's trade; checking a missing item's price from the crafting and bulk order screens.
	/// The stand-in answers by command name only, so a test changes its replies when the trade
	/// type it asks for changes.
	/// </summary>
	public class TradeTests
	{
		/// <summary>
		/// Offers of other players: three knives at 40 gold, a walking stick at 5,000, two wooden
		/// chests at 150.
		/// </summary>
		const string OFFERS = """
			"GetTradeItems": [{"event": "GetTradeItemsEvent", "data": {"items": [
				{"itemUid": "knife", "quality": 0, "gold": 40, "gems": 0, "count": 3},
				{"itemUid": "walkingstick", "quality": 0, "gold": 5000, "gems": 0, "count": 1},
				{"itemUid": "chest_wood", "quality": 0, "gold": 150, "gems": 0, "count": 2}]}}]
			""";

		/// <summary>
		/// Requests of other players: two walking sticks at 25 gold, a wooden chest at 8 gems.
		/// </summary>
		const string REQUESTS = """
			"GetTradeItems": [{"event": "GetTradeItemsEvent", "data": {"items": [
				{"itemUid": "walkingstick", "quality": 0, "gold": 25, "gems": 0, "count": 2},
				{"itemUid": "chest_wood", "quality": 0, "gold": 0, "gems": 8, "count": 1}]}}]
			""";

		/// <summary>
		/// Each argument is a bare pair of the form "Command": [events]. Joining the arguments with
		/// commas and wrapping them once in braces yields a single object. For example,
		/// Replies(OFFERS, KNIFE_BOUGHT) answers GetTradeItems, TradePurchase and GetTradeItem, and
		/// Replies() alone gives an empty object.
		/// </summary>
		static string Replies(params string[] commands)
		{
			return "{" + string.Join(",", commands) + "}";
		}

		/// <summary>
		/// The sample player with two free trade slots (the sample has none; the trade house opens
		/// on the first free one).
		/// </summary>
		static JsonObject Trader()
		{
			JsonObject player = Play.SamplePlayer();
			// Replacing the whole trades array fixes the slot indices at exactly 0 and 1. The
			// posting and cancelling tests rely on this, since they expect 0 in the sent trade
			// field.
			player["user"]["trades"] = JsonNode.Parse("""
				[{"index": 0, "locked": false, "premium": false, "creation": 0, "incoming": 0, "cooldown": 0, "hasSold": false},
				{"index": 1, "locked": false, "premium": false, "creation": 0, "incoming": 0, "cooldown": 0, "hasSold": false}]
				""");
			return player;
		}

		/// <summary>
		/// The trader whose only knife is offered in slot 0 at 45 gold.
		/// </summary>
		static JsonObject KnifeOfferer()
		{
			JsonObject player = Trader();
			// Inventory entry 1 is the knife. Zeroing its held count models the one knife moving
			// into the offer, which leaves two items held. The cancel test then expects the count
			// to return to 3/20.
			player["user"]["inventory"][1]["q"] = 0;
			player["user"]["trades"][0]["creation"] = 1797184059916;
			player["user"]["trades"][0]["data"] = JsonNode.Parse("""
				{"type": "offer", "userName": "Tester", "userId": "player1", "uid": "knife", "gold": 45, "gems": 0, "quality": 0, "quantity": 1}
				""");
			return player;
		}

		[Fact]
		public void TheMarketListsOffersThenRequestsThenOffersThenMyTradeSlots()
		{
			using (Play play = new Play(KnifeOfferer(), Replies(OFFERS)))
			{
				play.Do("click tradeHouse", "wait 1");
				// Opening the trade house lists offers first, so the first GetTradeItems carries
				// tradeType offer.
				Assert.Equal("offer", (string)play.Sent("GetTradeItems")["tradeType"]);
				string screen = play.Screen();
				Assert.Contains("TradeItemControl/itemQuantity: x3", screen);
				Assert.Contains("TradeItemControl/itemPrice: 40", screen);
				// Cards follow the reply's item order, and the first card has no index suffix. A
				// price of 5,000 is shown abbreviated as 5K.
				Assert.Contains("TradeItemControl[2]/itemPrice: 5K", screen);
				Assert.Contains("TradeItemControl[3]/itemQuantity: x2", screen);

				// The chests filter keeps the chest offer alone.
				play.Do("click Filter_fav", "wait 1");
				screen = play.Screen();
				Assert.Contains("TradeItemControl/itemPrice: 150", screen);
				Assert.DoesNotContain("TradeItemControl[2]", screen);

				// The filter is reset before switching tabs. The replies are swapped first because
				// the same GetTradeItems command must now return REQUESTS.
				play.Do("click Filter_all", "wait 1");
				play.Replies(Replies(REQUESTS));
				play.Do("click requestButton", "wait 1");
				Assert.Equal("request", (string)play.Commands("GetTradeItems").Last()["tradeType"]);
				screen = play.Screen();
				Assert.Contains("TradeItemControl/itemQuantity: x2", screen);
				Assert.Contains("TradeItemControl/itemPrice: 25", screen);
				// Request cards show how many of the item the player holds, here the sample's two
				// walking sticks.
				Assert.Contains("TradeItemControl/inventoryPanel/inventoryQuantity: 2", screen);
				Assert.Contains("TradeItemControl[2]/itemPrice: 8", screen);
				// A request for an item the player does not hold cannot be picked.
				Assert.Contains("TradeItemControl[2]/inventoryPanel/inventoryQuantity: 0", screen);
				Assert.Contains("TradeItemControl[2]/selectionButton: [button] [disabled]", screen);

				// The offers again: a reused card shows no held count (the knife is not held).
				play.Replies(Replies(OFFERS));
				play.Do("click offerButton", "wait 1");
				Assert.Contains("TradeItemControl/itemPrice: 40", play.Screen());
				Assert.DoesNotContain("inventoryQuantity", play.Screen());

				play.Do("click myStuffButton", "wait 1");
				screen = play.Screen();
				// Slot 0's data renders as name and quantity, while slot 1 has no data and shows
				// empty. No market cards appear on this tab.
				Assert.Contains("slotsContent/slot0/buttonText: Knife x1", screen);
				Assert.Contains("slotsContent/slot1/buttonText: empty", screen);
				Assert.Contains("TradeDetailControl/addItem: tap to trade", screen);
				Assert.DoesNotContain("TradeItemControl", screen);
			}
		}

		/// <summary>
		/// The server's answer to a knife bought at 40 gold: the gold left, the knives held, the
		/// offer's count left.
		/// </summary>
		const string KNIFE_BOUGHT = """
			"TradePurchase": [
				{"event": "GoldChangeEvent", "data": {"gold": 1460, "tGold": 1460}},
				{"event": "InventoryChangeEvent", "data": {"uid": "knife", "q": 2}}],
			"GetTradeItem": [{"event": "GetTradeItemEvent", "data": {"item":
				{"itemUid": "knife", "quality": 0, "gold": 40, "gems": 0, "count": 2}}}]
			""";

		[Fact]
		public void BuyingAnOfferWithGoldSendsItsPriceAndShowsTheGoldLeft()
		{
			using (Play play = new Play(Trader(), Replies(OFFERS, KNIFE_BOUGHT)))
			{
				// An unindexed selectionButton picks the first card, the 40-gold knife.
				play.Do("click tradeHouse", "wait 1", "click TradeItemControl/selectionButton", "wait 1");
				string screen = play.Screen();
				Assert.Contains("TradeConfirmation/itemName: Knife", screen);
				Assert.Contains("TradeConfirmation/goldButton/buttonText: 40", screen);
				// Below the gems trade level (10) the gems button stays off and says so.
				Assert.Contains("TradeConfirmation/gemsButton: [button] [disabled]", screen);
				Assert.Contains("TradeConfirmation/gemsMinLevelContent/gemsMinLevel: 10", screen);

				// Paying with gold sends at once with no confirm step, unlike paying with gems.
				play.Do("click TradeConfirmation/goldButton", "wait 1");
				JsonObject sent = play.Sent("TradePurchase");
				Assert.Equal("knife", (string)sent["itemUid"]);
				Assert.Equal(0, (int)sent["itemQuality"]);
				Assert.False((bool)sent["useGems"]);
				Assert.Equal(40, (int)sent["cost"]);
				// A single-item refresh follows the purchase, and it feeds the quantity left shown
				// in the confirmation.
				JsonObject refresh = play.Sent("GetTradeItem");
				Assert.Equal("knife", (string)refresh["itemUid"]);
				Assert.Equal("offer", (string)refresh["tradeType"]);
				screen = play.Screen();
				// These values match the reply's events: 1,500 less 40 gives 1,460 gold, and the
				// InventoryChangeEvent's q of 2 gives the held knives.
				Assert.Contains("PlayerHudControl/textGold: 1,460", screen);
				Assert.Contains("TradeConfirmation/tradeQuantityLeft: x2", screen);
				Assert.Contains("TradeConfirmation/inventoryQuantity: 2", screen);
			}
		}

		[Fact]
		public void AnOfferDearerThanTheGoldCannotBeBought()
		{
			using (Play play = new Play(Trader(), Replies(OFFERS)))
			{
				play.Do("click tradeHouse", "wait 1", "click TradeItemControl[2]/selectionButton", "wait 1");
				string screen = play.Screen();
				Assert.Contains("TradeConfirmation/itemName: Walking Stick", screen);
				Assert.Contains("TradeConfirmation/goldButton/buttonText: 5K", screen);
				// The price of 5,000 exceeds the 1,500 gold held, so the button is disabled. The
				// test never clicks it, and no purchase goes out.
				Assert.Contains("TradeConfirmation/goldButton: [button] [disabled]", screen);
				Assert.Empty(play.Commands("TradePurchase"));
			}
		}

		[Fact]
		public void BuyingWithAFullInventoryWarnsAndSendsNothing()
		{
			JsonObject player = Trader();
			// The sample holds three items.
			player["user"]["modifier"]["storage_capacity"] = 3;
			using (Play play = new Play(player, Replies(OFFERS, KNIFE_BOUGHT)))
			{
				// The screen is read right after the click, while the info message is shown. The
				// later wait then checks that no purchase is sent late.
				play.Do("click tradeHouse", "wait 1", "click TradeItemControl/selectionButton", "wait 1",
					"click TradeConfirmation/goldButton");
				string screen = play.Screen();
				Assert.Contains("InfoPanel/messageText: your inventory is full.", screen);
				play.Do("wait 1");
				Assert.Empty(play.Commands("TradePurchase"));
				// Gold stays at 1,500 because nothing was bought.
				Assert.Contains("PlayerHudControl/textGold: 1,500", play.Screen());
			}
		}

		[Theory]
		[InlineData(false, "this trade is gone.")]
		[InlineData(true, "you cannot buy your own offer.")]
		public void AnOfferGoneMeanwhileSaysSoAndShowsItsCountAgain(bool mine, string shown)
		{
			// MINE is replaced with a JSON boolean literal, giving isMyTrade true or false. The
			// refresh then reports a count of 0.
			string gone = """
				"TradePurchase": [{"event": "TradeAlreadyGoneEvent", "data": {"isMyTrade": MINE}}],
				"GetTradeItem": [{"event": "GetTradeItemEvent", "data": {"item":
					{"itemUid": "knife", "quality": 0, "gold": 40, "gems": 0, "count": 0}}}]
				""".Replace("MINE", mine ? "true" : "false");
			using (Play play = new Play(Trader(), Replies(OFFERS, gone)))
			{
				play.Do("click tradeHouse", "wait 1", "click TradeItemControl/selectionButton", "wait 1",
					"click TradeConfirmation/goldButton", "wait 1");
				// The purchase is still sent at the listed price, and only the server's answer
				// reports the trade as gone.
				Assert.Equal(40, (int)play.Sent("TradePurchase")["cost"]);
				Assert.Equal("knife", (string)play.Sent("GetTradeItem")["itemUid"]);
				string screen = play.Screen();
				Assert.Contains("InfoPanel/messageText: " + shown, screen);
				Assert.Contains("TradeConfirmation/tradeQuantityLeft: x0", screen);
				// The gone reply carries no GoldChangeEvent, so the gold shown stays at 1,500.
				Assert.Contains("PlayerHudControl/textGold: 1,500", screen);
			}
		}

		[Fact]
		public void BuyingAnOfferWithGemsAsksThenSendsTheGemPrice()
		{
			JsonObject player = Trader();
			// Gems pay for trades from level 10.
			player["user"]["level"] = 12;
			// One fragment answers both GetTradeItems and TradePurchase, so Replies gets a single
			// argument.
			string gemOffers = """
				"GetTradeItems": [{"event": "GetTradeItemsEvent", "data": {"items": [
					{"itemUid": "knife", "quality": 0, "gold": 0, "gems": 20, "count": 3}]}}],
				"TradePurchase": [
					{"event": "GemsChangeEvent", "data": {"gems": 30}},
					{"event": "InventoryChangeEvent", "data": {"uid": "knife", "q": 2}}]
				""";
			using (Play play = new Play(player, Replies(gemOffers)))
			{
				play.Do("click tradeHouse", "wait 1", "click TradeItemControl/selectionButton", "wait 1",
					"click TradeConfirmation/gemsButton", "wait 1");
				// Paying with gems adds a confirm step. The first click only reveals
				// confirmControl and sends nothing.
				Assert.Contains("TradeConfirmation/confirmControl/confirmButton: [button]", play.Screen());
				Assert.Empty(play.Commands("TradePurchase"));

				play.Do("click confirmControl/confirmButton", "wait 1");
				JsonObject sent = play.Sent("TradePurchase");
				Assert.Equal("knife", (string)sent["itemUid"]);
				Assert.True((bool)sent["useGems"]);
				Assert.Equal(20, (int)sent["cost"]);
				// The gems shown take the GemsChangeEvent value of 30.
				Assert.Contains("PlayerHudControl/textGems: 30", play.Screen());
			}
		}

		/// <summary>
		/// The requests after the offers: the stand-in then answers GetTradeItems with them.
		/// </summary>
		static void OpenRequests(Play play, string replies)
		{
			// The replies are set only after the offers tab has opened. Checking the last
			// GetTradeItems proves that the request listing was actually fetched with the new
			// replies.
			play.Do("click tradeHouse", "wait 1");
			play.Replies(replies);
			play.Do("click requestButton", "wait 1");
			Assert.Equal("request", (string)play.Commands("GetTradeItems").Last()["tradeType"]);
		}

		[Fact]
		public void FulfillingARequestSendsTheItemAndShowsTheGoldEarned()
		{
			string fulfilled = """
				"TradeFulfill": [
					{"event": "GoldChangeEvent", "data": {"gold": 1525, "tGold": 1525}},
					{"event": "InventoryChangeEvent", "data": {"uid": "walkingstick", "q": 1}}],
				"GetTradeItem": [{"event": "GetTradeItemEvent", "data": {"item":
					{"itemUid": "walkingstick", "quality": 0, "gold": 25, "gems": 0, "count": 1}}}]
				""";
			using (Play play = new Play(Trader()))
			{
				// REQUESTS' first card asks for two walking sticks at 25 gold each. The sample
				// holds two of them.
				OpenRequests(play, Replies(REQUESTS, fulfilled));
				play.Do("click TradeItemControl/selectionButton", "wait 1");
				Assert.Contains("TradeConfirmation/topText: fill this request", play.Screen());
				// On a request, the gold button fulfils it at the request's own price.
				play.Do("click TradeConfirmation/goldButton", "wait 1");
				JsonObject sent = play.Sent("TradeFulfill");
				Assert.Equal("walkingstick", (string)sent["itemUid"]);
				Assert.Equal(0, (int)sent["itemQuality"]);
				Assert.False((bool)sent["useGems"]);
				Assert.Equal(25, (int)sent["cost"]);
				// usedItemQuality is 0 because the held walking sticks match the asked quality of
				// 0.
				Assert.Equal(0, (int)sent["usedItemQuality"]);
				Assert.Equal("request", (string)play.Sent("GetTradeItem")["tradeType"]);
				string screen = play.Screen();
				// 1,500 plus 25 gives 1,525, matching the reply's GoldChangeEvent.
				Assert.Contains("PlayerHudControl/textGold: 1,525", screen);
				Assert.Contains("TradeConfirmation/tradeQuantityLeft: x1", screen);
				Assert.Contains("TradeConfirmation/inventoryQuantity: 1", screen);
			}
		}

		[Fact]
		public void FulfillingWithABetterItemAsksFirstThenSendsTheQualityUsed()
		{
			JsonObject player = Trader();
			// The knife held is of quality 1 only.
			player["user"]["inventory"][1]["q"] = 0;
			player["user"]["inventory"][1]["q1"] = 1;
			string knifeWanted = """
				"GetTradeItems": [{"event": "GetTradeItemsEvent", "data": {"items": [
					{"itemUid": "knife", "quality": 0, "gold": 35, "gems": 0, "count": 1}]}}],
				"TradeFulfill": [
					{"event": "GoldChangeEvent", "data": {"gold": 1535, "tGold": 1535}},
					{"event": "InventoryChangeEvent", "data": {"uid": "knife", "q": 0, "q1": 0}}]
				""";
			using (Play play = new Play(player))
			{
				OpenRequests(play, Replies(knifeWanted));
				// The request asks for quality 0, but only a quality-1 knife is held. Fulfilling
				// it therefore raises a confirm popup instead of sending.
				play.Do("click TradeItemControl/selectionButton", "wait 1", "click TradeConfirmation/goldButton", "wait 1");
				string screen = play.Screen();
				Assert.Contains("ConfirmPopupControl/qualityExceedText: this uses an item of higher quality than asked.", screen);
				Assert.Empty(play.Commands("TradeFulfill"));

				play.Do("click ConfirmPopupControl/confirmButton", "wait 1");
				JsonObject sent = play.Sent("TradeFulfill");
				Assert.Equal("knife", (string)sent["itemUid"]);
				Assert.Equal(0, (int)sent["itemQuality"]);
				Assert.Equal(35, (int)sent["cost"]);
				// usedItemQuality reports the higher quality actually given, while itemQuality
				// keeps the request's 0.
				Assert.Equal(1, (int)sent["usedItemQuality"]);
				// 1,500 plus 35 gives 1,535.
				Assert.Contains("PlayerHudControl/textGold: 1,535", play.Screen());
			}
		}

		[Fact]
		public void PostingAnOfferKeepsTheQuantityToTheStockAndFillsTheSlot()
		{
			string posted = """
				"TradeCreateOffer": [
					{"event": "InventoryChangeEvent", "data": {"uid": "walkingstick", "q": 0}},
					{"event": "UpdateTradeEvent", "data": {"index": 0, "creation": 1797187200947, "incoming": 0, "hasSold": false,
						"data": {"type": "offer", "userName": "Tester", "userId": "player1", "uid": "walkingstick", "gold": 45, "gems": 0, "quality": 0, "quantity": 2}}}]
				""";
			using (Play play = new Play(Trader(), Replies(posted)))
			{
				// Picking an item starts from the empty slot's itemContentButton. Inventory cards
				// there are named by screen and uid.
				play.Do("click tradeHouse", "wait 1", "click myStuffButton", "wait 1", "click itemContentButton", "wait 1",
					"click InventoryItemCardControl_TradeOffer_walkingstick/selectionButton", "wait 1");
				// Two walking sticks are held: five asked for become two.
				play.Do("type quantityInput 5", "type priceInput 45");
				string screen = play.Screen();
				Assert.Contains("TradeDetailControl/quantityInput: [input] 2", screen);
				Assert.Contains("TradeDetailControl/priceInput: [input] 45", screen);

				play.Do("click TradeDetailControl/createButton", "wait 1");
				JsonObject sent = play.Sent("TradeCreateOffer");
				// trade is the slot index, 0 being the first free slot.
				Assert.Equal(0, (int)sent["trade"]);
				Assert.Equal(2, (int)sent["itemQuantity"]);
				Assert.Equal("walkingstick", (string)sent["itemUid"]);
				Assert.Equal(0, (int)sent["itemQuality"]);
				Assert.Equal(45, (int)sent["gold"]);
				Assert.Equal(0, (int)sent["gems"]);
				screen = play.Screen();
				Assert.Contains("slotsContent/slot0/buttonText: Walking stick x2", screen);
				Assert.Contains("TradeDetailControl/cancelButton: [button]", screen);
				// The InventoryChangeEvent drops the walking sticks to 0. The sample's three held
				// items thus become one of 20.
				Assert.Contains("inventoryHudControl/countText: 1/20", screen);
			}
		}

		[Fact]
		public void PostingARequestCapsTheQuantityAndThePriceToTheGoldAndSendsTheQuality()
		{
			string posted = """
				"TradeCreateRequest": [
					{"event": "GoldChangeEvent", "data": {"gold": 0, "tGold": 0}},
					{"event": "UpdateTradeEvent", "data": {"index": 0, "creation": 1797187200947, "incoming": 0, "hasSold": false,
						"data": {"type": "request", "userName": "Tester", "userId": "player1", "uid": "walkingstick", "gold": 150, "gems": 0, "quality": 2, "quantity": 10}}}]
				""";
			using (Play play = new Play(Trader(), Replies(posted)))
			{
				// The detail panel's requestButton switches the new trade to a request before an
				// item is picked. In that list the walking stick is card 9.
				play.Do("click tradeHouse", "wait 1", "click myStuffButton", "wait 1", "click TradeDetailControl/requestButton",
					"click itemContentButton", "wait 1");
				Assert.Contains("InventoryItemCardControl[9]/itemName: Walking Stick", play.Screen());
				play.Do("click InventoryItemCardControl[9]/selectionButton", "wait 1");
				// At most ten items a trade; 1,500 gold buys ten at 150 at most.
				play.Do("type qualitySlider 2", "type quantityInput 15", "type priceInput 600");
				string screen = play.Screen();
				Assert.Contains("TradeDetailControl/quantityInput: [input] 10", screen);
				// The price is per item: ten at 150 is 1,500 gold, all that is held, so 600 is
				// lowered to 150. The reply's gold of 0 reflects this.
				Assert.Contains("TradeDetailControl/priceInput: [input] 150", screen);

				play.Do("click TradeDetailControl/createButton", "wait 1");
				JsonObject sent = play.Sent("TradeCreateRequest");
				Assert.Equal(0, (int)sent["trade"]);
				Assert.Equal(10, (int)sent["itemQuantity"]);
				Assert.Equal("walkingstick", (string)sent["itemUid"]);
				// The slider's value goes as MiniJSON writes a whole float.
				Assert.Equal("2", sent["itemQuality"].ToJsonString());
				Assert.Equal(150, (int)sent["gold"]);
				Assert.Equal(0, (int)sent["gems"]);
				screen = play.Screen();
				Assert.Contains("slotsContent/slot0/buttonText: Walking stick x10", screen);
				// The quality of 2 sent is shown as great over the slider once the slot fills.
				Assert.Contains("TradeDetailControl/qualityTextOverSlider: great", screen);
			}
		}

		[Fact]
		public void CancellingMyTradeAsksThenEmptiesTheSlot()
		{
			string cancelled = """
				"TradeCancel": [
					{"event": "InventoryChangeEvent", "data": {"uid": "knife", "q": 1}},
					{"event": "UpdateTradeEvent", "data": {"index": 0, "creation": 0, "incoming": 0, "hasSold": false,
						"data": {"type": "", "userName": "", "userId": "", "uid": "", "gold": 0, "gems": 0, "quality": 0, "quantity": 0}}}]
				""";
			using (Play play = new Play(KnifeOfferer(), Replies(cancelled)))
			{
				// Slot 0 holds KnifeOfferer's knife offer, so the detail panel offers
				// cancelButton.
				play.Do("click tradeHouse", "wait 1", "click myStuffButton", "wait 1", "click slot0", "wait 1",
					"click TradeDetailControl/cancelButton", "wait 1");
				string screen = play.Screen();
				Assert.Contains("ConfirmPopupControl/middleText: cancel the trade?", screen);
				// Refused: nothing is sent and the trade stays.
				play.Do("click ConfirmPopupControl/cancelButton", "wait 1");
				Assert.Empty(play.Commands("TradeCancel"));
				Assert.Contains("slotsContent/slot0/buttonText: Knife x1", play.Screen());

				// Confirming sends only the slot index.
				play.Do("click TradeDetailControl/cancelButton", "wait 1", "click ConfirmPopupControl/confirmButton", "wait 1");
				Assert.Equal(0, (int)play.Sent("TradeCancel")["trade"]);
				screen = play.Screen();
				// An UpdateTradeEvent with empty data clears the slot. The knife comes back with q
				// 1, so the count goes from 2 to 3 of 20.
				Assert.Contains("slotsContent/slot0/buttonText: empty", screen);
				Assert.Contains("TradeDetailControl/addItem: tap to trade", screen);
				Assert.Contains("inventoryHudControl/countText: 3/20", screen);
			}
		}

		/// <summary>
		/// The market's answer for the knife: three offered at 40 gold.
		/// </summary>
		const string KNIFE_PRICE = """
			"GetTradeItem": [{"event": "GetTradeItemEvent", "data": {"item":
				{"itemUid": "knife", "quality": 0, "gold": 40, "gems": 0, "count": 3}}}]
			""";

		[Fact]
		public void AKnifeMissingForACraftShowsItsMarketPrice()
		{
			JsonObject player = Play.SamplePlayer();
			// A short sword needs six iron and a knife; neither is held.
			player["user"]["inventory"][1]["q"] = 0;
			player["user"]["inventory"].AsArray().Add(JsonNode.Parse("""{"uid": "shortsword", "q": 0, "canCraft": true, "level": 5, "crafted": 0, "price": 90}"""));
			player["user"]["resources"].AsArray().Add(JsonNode.Parse("""{"uid": "iron", "stored": 0}"""));
			// A shop that works metal.
			player["user"]["modifier"]["iron_capacity"] = 20;
			player["user"]["modifier"]["metalworking"] = 30;
			player["user"]["modifier"]["metalworking_capacity"] = 30;
			using (Play play = new Play(player, Replies(KNIFE_PRICE)))
			{
				// Crafting slot 0 opens the craft list, where the short sword card shows its
				// missing components. The knife is the second of them.
				play.Do("click CraftingSlotControl0", "wait 1", "click InventoryItemCardControl_Craft_shortsword/selectionButton", "wait 1");
				Assert.Contains("MissingComponentControl[2]/componentName: Knife", play.Screen());
				// The trade button looks up the single missing item as an offer of quality 0. The
				// confirmation is then filled from KNIFE_PRICE.
				play.Do("click MissingComponentControl[2]/tradeButton", "wait 1");
				JsonObject sent = play.Sent("GetTradeItem");
				Assert.Equal("knife", (string)sent["itemUid"]);
				Assert.Equal(0, (int)sent["itemQuality"]);
				Assert.Equal("offer", (string)sent["tradeType"]);
				string screen = play.Screen();
				Assert.Contains("TradeConfirmation/itemName: Knife", screen);
				Assert.Contains("TradeConfirmation/tradeQuantityLeft: x3", screen);
				Assert.Contains("TradeConfirmation/goldButton/buttonText: 40", screen);
			}
		}

		[Fact]
		public void HoldingABulkOrdersKnifeShowsItsMarketPrice()
		{
			JsonObject player = Play.SamplePlayer();
			// This sets an active bulk order whose second objective is two knives.
			player["user"]["bulk"] = JsonNode.Parse("""
				{"uid": "bulk_sticks", "state": 2, "start": 0, "end": 0, "item1": false, "item2": false, "item3": false, "secondsEndsIn": 3000}
				""");
			using (Play play = new Play(player, Replies(KNIFE_PRICE)))
			{
				play.Do("click TavernButton", "wait 4", "click Bulk", "wait 2");
				Assert.Contains("BulkTavernObjectiveControl[2]/description: 2  Knife", play.Screen());
				// A long press on the objective, not a click, starts the same single-item lookup
				// as the crafting screen.
				play.Do("hold BulkTavernObjectiveControl[2]/tradeLongPress 1", "wait 1");
				JsonObject sent = play.Sent("GetTradeItem");
				Assert.Equal("knife", (string)sent["itemUid"]);
				Assert.Equal(0, (int)sent["itemQuality"]);
				Assert.Equal("offer", (string)sent["tradeType"]);
				string screen = play.Screen();
				// The confirmation here is named tradeConfirmationPrefab rather than
				// TradeConfirmation, so its screen paths differ from the other tests.
				Assert.Contains("tradeConfirmationPrefab/itemName: Knife", screen);
				Assert.Contains("tradeConfirmationPrefab/tradeQuantityLeft: x3", screen);
				Assert.Contains("tradeConfirmationPrefab/goldButton/buttonText: 40", screen);
			}
		}
	}
}
