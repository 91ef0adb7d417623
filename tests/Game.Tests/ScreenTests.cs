using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Bellanor;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The game signed in once (level 3, a buyer visitor asking for a walking stick, a trade slot,
	/// a roulette spin), shared by the screen tests.
	/// </summary>
	public class ScreenFixture : IDisposable
	{
		public readonly string persistent = Path.Combine(Path.GetTempPath(), "screen-tests-" + Guid.NewGuid().ToString("N"));
		public readonly string data = HostScene.FindDataFolder(AppContext.BaseDirectory);
		public readonly List<JsonObject> sent = new List<JsonObject>();
		public StandInServer server;
		public HostSession session;

		public ScreenFixture()
		{
			EngineLoop.Reset();
			EngineLoop.Log = TextWriter.Null;
			Directory.CreateDirectory(persistent);

			JsonObject player = JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(data), "stubs", "Server", "player.json"))).AsObject();
			JsonObject user = player["user"].AsObject();
			player.Remove("notifications");
			user["level"] = 3;
			user["energy"] = 50;
			user["modifier"] = JsonNode.Parse("{\"energy_capacity\":100,\"storage_capacity\":50,\"wood_capacity\":20,\"wood_storage\":20,\"workers\":[\"carpenter\"],\"adventures\":[],\"fusion_max\":0,\"fusion_slots\":0,\"pve_max\":0,\"boost.upgrade\":0,\"woodworking\":1,\"woodworking_capacity\":1}");
			user["visitors"] = JsonNode.Parse("[{\"index\":0,\"locked\":false,\"uid\":\"garreth\",\"type\":\"buyer\",\"isCom\":false,\"isDis\":false,\"isSur\":false,\"level\":1,\"bargain\":0,\"surcharge\":0,\"discount\":0,\"reqUid\":\"walkingstick\",\"cCh\":0,\"seed\":1,\"reqQual\":0}]");
			user["trades"] = JsonNode.Parse("[{\"index\":0,\"locked\":false,\"premium\":false,\"creation\":0,\"incoming\":0,\"cooldown\":0,\"hasSold\":false}]");
			user["roulette"] = JsonNode.Parse("{\"streak\":0,\"last\":0,\"spins\":1,\"rSpins\":0,\"seed\":12345}");
			string playerFile = Path.Combine(persistent, "player.json");
			File.WriteAllText(playerFile, player.ToJsonString());

			string repliesFile = Path.Combine(persistent, "replies.json");
			File.WriteAllText(repliesFile, "{\"GetTradeItems\":[{\"event\":\"GetTradeItemsEvent\",\"data\":{\"items\":["
				+ "{\"itemUid\":\"knife\",\"quality\":0,\"gold\":40,\"gems\":0,\"count\":3},"
				+ "{\"itemUid\":\"chest_wood\",\"quality\":0,\"gold\":150,\"gems\":0,\"count\":1}]}}]}");

			server = new StandInServer(FreePort(), playerFile, repliesFile);
			server.log = TextWriter.Null;
			server.onCommand += (name, json) => {
				lock (sent)
					sent.Add(JsonNode.Parse(json).AsObject());
			};
			server.Start();

			HostScene.Build(data, persistent);
			session = new HostSession(TextWriter.Null, false);
			session.RunUntil(() => UiHost.Find("textServer") != null, 10f);
			UiHost.Type("textServer", server.url);
			UiHost.Type("textDataServer", HostScene.FileUrl(data));
			UiHost.Click("buttonDeviceId");
			bool inWorkshop = session.RunUntil(InWorkshop, 60f);
			bootExceptions.AddRange(EngineLoop.Exceptions);
			if (!inWorkshop)
			{
				object state = Bellanor.Game.instance != null && Bellanor.Game.instance.gameMachine != null ? Bellanor.Game.instance.gameMachine.state : null;
				failure = "stopped in " + state + "; commands " + string.Join(",", server.commands) + "\n"
					+ string.Join("\n", EngineLoop.Exceptions.Take(5).Select(e => e.ToString()));
			}
		}

		/// <summary>
		/// Why the sign-in did not reach the workshop (null when it did).
		/// </summary>
		public string failure;

		/// <summary>
		/// Script exceptions of the start, up to the workshop.
		/// </summary>
		public List<Exception> bootExceptions = new List<Exception>();

		public static bool InWorkshop()
		{
			return Bellanor.Game.instance != null && Bellanor.Game.instance.gameMachine != null
				&& Bellanor.Game.instance.gameMachine.state is StateWorkshop
				&& Bellanor.Game.instance.views.IsInReadyLayout<LayoutWorkshop>();
		}

		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public List<JsonObject> Sent(string command)
		{
			lock (sent)
				return sent.Where(m => (string)m["command"] == command).ToList();
		}

		/// <summary>
		/// Runs frames until the server has received count messages of that command.
		/// </summary>
		public JsonObject WaitSent(string command, int count = 1)
		{
			session.RunUntil(() => Sent(command).Count >= count, 5f);
			List<JsonObject> messages = Sent(command);
			Assert.True(messages.Count >= count, command + " sent");
			return messages[count - 1];
		}

		public void Dispose()
		{
			if (session != null)
				session.End();
			if (server != null)
				server.Stop();
			EngineLoop.Reset();
			if (Directory.Exists(persistent))
				Directory.Delete(persistent, true);
		}
	}

	/// <summary>
	/// Each screen opened the way its caller opens it: what it shows and the command it sends.
	/// </summary>
	public class ScreenTests : IClassFixture<ScreenFixture>
	{
		static readonly string[] MINE = { "EventPopupControl", "ViewDetail", "ViewDialog", "VisitorDialogControl", "ViewHeroes", "ChatControl", "RouletteControl", "RouletteObjControl", "TradeItemsControl", "TradingSlotsControl" };

		readonly ScreenFixture _f;

		public ScreenTests(ScreenFixture fixture)
		{
			_f = fixture;
			Assert.True(ScreenFixture.InWorkshop(), "signed in to the workshop: " + _f.failure);

			// What an earlier test left open.
			foreach (View left in new View[] { game.views.GetView<ViewDialog>(), game.views.GetView<ViewInventory>() })
				if (left != null)
					left.ViewClose();
			Frames();
			EngineLoop.Exceptions.Clear();
		}

		static Bellanor.Game game { get { return Bellanor.Game.instance; } }

		void Frames(int n = 3)
		{
			for (int i = 0; i < n; i++)
				_f.session.Frame();
		}

		/// <summary>
		/// Script exceptions thrown in the screens under test (not in the game code they call, such
		/// as effects and sounds).
		/// </summary>
		static string MyExceptions()
		{
			return string.Join("\n", EngineLoop.Exceptions
				.Where(e => ThrownIn(e, MINE))
				.Select(e => e.ToString()));
		}

		static bool ThrownIn(Exception e, string[] classes)
		{
			string frame = (e.StackTrace ?? "").Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith("at Bellanor.")) ?? "";
			return classes.Any(c => frame.StartsWith("at Bellanor." + c + "."));
		}

		static string AllExceptions()
		{
			return string.Join("\n", EngineLoop.Exceptions.Select(e => e.ToString()));
		}

		static bool Click(Component c)
		{
			return UiHost.Click(EngineLoop.PathOf(c.gameObject));
		}

		Visitor OpenDialog(out ViewDialog view)
		{
			Visitor visitor = game.user.FindVisitorByIndex(0);
			visitor.HasBeenSurcharged.Set(false);
			visitor.HasBeenDiscounted.Set(false);
			visitor.HasBeenComplimented.Set(false);
			visitor.RequestedUid = "walkingstick";
			visitor.RequestedQuality = 0;

			// As TavernCustomerAI and VisitorControl open it.
			view = game.views.ViewCreate<ViewDialog>();
			view.visitor = visitor;
			view.ViewShow();
			Frames();
			return visitor;
		}

		[Fact]
		public void VisitorDialogSurchargeThenSellSendsTheQueuedDialogsOnce()
		{
			ViewDialog view;
			Visitor visitor = OpenDialog(out view);
			VisitorDialogControl dialog = view.dialogControl;
			int before = _f.Sent("VisitorDialog").Count;
			long price = dialog.price;
			long energy = game.user.Energy;

			Assert.True(Click(dialog.surchargeButton.longPress));
			Frames();
			Assert.True((bool)visitor.HasBeenSurcharged);
			Assert.True(dialog.price > price, "a surcharge raises the price");
			Assert.Equal(energy - visitor.SurchargeEnergyCost, (long)game.user.Energy);
			Assert.False(dialog.discountButton.interactable, "one price change per visit");
			Assert.Equal(before, _f.Sent("VisitorDialog").Count);

			Assert.True(Click(dialog.sellButton));
			JsonObject message = _f.WaitSent("VisitorDialog", before + 1);
			Assert.Equal(0L, (long)message["visitor"]);
			Assert.Equal(new[] { "surcharge", "sell" }, message["dialogs"].AsArray().Select(d => (string)d).ToArray());
			Frames();
			Assert.True(game.views.GetView<ViewDialog>() == null, "the talk is over; " + MyExceptions());
			Assert.Equal(before + 1, _f.Sent("VisitorDialog").Count);
			Assert.Equal("", MyExceptions());
		}

		[Fact]
		public void VisitorDialogRefuseAndEnergyRefillFlush()
		{
			ViewDialog view;
			OpenDialog(out view);
			int before = _f.Sent("VisitorDialog").Count;

			// The energy refill flushes what is queued first (PlayerHudControl).
			view.dialogControl.OnDiscount();
			view.dialogControl.FlushCommandStack();
			view.dialogControl.FlushCommandStack();
			JsonObject flushed = _f.WaitSent("VisitorDialog", before + 1);
			Assert.Equal(new[] { "discount" }, flushed["dialogs"].AsArray().Select(d => (string)d).ToArray());

			Assert.True(Click(view.dialogControl.refuseButton));
			JsonObject refused = _f.WaitSent("VisitorDialog", before + 2);
			Assert.Equal(new[] { "refuse" }, refused["dialogs"].AsArray().Select(d => (string)d).ToArray());
			Frames();
			Assert.True(game.views.GetView<ViewDialog>() == null, "the talk is over; " + MyExceptions());
			Assert.Equal("", MyExceptions());
		}

		[Fact]
		public void SellerVisitorIsBargainedThenBoughtFromWithGold()
		{
			Visitor visitor = game.user.FindVisitorByIndex(0);
			visitor.Type = Visitor.SELLER;
			visitor.BargainCount.Set(0);
			long gold = game.user.Gold;
			try
			{
				ViewDialog view;
				OpenDialog(out view);
				VisitorDialogControl dialog = view.dialogControl;
				int before = _f.Sent("VisitorDialog").Count;
				Assert.True(dialog.isSeller);
				Assert.False(dialog.surchargeButton.visible, "a seller is not surcharged");
				long asked = dialog.price;

				dialog.OnBargain();
				Assert.Equal(1L, (long)visitor.BargainCount);
				Assert.True(dialog.price < asked, "bargaining lowers the price");

				game.user.Gold.Set(dialog.price - 1);
				Assert.False(dialog.sellButton.interactable, "not enough gold to buy");
				game.user.Gold.Set(gold);
				Assert.True(dialog.sellButton.interactable);

				Click(dialog.sellButton);
				JsonObject message = _f.WaitSent("VisitorDialog", before + 1);
				Assert.Equal(new[] { "bargain", "buy" }, message["dialogs"].AsArray().Select(d => (string)d).ToArray());
				Assert.Equal("", MyExceptions());
			}
			finally
			{
				visitor.Type = Visitor.BUYER;
				game.user.Gold.Set(gold);
			}
		}

		[Fact]
		public void VisitorDialogSuggestReplacesTheRequest()
		{
			ViewDialog view;
			Visitor visitor = OpenDialog(out view);
			int before = _f.Sent("VisitorDialog").Count;
			InventoryItemProxy knife = game.user.FindInventoryItemProxyByUid("knife", 0);

			view.dialogControl.OnSuggest();
			ViewInventory inventory = game.views.GetView<ViewInventory>();
			Assert.Same(visitor, inventory.contextObject);
			view.dialogControl.OnSuggestedItem(knife);
			Assert.True(inventory.closing, "the inventory closes");
			Assert.Equal("knife", visitor.RequestedUid);

			view.ViewClose();
			JsonObject message = _f.WaitSent("VisitorDialog", before + 1);
			JsonObject suggest = message["dialogs"].AsArray()[0].AsObject();
			Assert.Equal("knife", (string)suggest["suggest"]);
			Assert.Equal("", MyExceptions());
		}

		[Fact]
		public void DetailShowsTheHeroAndClosesItsWindow()
		{
			Customer hero = game.user.FindCustomerByUid("garreth");
			ViewDetail view = game.views.ViewCreate<ViewDetail>();
			view.hero = hero;
			view.ViewShow();
			Frames();

			DetailHeroControl control = WindowManager.instance.stacksManager.fullscreenStack.current as DetailHeroControl;
			Assert.NotNull(control);
			Assert.Same(hero, control.data);
			Assert.Same(view, control.view);

			view.ViewClose();
			Frames();
			Assert.True(control == null, "the detail window is gone");
			Assert.Null(game.views.GetView<ViewDetail>());
			Assert.Equal("", MyExceptions());
		}

		[Fact]
		public void DetailOfTheNextShopLevelExpandsTheShop()
		{
			int before = _f.Sent("UpgradeShop").Count;
			ViewDetail view = game.views.ViewCreate<ViewDetail>();
			view.shopLevel = game.data.GetShopLevelData(game.user.ShopLevel.value + 1);
			view.ViewShow();
			Frames();

			AlertPopupControl popup = WindowManager.instance.stacksManager.popupStack.current as AlertPopupControl;
			Assert.NotNull(popup);
			Assert.True(Click(popup.goldButton));
			JsonObject message = _f.WaitSent("UpgradeShop", before + 1);
			Assert.False((bool)message["useGems"]);
			Frames();
			Assert.Null(game.views.GetView<ViewDetail>());
			Assert.Equal("", MyExceptions());
		}

		[Fact]
		public void WorkshopHudCountsResourcesAndStock()
		{
			Assert.Equal("", string.Join("\n", _f.bootExceptions.Where(e => ThrownIn(e, new[] { "ResourcesQuantityControl", "InventoryHudControl" }))));

			// The entry is found by its resource's name and is where collected wood flies to.
			GameObject wood = UiHost.Find(game.user.FindResourceByUid("wood").GetQuantityUiName());
			Assert.NotNull(wood);
			Assert.Equal("12/20", wood.GetComponent<TMPro.TextMeshProUGUI>().text);
			Assert.Equal("wood", wood.GetComponent<FxTarget>().targetName);

			InventoryHudControl inventory = UnityEngine.Object.FindObjectOfType<InventoryHudControl>();
			Assert.Equal("3/50", inventory.countText.text);
			inventory.isLocked = true;
			inventory.OnInventory();
			Assert.Null(game.views.GetView<ViewInventory>());
			inventory.isLocked = false;
			inventory.OnInventory();
			Assert.NotNull(game.views.GetView<ViewInventory>());
			game.views.GetView<ViewInventory>().ViewClose();
			Frames();
		}

		[Fact]
		public void VisitorDialogWithoutEnergyQueuesNothing()
		{
			ViewDialog view;
			Visitor visitor = OpenDialog(out view);
			long energy = game.user.Energy;
			game.user.Energy.Set(0);
			try
			{
				Assert.False(view.dialogControl.surchargeButton.interactable);
				Assert.False(view.dialogControl.sellButton.interactable);
				view.dialogControl.OnSurcharge();
				Assert.False((bool)visitor.HasBeenSurcharged);
				Assert.Empty(view.dialogControl.pendingDialogs);

				// A compliment costs nothing and gives energy back.
				long gain = visitor.ComplimentEnergyGain;
				view.dialogControl.OnCompliment();
				Assert.Equal(gain, (long)game.user.Energy);
				Assert.Equal(new object[] { "compliment" }, view.dialogControl.pendingDialogs.ToArray());
			}
			finally
			{
				view.ViewClose();
				game.user.Energy.Set(energy);
			}
		}

		[Fact]
		public void ScreensOpenedByNameShowTheirControlAndClose()
		{
			// As PromotionTemplateControl opens them: the view type from its name.
			foreach (string name in new[] { "ViewAchievements", "ViewBlueprints", "ViewAvatar", "ViewGemPackages", "ViewBulk" })
			{
				View view = game.views.ViewCreate(Type.GetType("Bellanor." + name + ", Game"));
				view.ViewShow();
				Frames();
				if (game.views.GetView<View>() == view)
					view.ViewClose();
				Frames();
			}
			string mine = string.Join("\n", EngineLoop.Exceptions.Where(e => ThrownIn(e, new[] { "AchievementsControl", "BlueprintsControl", "AvatarControl", "ViewGemPackages", "BulkControl" })));
			Assert.True(mine == "", mine);
		}

		[Fact]
		public void EventPopupFromItsConfigClosesOnItsButtonAndFiresOnExit()
		{
			int exits = 0;
			EventPopupControl popup = PopupUtils.MysteryBagPopup();
			popup.config.onExit += () => exits++;
			Frames();

			Assert.Same(popup, WindowManager.instance.stacksManager.popupStack.current);
			Assert.Equal(popup.config.title, popup.title.text);
			Assert.True(popup.image.gameObject.activeSelf, "the bag is shown");
			Assert.True(popup.positiveButton.gameObject.activeSelf && popup.positiveButton2.gameObject.activeSelf);
			Assert.False(popup.gemsButton.gameObject.activeSelf);

			// The first button has no action: it only closes, which counts as leaving.
			Assert.True(Click(popup.positiveButton));
			Frames();
			Assert.True(popup == null, "closed");
			Assert.Equal(1, exits);
			Assert.Equal("", MyExceptions());
		}

		[Fact]
		public void HeroesPickerForwardsTheSelectionAndLeavesOutExcluded()
		{
			HeroCardControl.CardInfo picked = null;
			ViewHeroes view = game.views.ViewCreate<ViewHeroes>();
			view.onHeroSelected += c => picked = c;
			view.excludedHeroes = new List<string> { "willow" };
			view.ViewShow();
			Frames();

			HeroControl control = view.heroControl;
			Assert.Equal(HeroControl.Mode.Selector, control.mode);
			Assert.Equal(new List<string> { "willow" }, control.excludedHeroes);
			Customer hero = game.user.FindCustomerByUid("garreth");
			control.onHeroSelected(new HeroCardControl.CardInfo(HeroControl.Mode.Selector, hero, null));
			Assert.Same(hero, picked.data);

			view.ViewClose();
			Frames();
			Assert.True(control == null);

			// Opened from the navigation bar: the plain heroes screen.
			ViewHeroes plain = game.views.ViewCreate<ViewHeroes>();
			plain.ViewShow();
			Assert.Equal(HeroControl.Mode.Inspector, plain.heroControl.mode);
			plain.ViewClose();
			Frames();
			Assert.Equal("", MyExceptions());
		}

		[Fact]
		public void ChatSendsTheTypedLineAndListsIncomingMessages()
		{
			game.chat.Connect();
			ViewChat view = game.views.ViewCreate<ViewChat>();
			view.ViewShow();
			Frames();
			ChatControl chat = view.chatControl;
			int rows = chat.listView.ItemCount;

			Assert.True(UiHost.Type(EngineLoop.PathOf(chat.inputField.gameObject), "hello"));
			Assert.True(Click(chat.sendButton));
			JsonObject message = _f.WaitSent("ChatMessage");
			Assert.Equal("hello", (string)message["text"]);
			Assert.Equal(0L, (long)message["targetType"]);
			Assert.Equal("", chat.inputField.text);

			// Messages reach the window on channels the server reported as open.
			_f.server.Push("{\"event\":\"ChatChannelEvent\",\"data\":{\"type\":0,\"pop\":12}}");
			_f.server.Push("{\"event\":\"ChatEvent\",\"data\":{\"time\":0,\"type\":0,\"id\":\"p2\",\"name\":\"Other#p2\",\"city\":\"\",\"text\":\"hi\",\"level\":3}}");
			_f.session.RunUntil(() => chat.listView.ItemCount > rows, 5f);
			Assert.Equal(rows + 1, chat.listView.ItemCount);
			Assert.Equal("12", chat.populationText.text);

			chat.OnExit();
			Frames();
			Assert.Null(game.views.GetView<ViewChat>());
			Assert.Equal("", MyExceptions());
		}

		[Fact]
		public void RouletteSpinSendsTheCommandAndStopsOnTheDrawnSlot()
		{
			// The sample data has roulette items for level 1 only.
			long level = game.user.Level;
			game.user.Level.Set(1);
			try
			{
				game.gameMachine.TransitionTo<StateRoulette>();
				Assert.True(_f.session.RunUntil(() => game.views.IsInReadyLayout<LayoutRoulette>() && UnityEngine.Object.FindObjectOfType<RouletteControl>() != null, 10f), "the roulette opens; " + AllExceptions());
				Frames();
				RouletteControl roulette = UnityEngine.Object.FindObjectOfType<RouletteControl>();
				int expected = RouletteControl.DrawResult(game.user.Roulette.Items, (long)game.user.Roulette.Seed);
				Assert.Equal("1", roulette.spinsText.text);

				// The button turns off as the wheel starts.
				Click(roulette.spinButton);
				_f.WaitSent("SpinRoulette");
				Assert.True(roulette.isSpinning);
				Assert.False(roulette.spinButton.interactable);
				Assert.True(_f.session.RunUntil(() => !roulette.isSpinning, 10f));
				Assert.Equal(expected, roulette.rouletteObjControl.resultIndex);
				Assert.NotEqual("", roulette.rewardText.text);

				Assert.True(Click(roulette.exitButton));
				Assert.True(_f.session.RunUntil(ScreenFixture.InWorkshop, 10f));
				string mine = MyExceptions();
				Assert.True(mine == "", mine);
			}
			finally
			{
				game.user.Level.Set(level);
				if (!ScreenFixture.InWorkshop())
				{
					game.gameMachine.TransitionTo<StateWorkshop>();
					_f.session.RunUntil(ScreenFixture.InWorkshop, 10f);
				}
			}
		}

		[Fact]
		public void TradeHouseListsTheMarketAndTheOwnSlots()
		{
			ViewTrade view = game.views.ViewCreate<ViewTrade>();
			view.ViewShow();
			Frames();
			TradeItemsControl items = UnityEngine.Object.FindObjectOfType<TradeItemsControl>();
			Assert.True(items != null, "the trade house is open; " + string.Join("\n", EngineLoop.Exceptions.Select(e => e.ToString())));
			// The own slots wait, hidden, for the My Stuff tab.
			TradingSlotsControl slots = view.tradeControl.GetComponentInChildren<TradingSlotsControl>(true);

			JsonObject message = _f.WaitSent("GetTradeItems");
			Assert.Equal("offer", (string)message["tradeType"]);
			Assert.True(_f.session.RunUntil(() => items.listView.ItemCount == 2, 5f));
			Assert.Equal(new[] { "knife", "chest_wood" }, items.items.Select(t => t.ItemUid).ToArray());

			Trade selected = null;
			slots.onTradeSelected += t => selected = t;
			slots.OnSlot(0);
			Assert.Same(game.user.Trades[0], selected);

			view.ViewClose();
			Frames();
			Assert.Equal("", MyExceptions());
		}

		[Fact]
		public void ModulesListShowsACardPerEntryUnderItsFilters()
		{
			// As NavigationControl.OnModules opens it; its list has no item prefab set.
			View view = game.views.ViewCreate<ViewModules>();
			view.ViewShow();
			Frames();
			ModuleCardsControl cards = UnityEngine.Object.FindObjectOfType<ModuleCardsControl>();
			int listed = cards != null ? cards.listView.ItemCount : -1;
			string mine = string.Join("\n", EngineLoop.Exceptions.Where(e => ThrownIn(e, new[] { "ModuleCardsControl", "ListView" })));
			if (game.views.GetView<ViewModules>() != null)
				game.views.GetView<ViewModules>().ViewClose();
			Frames();
			Assert.True(mine == "", mine);
			Assert.True(listed > 0, "cards listed: " + listed);
		}
	}
}
