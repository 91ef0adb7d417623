using System.Globalization;
using System.Text.Json.Nodes;
using Bellanor;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The shop floor and the exit: furniture bought with gold or gems and placed,
	/// flipped, moved by drag, stored and placed again, upgraded, a bin collected, a resource
	/// refilled, the shop expanded. The sample shop: counter m1 at 27,17, wood bin m2 at 30,24,
	/// woodworking bench m3 (2x1) at 33,25, 1,500 gold, 50 gems, wood 12/20.
	/// </summary>
	public class ShopTests
	{
		/// <summary>
		/// The wood bin with a bin of that quantity (the bubble shows while it holds wood).
		/// </summary>
		static JsonObject PlayerWithBin(long quantity)
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["resources"][0]["bins"] = JsonNode.Parse("[{\"id\":\"m2\",\"quantity\":" + quantity + ",\"begin\":0,\"end\":60000,\"secondsNextIn\":30}]");
			return player;
		}

		/// <summary>
		/// The piece of furniture the floor shows under that name.
		/// </summary>
		static GameModule Piece(string name)
		{
			GameObject piece = UiHost.Find(name);
			return piece != null ? piece.GetComponent<GameModule>() : null;
		}

		/// <summary>
		/// The world point at the middle of the floor cell x, y: where a drag drops a piece on it.
		/// </summary>
		static string At(int x, int y)
		{
			Vector3 point = (x + 0.5f) * Floor.xUnitVector + (y + 0.5f) * Floor.yUnitVector;
			return point.x.ToString(CultureInfo.InvariantCulture) + " " + point.y.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The server's reply to the wardrobe installed at 26,19: the new piece m4.
		/// </summary>
		const string WARDROBE_INSTALLED = "{\"event\":\"InstallModuleEvent\",\"data\":{\"module\":{\"id\":\"m4\",\"family\":\"wardrobe\",\"level\":1,\"inLimbo\":false,\"x\":26,\"y\":19,\"o\":0}}}";

		static void AssertAt(int x, int y, GameModule piece)
		{
			Assert.Equal(x, piece.IsoPosition.x);
			Assert.Equal(y, piece.IsoPosition.y);
		}

		// The new wardrobe (5 gold, on its card as on its buy button) stands selected on the
		// free spot nearest the view's centre (26,19); a tap on the ground around the shop installs
		// it there.
		[Fact]
		public void FurnitureBoughtWithGoldIsInstalledWhereItStands()
		{
			string replies = "{\"InstallModule\":[{\"event\":\"GoldChangeEvent\",\"data\":{\"gold\":1495}}," + WARDROBE_INSTALLED + "]}";
			using (Play play = new Play(null, replies))
			{
				play.Do("click modules", "wait 1", "click Filter_storage", "wait 1");
				Assert.Contains("wardrobe1Card/goldText: 5\n", play.Screen());
				play.Do("click wardrobe1Card/selectionButton", "wait 1");
				Assert.Contains("DetailModuleControl/goldButton/buttonText: 5", play.Screen());
				play.Do("click DetailModuleControl/goldButton", "wait 1");
				AssertAt(26, 19, Piece("wardrobe01"));
				play.Do("click Grass", "wait 1");

				JsonObject sent = play.Sent("InstallModule");
				Assert.Equal("wardrobe", (string)sent["module"]);
				Assert.Equal(26, (int)sent["x"]);
				Assert.Equal(19, (int)sent["y"]);
				Assert.Equal(0, (int)sent["o"]);
				Assert.False((bool)sent["useGems"]);
				Assert.Equal(0, (int)sent["gemsPrediction"]);
				play.Do("wait 1");
				Assert.Contains("PlayerHudControl/textGold: 1,495", play.Screen());
				play.Do("click modules", "wait 1");
				Assert.Contains("CardsListControl/infoTextCount: 4", play.Screen());
			}
		}

		// With gems: the wardrobe's 5 gold make 1 gem (the gold curve: 0.01 a gold, rounded
		// up); the detail asks to confirm in place.
		[Fact]
		public void FurnitureBoughtWithGemsIsConfirmedThenInstalled()
		{
			string replies = "{\"InstallModule\":[{\"event\":\"GemsChangeEvent\",\"data\":{\"gems\":49}}," + WARDROBE_INSTALLED + "]}";
			using (Play play = new Play(null, replies))
			{
				play.Do("click modules", "wait 1", "click Filter_storage", "wait 1", "click wardrobe1Card/selectionButton", "wait 1",
					"click DetailModuleControl/gemsButton", "wait 1",
					"click DetailModuleControl/confirmControl/confirmButton", "wait 1",
					"click Grass", "wait 1");

				JsonObject sent = play.Sent("InstallModule");
				Assert.Equal("wardrobe", (string)sent["module"]);
				Assert.True((bool)sent["useGems"]);
				Assert.Equal(1, (int)sent["gemsPrediction"]);
				play.Do("wait 1");
				Assert.Contains("PlayerHudControl/textGems: 49", play.Screen());
			}
		}

		[Fact]
		public void WithoutGoldOrGemsFurnitureCannotBeBought()
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["gold"] = 4;
			player["user"]["gems"] = 0;
			using (Play play = new Play(player))
			{
				play.Do("click modules", "wait 1", "click Filter_storage", "wait 1", "click wardrobe1Card/selectionButton", "wait 1");
				Assert.Contains("DetailModuleControl/goldButton: [button] [disabled]", play.Screen());
				play.Do("click DetailModuleControl/gemsButton", "wait 1");
				Assert.Contains("MissingGemsControl/topText: not enough gems", play.Screen());
				Assert.Null(Piece("wardrobe01"));
				Assert.Empty(play.Commands("InstallModule"));
			}
		}

		// The 2x1 bench flipped stands 1x2 on its spot.
		[Fact]
		public void AFlippedPieceIsMirroredAndItsOrientationSent()
		{
			string replies = "{\"MoveModule\":[{\"event\":\"MoveModuleEvent\",\"data\":{\"module\":{\"id\":\"m3\",\"x\":33,\"y\":25,\"o\":1}}}]}";
			using (Play play = new Play(null, replies))
			{
				play.Do("click woodworking01", "wait 1", "click ModuleOptionsControl/flipBtn", "wait 1");

				JsonObject sent = play.Sent("MoveModule");
				Assert.Equal("m3", (string)sent["module"]);
				Assert.Equal(33, (int)sent["x"]);
				Assert.Equal(25, (int)sent["y"]);
				Assert.Equal(1, (int)sent["o"]);
				play.Do("wait 1");
				Assert.Equal(-1f, Piece("woodworking01").transform.localScale.x);
				Assert.Equal(1, (int)Play.game.user.FindModuleById("m3").O.value);
			}
		}

		// The host's drag (press on the selected piece, move, release), then the options'
		// exit puts it down.
		[Fact]
		public void APieceDraggedToAFreeSpotMovesThere()
		{
			string replies = "{\"MoveModule\":[{\"event\":\"MoveModuleEvent\",\"data\":{\"module\":{\"id\":\"m3\",\"x\":24,\"y\":21,\"o\":0}}}]}";
			using (Play play = new Play(null, replies))
			{
				play.Do("click woodworking01", "wait 1", "drag woodworking01 " + At(24, 21), "wait 1", "click ModuleOptionsControl/exitBtn", "wait 1");

				JsonObject sent = play.Sent("MoveModule");
				Assert.Equal("m3", (string)sent["module"]);
				Assert.Equal(24, (int)sent["x"]);
				Assert.Equal(21, (int)sent["y"]);
				Assert.Equal(0, (int)sent["o"]);
				play.Do("wait 1");
				AssertAt(24, 21, Piece("woodworking01"));
				Assert.DoesNotContain("ModuleOptionsControl", play.Screen());
			}
		}

		// The floor's rule: a piece fits only on free floor. Dropped over the wood bin (30,24), the
		// bench goes back to its spot and nothing is sent.
		[Fact]
		public void APieceDroppedOnAnotherGoesBackAndNothingIsSent()
		{
			using (Play play = new Play())
			{
				play.Do("click woodworking01", "wait 1", "drag woodworking01 " + At(30, 24), "wait 1");
				AssertAt(30, 24, Piece("woodworking01"));
				play.Do("click ModuleOptionsControl/exitBtn", "wait 1");

				AssertAt(33, 25, Piece("woodworking01"));
				Assert.Empty(play.Commands("MoveModule"));
			}
		}

		// The bench stored (confirmed), found under the storage filter, placed again on the
		// free spot offered (28,21).
		[Fact]
		public void AStoredPieceWaitsInStorageThenGoesBackOnTheFloor()
		{
			string replies = "{\"MoveModuleInLimbo\":[{\"event\":\"MoveModuleEvent\",\"data\":{\"module\":{\"id\":\"m3\",\"inLimbo\":true}}}],"
				+ "\"MoveModule\":[{\"event\":\"MoveModuleEvent\",\"data\":{\"module\":{\"id\":\"m3\",\"inLimbo\":false,\"x\":28,\"y\":21,\"o\":0}}}]}";
			using (Play play = new Play(null, replies))
			{
				play.Do("click woodworking01", "wait 1", "click ModuleOptionsControl/storeBtn", "wait 1");
				Assert.Contains("ConfirmPopupControl/topText: store furniture", play.Screen());
				play.Do("click ConfirmPopupControl/confirmButton", "wait 2");

				Assert.Equal("m3", (string)play.Sent("MoveModuleInLimbo")["module"]);
				Assert.Null(Piece("woodworking01"));
				play.Do("click modules", "wait 1", "click Filter_limbo", "wait 1");
				Assert.Contains("woodworking1Card/moduleName: Woodworking Bench", play.Screen());
				Assert.Contains("CardsListControl/infoTextCount: 2", play.Screen());

				play.Do("click woodworking1Card/selectionButton", "wait 1", "click Grass", "wait 1");
				JsonObject sent = play.Sent("MoveModule");
				Assert.Equal("m3", (string)sent["module"]);
				Assert.Equal(28, (int)sent["x"]);
				Assert.Equal(21, (int)sent["y"]);
				play.Do("wait 1", "click modules", "wait 1", "click Filter_limbo", "wait 1");
				Assert.DoesNotContain("woodworking1Card", play.Screen());
				Assert.Contains("CardsListControl/infoTextCount: 3", play.Screen());
				AssertAt(28, 21, Piece("woodworking01"));
			}
		}

		// The wood bin's level 2 costs 10 gold and 600 s in the first free crafting slot.
		[Fact]
		public void AnUpgradePaidWithGoldIsCraftedInAFreeSlot()
		{
			using (Play play = new Play())
			{
				play.Do("click wood01", "wait 1", "click ModuleOptionsControl/upgradeBtn", "wait 1");
				Assert.Contains("DetailModuleControl/goldButton/buttonText: 10", play.Screen());
				play.Do("click DetailModuleControl/goldButton", "wait 1");

				JsonObject sent = play.Sent("CraftUpgradeModule");
				Assert.Equal("m2", (string)sent["moduleId"]);
				Assert.Equal(0, (int)sent["slot"]);
				Assert.Contains("PlayerHudControl/textGold: 1,490", play.Screen());
				Assert.Contains("CraftingSlotControl/craftingTimer", play.Screen());
			}
		}

		// With gems: level 2 (10 gold, 600 s) costs 1 gem for its gold and 60 + 540 / 2 for
		// its time (the crafting curve), 331.
		[Fact]
		public void AnUpgradePaidWithGemsIsInstant()
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["gems"] = 5000;
			using (Play play = new Play(player))
			{
				play.Do("click wood01", "wait 1", "click ModuleOptionsControl/upgradeBtn", "wait 1",
					"click DetailModuleControl/gemsButton", "wait 1",
					"click DetailModuleControl/confirmControl/confirmButton", "wait 1");

				JsonObject sent = play.Sent("InstantUpgradeModule");
				Assert.Equal("m2", (string)sent["moduleId"]);
				Assert.Equal(30, (int)sent["x"]);
				Assert.Equal(24, (int)sent["y"]);
				Assert.Equal(0, (int)sent["o"]);
				Assert.Equal(331, (int)sent["gemsPrediction"]);
				Assert.Contains("PlayerHudControl/textGems: 4,669", play.Screen());
				play.Do("click wood01", "wait 1");
				Assert.Contains("ModuleOptionsControl/levelTxt: Level 2", play.Screen());
			}
		}

		// Slot 0 holds the wood bin's finished upgrade; a tap on the slot deploys it.
		[Fact]
		public void AFinishedUpgradeIsDeployedFromItsSlot()
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["slots"][0] = JsonNode.Parse("{\"index\":0,\"locked\":false,\"premium\":false,\"uid\":\"m2\",\"type\":\"module\",\"begin\":0,\"end\":1000,\"secondsCompletedIn\":0}");
			using (Play play = new Play(player))
			{
				play.Do("click CraftingSlotControl0", "wait 1");

				JsonObject sent = play.Sent("UpgradeModule");
				Assert.Equal(0, (int)sent["slot"]);
				Assert.Equal(30, (int)sent["x"]);
				Assert.Equal(24, (int)sent["y"]);
				Assert.Equal(0, (int)sent["o"]);
				play.Do("click wood01", "wait 1");
				Assert.Contains("ModuleOptionsControl/levelTxt: Level 2", play.Screen());
			}
		}

		// 5 wood in the bin, 12/20 stored.
		[Fact]
		public void TheResourceBubbleCollectsTheBin()
		{
			string replies = "{\"StoreResource\":[{\"event\":\"ResourceChangeEvent\",\"data\":{\"uid\":\"wood\",\"stored\":17,\"bins\":[{\"id\":\"m2\",\"quantity\":0,\"begin\":0,\"end\":60000,\"secondsNextIn\":60}]}}]}";
			using (Play play = new Play(PlayerWithBin(5), replies))
			{
				play.Do("click ResourceBubble(Clone)", "wait 1");

				JsonObject sent = play.Sent("StoreResource");
				Assert.Equal("wood", (string)sent["resource"]);
				Assert.Equal("m2", (string)sent["moduleId"]);
				Assert.Equal(5, (int)sent["amount"]);
				play.Do("wait 1");
				Assert.Contains("woodResourceQuantityControl: 17/20", play.Screen());
			}
		}

		// The storage full (20/20), the bin shows no bubble: a tap on it selects it.
		[Fact]
		public void WithFullStorageATapOnTheBinSelectsIt()
		{
			JsonObject player = PlayerWithBin(5);
			player["user"]["resources"][0]["stored"] = 20;
			using (Play play = new Play(player))
			{
				play.Do("click wood01", "wait 1");

				Assert.Contains("ModuleOptionsControl/nameTxt: wood bin", play.Screen());
				Assert.Empty(play.Commands("StoreResource"));
			}
		}

		// Wood 12/20: 8 to refill, 1 gem. The confirmation is a popup that goes once
		// answered: the floor takes taps again.
		[Fact]
		public void ARefillPaidWithGemsFillsTheStorage()
		{
			string replies = "{\"RefillResource\":[{\"event\":\"GemsChangeEvent\",\"data\":{\"gems\":49}},{\"event\":\"ResourceChangeEvent\",\"data\":{\"uid\":\"wood\",\"stored\":20}}]}";
			using (Play play = new Play(PlayerWithBin(0), replies))
			{
				play.Do("click wood01", "wait 1");
				Assert.Contains("ModuleOptionsControl/refillGemsTxt: 1", play.Screen());
				play.Do("click ModuleOptionsControl/refillBtn", "wait 1", "click ConfirmGemsPurchaseControl/confirmButton", "wait 1");

				JsonObject sent = play.Sent("RefillResource");
				Assert.Equal("wood", (string)sent["resource"]);
				Assert.Equal(8, (int)sent["amount"]);
				Assert.Equal(1, (int)sent["gemsPrediction"]);
				play.Do("wait 1");
				Assert.Contains("woodResourceQuantityControl: 20/20", play.Screen());
				Assert.Contains("PlayerHudControl/textGems: 49", play.Screen());
				play.Do("click woodworking01", "wait 1");
				Assert.Contains("ModuleOptionsControl/nameTxt: woodworking bench", play.Screen());
			}
		}

		[Fact]
		public void WithoutGemsARefillShowsTheMissingGems()
		{
			JsonObject player = PlayerWithBin(0);
			player["user"]["gems"] = 0;
			using (Play play = new Play(player))
			{
				play.Do("click wood01", "wait 1", "click ModuleOptionsControl/refillBtn", "wait 1");

				Assert.Contains("MissingGemsControl/topText: not enough gems", play.Screen());
				Assert.DoesNotContain("ConfirmGemsPurchaseControl", play.Screen());
				Assert.Empty(play.Commands("RefillResource"));
			}
		}

		// Shop level 1 costs 1,000 gold and holds 14 pieces instead of 10; the reply's new
		// level makes the new size show.
		[Fact]
		public void AnExpandedShopHoldsMoreFurniture()
		{
			string replies = "{\"UpgradeShop\":[{\"event\":\"GoldChangeEvent\",\"data\":{\"gold\":500}},{\"event\":\"UpdateUserEvent\",\"data\":{\"sLevel\":1}}]}";
			using (Play play = new Play(null, replies))
			{
				play.Do("click modules", "wait 1");
				Assert.Contains("CardsListControl/infoTextMaxSlots: 10", play.Screen());
				play.Do("click UpgradeShopCard/selectionButton", "wait 1");
				Assert.Contains("furniture: 14", play.Screen());
				play.Do("click AlertPopupPrefab/goldButton", "wait 1");

				JsonObject sent = play.Sent("UpgradeShop");
				Assert.False((bool)sent["useGems"]);
				Assert.Equal(0, (int)sent["gemsPrediction"]);
				play.Do("wait 1");
				Assert.Contains("PlayerHudControl/textGold: 500", play.Screen());
				play.Do("click modules", "wait 1");
				Assert.Contains("CardsListControl/infoTextMaxSlots: 14", play.Screen());
			}
		}

		[Fact]
		public void WithoutTheGoldTheExpansionCannotBePaid()
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["gold"] = 999;
			using (Play play = new Play(player))
			{
				play.Do("click modules", "wait 1", "click UpgradeShopCard/selectionButton", "wait 1");

				Assert.Contains("AlertPopupPrefab/goldButton: [button] [disabled]", play.Screen());
			}
		}

		// Escape asks; cancel keeps playing, and the question comes again; OK quits.
		[Fact]
		public void EscapeAsksToExitAndOkQuits()
		{
			using (Play play = new Play())
			{
				play.Do("key Escape", "wait 1");
				Assert.Contains("OkCancelPopupControl/description: exit the game?", play.Screen());
				play.Do("click OkCancelPopupControl/cancelButton", "wait 1");
				Assert.DoesNotContain("OkCancelPopupControl", play.Screen());
				Assert.False(EngineLoop.QuitRequested);

				play.Do("key Escape", "wait 1", "click OkCancelPopupControl/okButton");
				Assert.True(EngineLoop.QuitRequested);
			}
		}
	}
}
