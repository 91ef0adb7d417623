/*
 * Drives the workshop's customer and worker screens through scripted clicks and checks two things:
 * what the screen reads and which commands leave for the server. Each test builds a player
 * document with one of the four builders. It hands that document and a JSON of replies to Play;
 * each reply key names a command, and its array holds the events that answer it. The test then
 * runs Do steps. Screen lines read as a control path, a colon and the text, with [button], [input]
 * and [disabled] marks. Sent reads a sent command and Commands lists them, so tests assert on
 * both. The tests share no state beyond the two path prefixes.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Customers and workers: the talk with a visitor (selling, haggling, buying from a
	/// seller), the energy refill, the bulk order, and hiring, firing, the worker slots, the
	/// disciplines and the new-worker flag, each from the workshop as a player does them.
	/// </summary>
	public class CustomerTests
	{
		/// <summary>
		/// Path prefixes put before a control name, so that a check matches the visitor dialog's or
		/// the worker detail's control and not a same-named one elsewhere on the screen.
		/// </summary>
		const string DIALOG = "VisitorDialogControl/";
		const string DETAIL = "DetailWorkerControl/";

		/// <summary>
		/// A level-5 shop (haggling comes at level 3) visited by Garreth, who wants a walking stick
		/// (price 20, two in stock), and Willow, who sells a knife.
		/// </summary>
		static JsonObject Visited()
		{
			JsonObject player = Play.SamplePlayer();
			JsonNode user = player["user"];
			user["level"] = 5;
			// The second customer place is unlocked to go with Willow, whose index is 1; Garreth
			// takes index 0.
			user["customers"][1]["locked"] = false;
			// Replaces the sample's visitors outright: a buyer asking for a walking stick at
			// quality 0 and a seller offering a knife, each with its own seed.
			user["visitors"] = JsonNode.Parse("[{\"index\": 0, \"locked\": false, \"uid\": \"garreth\", \"type\": \"buyer\", \"level\": 1, \"reqUid\": \"walkingstick\", \"reqQual\": 0, \"seed\": 1},"
				+ " {\"index\": 1, \"locked\": false, \"uid\": \"willow\", \"type\": \"seller\", \"level\": 1, \"reqUid\": \"knife\", \"reqQual\": 0, \"seed\": 2}]");
			return player;
		}

		/// <summary>
		/// A level-5 shop whose bulk order (three walking sticks, two knives, two leather caps) is
		/// in the given state.
		/// </summary>
		static JsonObject WithBulk(int state, bool item1, bool item2)
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["level"] = 5;
			// The state number and the two flags are spliced into the JSON text, and item3 is
			// always false, so the leather caps are never delivered at the start. The tests use
			// state 1 for an order still to accept, which the VisitorBulk reply moves to 2. They
			// use state 2 for an order being delivered.
			player["user"]["bulk"] = JsonNode.Parse("{\"uid\": \"bulk_sticks\", \"state\": " + state + ", \"start\": 0, \"end\": 0, \"item1\": " + (item1 ? "true" : "false")
				+ ", \"item2\": " + (item2 ? "true" : "false") + ", \"item3\": false, \"secondsEndsIn\": 3600}");
			return player;
		}

		/// <summary>
		/// A level-5 shop where the blacksmith can be hired, the carpenter in slot 0, slot 1 free
		/// and slot 2 locked.
		/// </summary>
		static JsonObject Hiring()
		{
			JsonObject player = Play.SamplePlayer();
			JsonNode user = player["user"];
			user["level"] = 5;
			// The workers list names who may be hired; tests that need a third candidate append
			// the tailor to it.
			user["modifier"]["workers"] = JsonNode.Parse("[\"carpenter\", \"blacksmith\"]");
			user["modifier"]["blacksmith_max_level"] = 10;
			// Three employee slots: the carpenter fills slot 0, slot 1 has no uid and so is free,
			// and slot 2 is locked. The workers list therefore counts one worker in two open
			// slots.
			user["employees"] = JsonNode.Parse("[{\"index\": 0, \"uid\": \"carpenter\", \"locked\": false}, {\"index\": 1, \"locked\": false}, {\"index\": 2, \"locked\": true}]");
			return player;
		}

		/// <summary>
		/// A level-5 shop whose carpenter is at level 2 with the given free skill points and woodworking
		/// (of a capacity of 10).
		/// </summary>
		static JsonObject LevelledCarpenter(int free, int woodworking)
		{
			JsonObject player = Play.SamplePlayer();
			JsonNode user = player["user"];
			user["level"] = 5;
			// The modifier's woodworking is kept equal to the worker's, as the UpdateModifierEvent
			// replies do too: 5 then 7 after spending, 7 then 5 after a reset.
			user["modifier"]["woodworking"] = woodworking;
			user["modifier"]["woodworking_capacity"] = 10;
			// Replaces the first worker; free holds the unspent skill points, and the tests show
			// the level-up bubble while it is above 0 and not at 0.
			user["workers"][0] = JsonNode.Parse("{\"uid\": \"carpenter\", \"level\": 2, \"xp\": 110, \"free\": " + free + ", \"woodworking\": " + woodworking + ", \"craftsmanship\": 1}");
			return player;
		}

		/// <summary>
		/// Fails on the first expected line the screen lacks, quoting the whole screen so the
		/// failure shows what was there instead.
		/// </summary>
		static void Shows(Play play, params string[] lines)
		{
			// The screen is read once, so all the lines are checked against the same moment.
			string screen = play.Screen();
			foreach (string line in lines)
				Assert.True(screen.Contains(line), "the screen shows " + line + "\n" + screen);
		}

		/// <summary>
		/// Asserts a text is absent anywhere on the screen; a bare control name such as
		/// VisitorDialogControl checks that the whole panel is closed.
		/// </summary>
		static void ShowsNo(Play play, string text)
		{
			string screen = play.Screen();
			Assert.False(screen.Contains(text), "the screen shows no " + text + "\n" + screen);
		}

		// Sell to / haggle with a visitor

		[Fact]
		public void SellingToABuyerAfterASurchargeSendsBothDialogsAndShowsTheGold()
		{
			// The VisitorDialog reply raises the gold from the sale, changes the walking stick's
			// stock and sold count, and makes visitor 0 leave.
			string replies = "{\"VisitorDialog\": [{\"event\": \"GoldChangeEvent\", \"data\": {\"gold\": 1530, \"tGold\": 1530}},"
				+ " {\"event\": \"InventoryChangeEvent\", \"data\": {\"uid\": \"walkingstick\", \"q\": 1, \"soldCount\": 1}},"
				+ " {\"event\": \"VisitorLeaveEvent\", \"data\": {\"index\": 0}}]}";
			using (Play play = new Play(Visited(), replies))
			{
				play.Do("click Visitor_garreth", "wait 1");
				Shows(play, DIALOG + "visitorName: garreth", DIALOG + "priceText: 20", DIALOG + "stockText: 2");
				// a surcharge of half the price
				play.Do("click surchargeButton/longPress", "wait 0.5");
				// 20 plus half is 30; once a surcharge is made its button is disabled, so the talk
				// allows one surcharge.
				Shows(play, DIALOG + "priceText: 30", DIALOG + "surchargeButton/button: [button] [disabled]");

				// The surcharge and the sale leave together as one VisitorDialog command when the
				// sale is made, and the reply's events then update the HUD.
				play.Do("click sellButton", "wait 3");
				JsonObject sent = play.Sent("VisitorDialog");
				Assert.Equal(0, (int)sent["visitor"]);
				// The dialogs list keeps the player's steps in the order they were taken, each as
				// a plain string.
				Assert.Equal("[\"surcharge\",\"sell\"]", sent["dialogs"].ToJsonString());
				ShowsNo(play, "VisitorDialogControl");
				// The gold reads 1,530 from the reply, written with a thousands separator; the
				// inventory count follows the InventoryChangeEvent.
				Shows(play, "PlayerHudControl/textGold: 1,530", "inventoryHudControl/countText: 2/20");
			}
		}

		[Fact]
		public void ADiscountRulesOutASurchargeASuggestionChangesTheRequestARefuseEndsTheTalk()
		{
			// The only reply is the leave event, as a refusal brings in no gold or stock.
			string replies = "{\"VisitorDialog\": [{\"event\": \"VisitorLeaveEvent\", \"data\": {\"index\": 0}}]}";
			using (Play play = new Play(Visited(), replies))
			{
				// a discount of half the price
				play.Do("click Visitor_garreth", "wait 1", "click discountButton/longPress", "wait 0.5");
				// 20 less half is 10, and the discount also disables the surcharge, so the two
				// rule each other out within a talk.
				Shows(play, DIALOG + "priceText: 10", DIALOG + "surchargeButton/button: [button] [disabled]");

				// The suggestion opens the inventory picker; picking the knife card closes it and
				// makes the knife the new request.
				play.Do("click suggestButton/longPress", "wait 1");
				play.Do("click InventoryItemCardControl_Visitor_knife/selectionButton", "wait 1");
				ShowsNo(play, "InventoryControl");
				// the knife (30, one in stock), still discounted
				Shows(play, DIALOG + "priceText: 15", DIALOG + "stockText: 1");

				play.Do("click refuseButton", "wait 1");
				JsonObject sent = play.Sent("VisitorDialog");
				Assert.Equal(0, (int)sent["visitor"]);
				// A suggestion is sent as an object carrying the picked uid and its quality, among
				// the plain-string steps.
				Assert.Equal("[\"discount\",{\"suggest\":\"knife\",\"quality\":0},\"refuse\"]", sent["dialogs"].ToJsonString());
				ShowsNo(play, "VisitorDialogControl");
			}
		}

		[Fact]
		public void ALongPressOnBargainIsNoBargainTwoTapsAreThenTheKnifeIsBought()
		{
			// Buying takes gold: the reply's 1,492 is 8 below 1,500, and the knife is added to the
			// stock.
			string replies = "{\"VisitorDialog\": [{\"event\": \"GoldChangeEvent\", \"data\": {\"gold\": 1492, \"tGold\": 1500}},"
				+ " {\"event\": \"InventoryChangeEvent\", \"data\": {\"uid\": \"knife\", \"q\": 2}},"
				+ " {\"event\": \"VisitorLeaveEvent\", \"data\": {\"index\": 1}}]}";
			using (Play play = new Play(Visited(), replies))
			{
				play.Do("click Visitor_willow", "wait 1");
				// For a seller the sell button reads buy, and the asking price is the knife's 30
				// at half.
				Shows(play, DIALOG + "visitorName: willow", DIALOG + "priceText: 15", DIALOG + "sellButton/buttonText: buy");

				// A one-second hold on the long-press control leaves the price at 15 and the bar
				// at 0%, so a hold does not count as a bargain.
				play.Do("hold bargainButton/longPress 1", "wait 0.5");
				Shows(play, DIALOG + "priceText: 15", "bargainButton/percentageBarControl/percentageText: 0%");

				// Two short taps, each followed by a pause, make two bargains.
				play.Do("click bargainButton/longPress", "wait 0.3", "click bargainButton/longPress", "wait 0.3");
				// knife 30 at half price, less a quarter twice: 15, 11, 8
				Shows(play, DIALOG + "priceText: 8");

				play.Do("click sellButton", "wait 3");
				JsonObject sent = play.Sent("VisitorDialog");
				Assert.Equal(1, (int)sent["visitor"]);
				// The hold sends nothing: only the two taps and the purchase appear, and the
				// purchase goes as buy.
				Assert.Equal("[\"bargain\",\"bargain\",\"buy\"]", sent["dialogs"].ToJsonString());
				ShowsNo(play, "VisitorDialogControl");
				Shows(play, "PlayerHudControl/textGold: 1,492", "inventoryHudControl/countText: 4/20");
			}
		}

		[Fact]
		public void WithoutEnergyOnlyTheComplimentIsOpenAndItsEnergyOpensTheSale()
		{
			JsonObject player = Visited();
			player["user"]["energy"] = 0;
			// No replies are given, so the test checks the command sent and not the screen after
			// it.
			using (Play play = new Play(player))
			{
				play.Do("click Visitor_garreth", "wait 1");
				// The newline after [button] pins the end of the line, so the compliment button
				// counts as open only when no [disabled] mark follows.
				Shows(play, DIALOG + "sellButton: [button] [disabled]", DIALOG + "surchargeButton/button: [button] [disabled]",
					DIALOG + "discountButton/button: [button] [disabled]", DIALOG + "complimentButton/button: [button]\n");

				play.Do("click complimentButton/longPress", "wait 0.5");
				// The compliment's energy opens the sale, and the compliment itself is disabled
				// after its one use.
				Shows(play, DIALOG + "sellButton: [button]\n", DIALOG + "complimentButton/button: [button] [disabled]");
				play.Do("click sellButton", "wait 1");
				Assert.Equal("[\"compliment\",\"sell\"]", play.Sent("VisitorDialog")["dialogs"].ToJsonString());
			}
		}

		[Fact]
		public void ASellerAskingMoreThanTheGoldCannotBeBoughtFrom()
		{
			JsonObject player = Visited();
			// Five gold is below Willow's price of 15, so buy is disabled while bargaining, which
			// could lower the price, stays open.
			player["user"]["gold"] = 5;
			using (Play play = new Play(player))
			{
				play.Do("click Visitor_willow", "wait 1");
				Shows(play, DIALOG + "priceText: 15", DIALOG + "sellButton: [button] [disabled]", DIALOG + "bargainButton/button: [button]\n");
			}
		}

		// Refill energy

		[Fact]
		public void RefillingEnergyPaysTheGemsOfTheMissingEnergy()
		{
			JsonObject player = Play.SamplePlayer();
			// Energy 60 leaves 40 to refill up to the 100 the reply sets.
			player["user"]["energy"] = 60;
			string replies = "{\"RefillEnergy\": [{\"event\": \"GemsChangeEvent\", \"data\": {\"gems\": 46}}, {\"event\": \"EnergyChangeEvent\", \"data\": {\"energy\": 100}}]}";
			using (Play play = new Play(player, replies))
			{
				play.Do("click PlayerHudControl/buttonEnergy", "wait 1");
				// 40 missing energy at 0.1 gem each
				Shows(play, "EnergyRefillControl/gemsButton/buttonText: 4");
				// The gems button is followed by a confirm before the command is checked.
				play.Do("click EnergyRefillControl/gemsButton", "wait 0.5", "click EnergyRefillControl/confirmControl/confirmButton", "wait 1");

				// gemsPrediction carries the 4 gems the player saw on the button.
				Assert.Equal(4, (int)play.Sent("RefillEnergy")["gemsPrediction"]);
				ShowsNo(play, "EnergyRefillControl");
				Shows(play, "PlayerHudControl/textGems: 46");
			}
		}

		[Fact]
		public void ARefillDearerThanTheGemsOpensTheMissingGemsPopup()
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["energy"] = 60;
			// 3 gems are below the refill's 4, so the missing-gems popup opens and no RefillEnergy
			// is sent.
			player["user"]["gems"] = 3;
			using (Play play = new Play(player))
			{
				play.Do("click PlayerHudControl/buttonEnergy", "wait 1", "click EnergyRefillControl/gemsButton", "wait 1");
				Shows(play, "MissingGemsControl");
				Assert.Empty(play.Commands("RefillEnergy"));
			}
		}

		// Bulk order

		[Fact]
		public void AcceptingABulkOrderShowsItsRewardsThenSendsVisitorBulk()
		{
			// The reply moves the order from state 1 to 2 and keeps all three requirements
			// undelivered.
			string replies = "{\"VisitorBulk\": [{\"event\": \"UpdateBulkEvent\", \"data\": {\"uid\": \"bulk_sticks\", \"state\": 2, \"item1\": false, \"item2\": false, \"item3\": false, \"secondsEndsIn\": 3600}}]}";
			using (Play play = new Play(WithBulk(1, false, false), replies))
			{
				play.Do("click Bulk", "wait 1");
				// bulk_sticks: 500 gold, 5 gems, a chest; 3 walking sticks, 2 knives, 2 leather caps
				Shows(play, "BulkVisitorControl/reward1/qty: 500", "BulkVisitorControl/reward2/qty: 5", "BulkVisitorControl/objective1/qty: 3");
				play.Do("click BulkVisitorControl/okButton", "wait 1");

				// The result is not read here; the test relies on the call for VisitorBulk having
				// gone out.
				play.Sent("VisitorBulk");
				ShowsNo(play, "BulkControl");
			}
		}

		[Fact]
		public void PostponingABulkOrderSendsCompleteBulkWithRetry()
		{
			// No replies are given: the later button sends CompleteBulk with retry true instead of
			// accepting, and the panel closes.
			using (Play play = new Play(WithBulk(1, false, false)))
			{
				play.Do("click Bulk", "wait 1", "click BulkVisitorControl/laterButton", "wait 1");
				Assert.True((bool)play.Sent("CompleteBulk")["retry"]);
				Assert.Empty(play.Commands("VisitorBulk"));
				ShowsNo(play, "BulkControl");
			}
		}

		[Fact]
		public void DeliveringTheLastRequirementOfABulkOrderThenCollectingIt()
		{
			// State 2 with the first two requirements delivered leaves only the leather caps; the
			// added inventory entry holds the two caps the order asks for.
			JsonObject player = WithBulk(2, true, true);
			player["user"]["inventory"].AsArray().Add(JsonNode.Parse("{\"uid\": \"leathercap\", \"q\": 2, \"canCraft\": true, \"level\": 1, \"crafted\": 2, \"price\": 40}"));
			// FulfillBulk empties the cap stock, marks item3 and moves the order to state 3.
			// CompleteBulk then pays the gold and resets the order to an empty uid at state 0.
			string replies = "{\"FulfillBulk\": [{\"event\": \"InventoryChangeEvent\", \"data\": {\"uid\": \"leathercap\", \"q\": 0}}, {\"event\": \"UpdateBulkEvent\", \"data\": {\"item3\": true, \"state\": 3}}],"
				+ " \"CompleteBulk\": [{\"event\": \"GoldChangeEvent\", \"data\": {\"gold\": 2000, \"tGold\": 2000}},"
				+ " {\"event\": \"UpdateBulkEvent\", \"data\": {\"uid\": \"\", \"state\": 0, \"item1\": false, \"item2\": false, \"item3\": false}}]}";
			using (Play play = new Play(player, replies))
			{
				// Delivery is made from the tavern, where the Bulk entry lists the requirements.
				play.Do("click TavernButton", "wait 3", "click Bulk", "wait 1");
				Shows(play, "BulkTavernObjectiveControl[3]/description: 2  Leather Cap");
				play.Do("click \"objectivesContent/BulkTavernObjectiveControl[3]/deliverButton\"", "wait 1");
				// index 3 goes with item3, so requirement indexes count from 1, as the screen's
				// [3] does.
				Assert.Equal(3, (int)play.Sent("FulfillBulk")["index"]);

				// At state 3 the bulk panel's collect button is open.
				Shows(play, "BulkControl/collectButton: [button]");
				play.Do("click BulkControl/collectButton", "wait 3");
				// Collecting sends CompleteBulk with retry false, the opposite of postponing.
				Assert.False((bool)play.Sent("CompleteBulk")["retry"]);
				ShowsNo(play, "BulkControl");
				Shows(play, "PlayerHudControl/textGold: 2,000");
			}
		}

		[Fact]
		public void ARequirementShortOfStockCannotBeDelivered()
		{
			// three walking sticks asked, two in stock
			using (Play play = new Play(WithBulk(2, false, false)))
			{
				play.Do("click TavernButton", "wait 3", "click Bulk", "wait 1");
				// The unindexed path is the first objective, the three walking sticks.
				Shows(play, "objectivesContent/BulkTavernObjectiveControl/deliverButton: [button] [disabled]");
			}
		}

		// Hire a worker; a new worker marked seen

		[Fact]
		public void HiringTheBlacksmithPaysItsGoldAndFillsTheFreeSlot()
		{
			// The reply's 1,000 is the blacksmith's 500 below 1,500, and the EmployeeUpdateEvent
			// puts the blacksmith in free slot 1.
			string replies = "{\"HireWorker\": [{\"event\": \"GoldChangeEvent\", \"data\": {\"gold\": 1000, \"tGold\": 1500}},"
				+ " {\"event\": \"EmployeeUpdateEvent\", \"data\": {\"index\": 1, \"uid\": \"blacksmith\", \"locked\": false}}]}";
			using (Play play = new Play(Hiring(), replies))
			{
				play.Do("click NavigationControl/workers", "wait 1");
				// 1 / 2 counts the carpenter against the two unlocked slots; the card shows the
				// 500-gold fee.
				Shows(play, "CardsListHalfControl/infoTextCount: 1 / 2", "blacksmithCardControl/goldText: 500");
				// The hire button's name carries the worker's uid, and the hire goes through a
				// gold pay popup.
				play.Do("click blacksmithCardControl/selectionButton", "wait 1", "click blacksmithHireButton", "wait 1");
				play.Do("click PayGoldPopupControl/goldButton", "wait 3");

				Assert.Equal("blacksmith", (string)play.Sent("HireWorker")["worker"]);
				// On the open detail, once the worker is employed the hire button is disabled and
				// the fire button opens.
				Shows(play, DETAIL + "blacksmithHireButton: [button] [disabled]", DETAIL + "fireButton: [button]\n", "PlayerHudControl/textGold: 1,000");
				play.Do("click DetailWorkerControl/exitButton", "wait 1");
				// Back on the list, both unlocked slots are filled.
				Shows(play, "CardsListHalfControl/infoTextCount: 2 / 2");
			}
		}

		[Fact]
		public void AWorkerDearerThanTheGoldCannotBePaid()
		{
			JsonObject player = Hiring();
			// 100 gold is below the tailor's 1,500.
			player["user"]["gold"] = 100;
			player["user"]["modifier"]["workers"].AsArray().Add("tailor");
			using (Play play = new Play(player))
			{
				// The tailor's pay, 1,500, reads the same on the card and on the hire button.
				play.Do("click NavigationControl/workers", "wait 1");
				// Amounts of a thousand and up are shortened, so 1,500 shows as 1.5K, while the
				// blacksmith's 500 shows in full.
				Shows(play, "tailorCardControl/goldText: 1.5K");
				play.Do("click tailorCardControl/selectionButton", "wait 1");
				Shows(play, DETAIL + "tailorHireButton/buttonText: 1.5K");
				play.Do("click tailorHireButton", "wait 1");
				Shows(play, "PayGoldPopupControl/goldButton: [button] [disabled]");
				Assert.Empty(play.Commands("HireWorker"));
			}
		}

		[Fact]
		public void HiringWithoutAFreeSlotOffersTheNextSlotFirst()
		{
			// Slot 1 goes to the tailor, so with slot 2 locked there is no free slot for the
			// blacksmith.
			JsonObject player = Hiring();
			player["user"]["modifier"]["workers"].AsArray().Add("tailor");
			player["user"]["employees"][1]["uid"] = "tailor";
			string replies = "{\"UnlockNextSlot\": [{\"event\": \"GoldChangeEvent\", \"data\": {\"gold\": 700, \"tGold\": 1500}},"
				+ " {\"event\": \"UnlockNextSlotEvent\", \"data\": {\"index\": 2, \"kind\": \"employees\"}}]}";
			using (Play play = new Play(player, replies))
			{
				// Hiring with no free slot opens the slot-unlock popup instead of the gold pay
				// popup.
				play.Do("click NavigationControl/workers", "wait 1", "click blacksmithCardControl/selectionButton", "wait 1", "click blacksmithHireButton", "wait 1");
				// slot 2: 800 gold or 15 gems
				Shows(play, "PaySlotUnlockControl/goldButton/buttonText: 800", "PaySlotUnlockControl/gemsButton/buttonText: 15");
				play.Do("click PaySlotUnlockControl/goldButton", "wait 1");

				JsonObject sent = play.Sent("UnlockNextSlot");
				// A gold payment sends useGems false with a gem prediction of 0; kind tells which
				// slot list grows.
				Assert.False((bool)sent["useGems"]);
				Assert.Equal(0, (int)sent["gemsPrediction"]);
				Assert.Equal("employees", (string)sent["kind"]);
				// The unlock does not hire. The blacksmith needs a second press of hire, which
				// then offers the gold pay popup with its button open.
				Assert.Empty(play.Commands("HireWorker"));
				play.Do("click blacksmithHireButton", "wait 1");
				Shows(play, "PayGoldPopupControl/goldButton: [button]");
			}
		}

		[Fact]
		public void OpeningANewWorkerMarksItSeen()
		{
			using (Play play = new Play(Hiring()))
			{
				play.Do("click NavigationControl/workers", "wait 1");
				// The New! mark shows on a hireable worker not yet opened.
				Shows(play, "blacksmithCardControl/notificationText: New!");
				play.Do("click blacksmithCardControl/selectionButton", "wait 1");

				// Opening the detail sends SetFlag with value true.
				JsonObject sent = play.Sent("SetFlag");
				// the blacksmith's flag
				Assert.Equal(2, (int)sent["flag"]);
				Assert.True((bool)sent["value"]);
				play.Do("click DetailWorkerControl/exitButton", "wait 1");
				// Back on the list, the mark is gone.
				ShowsNo(play, "blacksmithCardControl/notificationText");
			}
		}

		// Fire a worker

		[Fact]
		public void FiringTheCarpenterFreesItsSlot()
		{
			// The reply clears slot 0's uid and leaves the slot unlocked.
			string replies = "{\"FireEmployee\": [{\"event\": \"EmployeeUpdateEvent\", \"data\": {\"index\": 0, \"uid\": \"\", \"locked\": false}}]}";
			using (Play play = new Play(Hiring(), replies))
			{
				play.Do("click NavigationControl/workers", "wait 1", "click carpenterCardControl/selectionButton", "wait 1", "click DetailWorkerControl/fireButton", "wait 1");
				// The fire confirm names the worker by uid.
				Shows(play, "ConfirmPopupControl/topText: fire carpenter ?");
				play.Do("click ConfirmPopupControl/confirmButton", "wait 1");

				Assert.Equal("carpenter", (string)play.Sent("FireEmployee")["worker"]);
				// After firing, the open detail reverses: hire is open and fire is disabled.
				Shows(play, DETAIL + "carpenterHireButton: [button]\n", DETAIL + "fireButton: [button] [disabled]");
				play.Do("click DetailWorkerControl/exitButton", "wait 1");
				// 0 / 2: the slot stays unlocked but is empty.
				Shows(play, "CardsListHalfControl/infoTextCount: 0 / 2");
			}
		}

		// Unlock a worker slot

		[Fact]
		public void UnlockingAWorkerSlotWithGemsSendsTheGemsShown()
		{
			// The reply lowers the gems to 35 and opens slot 2.
			string replies = "{\"UnlockNextSlot\": [{\"event\": \"GemsChangeEvent\", \"data\": {\"gems\": 35}},"
				+ " {\"event\": \"UnlockNextSlotEvent\", \"data\": {\"index\": 2, \"kind\": \"employees\"}}]}";
			using (Play play = new Play(Hiring(), replies))
			{
				play.Do("click NavigationControl/workers", "wait 1");
				// The slot card shows the next slot's gold price of 800, and the popup offers 15
				// gems as the other way to pay.
				Shows(play, "WorkerSlotCard/goldText: 800");
				// Paying with gems goes through a confirm, while the gold payment in the earlier
				// test did not.
				play.Do("click WorkerSlotCard/selectionButton", "wait 1", "click PaySlotUnlockControl/gemsButton", "wait 1", "click confirmControl/confirmButton", "wait 1");

				JsonObject sent = play.Sent("UnlockNextSlot");
				Assert.True((bool)sent["useGems"]);
				Assert.Equal(15, (int)sent["gemsPrediction"]);
				Assert.Equal("employees", (string)sent["kind"]);
				// 1 / 3 is the carpenter against three unlocked slots; with no locked slot left,
				// the slot card goes.
				Shows(play, "CardsListHalfControl/infoTextCount: 1 / 3", "PlayerHudControl/textGems: 35");
				ShowsNo(play, "WorkerSlotCard");
			}
		}

		[Fact]
		public void AWorkerSlotDearerThanGoldAndGemsIsNotUnlocked()
		{
			JsonObject player = Hiring();
			// 100 gold and 5 gems fall short of the 800 and 15 the slot asks.
			player["user"]["gold"] = 100;
			player["user"]["gems"] = 5;
			using (Play play = new Play(player))
			{
				play.Do("click NavigationControl/workers", "wait 1", "click WorkerSlotCard/selectionButton", "wait 1");
				// The gold button is disabled, while the gems button can still be pressed and
				// leads to the missing-gems popup.
				Shows(play, "PaySlotUnlockControl/goldButton: [button] [disabled]");
				play.Do("click PaySlotUnlockControl/gemsButton", "wait 1");
				Shows(play, "MissingGemsControl");
				Assert.Empty(play.Commands("UnlockNextSlot"));
			}
		}

		// Disciplines

		[Fact]
		public void TheLevelUpBubbleLeadsToTheDisciplinesAndGoesOnceThePointsAreSpent()
		{
			// The reply brings the carpenter back with no free points and woodworking 7, and sets
			// the modifier to match.
			string replies = "{\"SetWorkerDisciplines\": [{\"event\": \"WorkerLevelUpEvent\", \"data\": {\"worker\": {\"uid\": \"carpenter\", \"level\": 2, \"xp\": 110, \"free\": 0, \"woodworking\": 7, \"craftsmanship\": 1}}},"
				+ " {\"event\": \"UpdateModifierEvent\", \"data\": {\"woodworking\": 7}}]}";
			using (Play play = new Play(LevelledCarpenter(2, 5), replies))
			{
				// With 2 free points the level-up bubble shows on the workshop without any click.
				Shows(play, "WorkerLevelUpControl/contextButton: [button]");
				play.Do("click WorkerLevelUpControl/contextButton", "wait 1");
				Shows(play, "disciplinesSelectors/skillsPts: 2");
				// A discipline's tooltip shows beside it and the next press closes it.
				play.Do("click \"DetailWorkerDisciplineControl[2]/tooltipButton\"", "wait 0.5");
				Shows(play, "TooltipControl/tooltip: needed to craft wooden items like walking sticks. more points craft them faster, up to your workstations' limit.");
				play.Do("button 0", "wait 0.5");
				ShowsNo(play, "TooltipControl");
				// Each add spends one point, taking woodworking from 5 to 7 and the points from 2
				// to 0, within the capacity of 10.
				play.Do("click \"DetailWorkerDisciplineControl[2]/addButton\"", "click \"DetailWorkerDisciplineControl[2]/addButton\"", "wait 0.5");
				Shows(play, "disciplinesSelectors/skillsPts: 0");
				// The test reads the command only after leaving the detail.
				play.Do("click DetailWorkerControl/exitButton", "wait 1");

				JsonObject sent = play.Sent("SetWorkerDisciplines");
				Assert.Equal("carpenter", (string)sent["worker"]);
				Assert.Equal(7, (int)sent["disciplines"]["woodworking"]);
				// The bubble's removal is checked after a further wait.
				play.Do("wait 2");
				ShowsNo(play, "WorkerLevelUpControl");
			}
		}

		[Fact]
		public void ResettingTheDisciplinesWithGoldGivesThePointsBackAndTheBubble()
		{
			// The reset costs 250 gold (1,500 to 1,250) and returns the 2 points and woodworking
			// 5.
			string replies = "{\"ResetWorkerDisciplines\": [{\"event\": \"GoldChangeEvent\", \"data\": {\"gold\": 1250, \"tGold\": 1500}},"
				+ " {\"event\": \"WorkerLevelUpEvent\", \"data\": {\"worker\": {\"uid\": \"carpenter\", \"level\": 2, \"xp\": 110, \"free\": 2, \"woodworking\": 5, \"craftsmanship\": 1}}},"
				+ " {\"event\": \"UpdateModifierEvent\", \"data\": {\"woodworking\": 5}}]}";
			using (Play play = new Play(LevelledCarpenter(0, 7), replies))
			{
				// With no free points there is no bubble at the start.
				ShowsNo(play, "WorkerLevelUpControl");
				// Worker_carpenter opens the detail from the workshop; the reset then asks for
				// gold or gems, and gold is chosen here.
				play.Do("click Worker_carpenter", "wait 1", "click resetSkills", "wait 0.5", "click GoldOrGemsPopupControl/goldButton", "wait 2");

				JsonObject sent = play.Sent("ResetWorkerDisciplines");
				Assert.Equal("carpenter", (string)sent["worker"]);
				Assert.False((bool)sent["useGems"]);
				Shows(play, "disciplinesSelectors/skillsPts: 2", "PlayerHudControl/textGold: 1,250");
				play.Do("click DetailWorkerControl/exitButton", "wait 1");
				// Once the detail closes, the returned points bring the bubble back.
				Shows(play, "WorkerLevelUpControl/contextButton: [button]");
			}
		}
	}
}
