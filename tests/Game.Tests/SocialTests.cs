using System.Text.Json.Nodes;
using Bellanor;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The city and the social jobs (G, I): the city and back, finding, joining, naming and
	/// investing in a city, invitations, the members' votes, kicks and visits, the mayor's
	/// settings, the Facebook friend invites, the profile, achievements, the shopkeeper's looks, the
	/// rankings and the chat.
	/// </summary>
	public class SocialTests
	{
		/// <summary>
		/// A city member as the server sends one (sign-in, UpdateCityEvent, GetUserInfoEvent).
		/// </summary>
		static string Member(string id, string name, long level, string vote, long gold)
		{
			// Builds the member as raw JSON text, with the same value in both _id and id and the
			// name also used as playername. The signin time is earlier than the signout time, so
			// the member reads as signed out. AProfileFetchedWhileSignedInReadsOnline swaps the
			// signin string by exact text, so changing it here makes that Replace match nothing.
			// Gold goes under achStats, not on the member itself.
			return "{\"_id\":\"" + id + "\",\"id\":\"" + id + "\",\"name\":\"" + name + "\",\"playername\":\"" + name + "\",\"level\":" + level
				+ ",\"xp\":120,\"vote\":\"" + vote + "\",\"signin\":\"2025-03-01T10:00:00Z\",\"signout\":\"2025-03-01T12:30:00Z\""
				+ ",\"shopkeeper\":{\"gender\":\"male\",\"hair\":\"hair_short\",\"hat\":\"hat_none\",\"unlocks\":[]},\"achStats\":{\"gold\":" + gold + "}}";
		}

		/// <summary>
		/// Each member passed in must already be a JSON object's text, as Member returns; they are
		/// joined with commas inside the members array.
		/// </summary>
		static string City(string uid, string name, params string[] members)
		{
			// pop is the count of members given, so City(…, two members) reads pop 2. cap stays 20
			// and mLvl stays 3, which is why the kick test expects "1 / 20" after a pop-1 reply
			// and the mayor's minimum level starts at 3.
			return "{\"uid\":\"" + uid + "\",\"name\":\"" + name + "\",\"pop\":" + members.Length + ",\"cap\":20,\"free\":2,\"mLvl\":3,\"members\":["
				+ string.Join(",", members) + "]}";
		}

		/// <summary>
		/// The sample player at level 6 (the city open), in Rivermoor with alice; each member votes
		/// as given (the one with most votes is the mayor).
		/// </summary>
		static JsonObject CityPlayer(string myVote = "", string alicesVote = "player2")
		{
			// SamplePlayer parses the file on each call, so every CityPlayer or Player6 result is
			// a fresh object that a test can change without affecting others.
			JsonObject player = Player6();
			// Replaces the whole city node. With the defaults, player1 votes for nobody and alice
			// votes for herself, so alice has the most votes. CityPlayer("player1", "player1")
			// gives player1 both votes instead.
			player["city"] = JsonNode.Parse(City("city1", "Rivermoor",
				Member("player1", "player1", 6, myVote, 1500), Member("player2", "alice", 7, alicesVote, 250000)));
			return player;
		}

		/// <summary>
		/// The sample player at level 6, in no city yet.
		/// </summary>
		static JsonObject Player6()
		{
			// Only the level changes; gold, gems and everything else stay as the sample player has
			// them.
			JsonObject player = Play.SamplePlayer();
			player["user"]["level"] = 6;
			return player;
		}

		/// <summary>
		/// Opens the city from the workshop's city button and fails with the screen printed if the
		/// city layout is not ready within 10 seconds of game time.
		/// </summary>
		static void ToCity(Play play)
		{
			play.Do("click CityButton");
			Assert.True(play.session.RunUntil(() => Play.game.views.IsInReadyLayout<LayoutCity>(), 10f), "reaches the city\n" + play.Screen());
			// One more second of frames after the layout is ready, so the city's controls are on
			// screen before a test reads them.
			play.Do("wait 1");
		}

		[Fact]
		public void TheCityButtonShowsThePlayersCityAndBackReturnsToTheWorkshop()
		{
			using (Play play = new Play(CityPlayer()))
			{
				ToCity(play);
				Assert.Contains("CityHudControl/CitySlotsControl/nameTxt: Rivermoor", play.Screen());
				Assert.Contains("CitySlotControl/selectionButton: [button]", play.Screen());

				// The back button starts the return to the workshop, which takes an unknown number
				// of frames; RunUntil waits for it rather than a fixed wait.
				play.Do("click CityHudControl/back");
				Assert.True(play.session.RunUntil(Play.InWorkshop, 10f), "back in the workshop\n" + play.Screen());
				Assert.DoesNotContain("LayoutCity", play.Screen());
			}
		}

		[Fact]
		public void TheCityFinderListsTheCitiesAndJoinsThePickedOne()
		{
			// GetCities answers with two candidates keyed by _id. Stonegate's pop 19, cap 20 and
			// mLvl 5 are the values the finder prints as "members: 19/20" and "level 5 and up".
			// JoinCity answers with an UpdateCityEvent for a Stonegate holding only player1.
			string replies = "{\"GetCities\":[{\"event\":\"GetCitiesEvent\",\"data\":{\"candidates\":["
				+ "{\"_id\":\"city1\",\"name\":\"Rivermoor\",\"pop\":4,\"cap\":20,\"mLvl\":3},"
				+ "{\"_id\":\"city2\",\"name\":\"Stonegate\",\"pop\":19,\"cap\":20,\"mLvl\":5}]}}],"
				+ "\"JoinCity\":[{\"event\":\"UpdateCityEvent\",\"data\":" + City("city2", "Stonegate", Member("player1", "player1", 6, "", 1500)) + "}]}";
			using (Play play = new Play(Player6(), replies))
			{
				ToCity(play);
				play.Do("click cityFinder", "wait 1");
				play.Sent("GetCities");
				Assert.Contains("CityFinderItemControl/cityName: Rivermoor", play.Screen());
				Assert.Contains("CityFinderItemControl[2]/cityName: Stonegate", play.Screen());
				Assert.Contains("CityFinderItemControl[2]/cityMembers: members: 19/20", play.Screen());
				Assert.Contains("CityFinderItemControl[2]/cityLevelReq: level 5 and up", play.Screen());

				// Join opens a confirmation popup, and nothing is sent until it is confirmed.
				play.Do("click CityFinderItemControl[2]/joinButton", "wait 1", "click ConfirmPopupControl/confirmButton", "wait 1");
				// The cityId sent is the candidate's _id, not its name.
				Assert.Equal("city2", (string)play.Sent("JoinCity")["cityId"]);
				Assert.DoesNotContain("CityFinderControl", play.Screen());
				Assert.Contains("CitySlotsControl/nameTxt: Stonegate", play.Screen());
			}
		}

		// The join cooldown
		[Fact]
		public void DuringTheJoinCooldownJoiningCreatingAndAcceptingSayTheTimeLeftAndSendNothing()
		{
			JsonObject player = Player6();
			// Read as seconds, 3,600,000 is exactly 41d 16h. The screen is expected to show 41d
			// 15h because the countdown has dropped below that value by the time the message
			// appears, and the partial hour is not shown.
			player["user"]["canJoinCityIn"] = 3600000;
			// An invitation is one colon-separated string: city id, city name, and a last part
			// that comes back as "score" when the invitation is answered.
			player["user"]["invitations"] = new JsonArray("city2:Stonegate:1700000001");
			string replies = "{\"GetCities\":[{\"event\":\"GetCitiesEvent\",\"data\":{\"candidates\":["
				+ "{\"_id\":\"city1\",\"name\":\"Rivermoor\",\"pop\":4,\"cap\":20,\"mLvl\":3}]}}]}";
			using (Play play = new Play(player, replies))
			{
				ToCity(play);
				// The short 0.2-second waits read the info message while it is up. The 3-second
				// waits before the next attempt keep the messages apart, so each assert checks the
				// message raised by its own click.
				play.Do("click cityFinder", "wait 1", "click CityFinderItemControl/joinButton", "wait 0.2");
				Assert.Contains("InfoPanel/messageText: you can join a town again in 41d 15h.", play.Screen());
				Assert.DoesNotContain("ConfirmPopupControl", play.Screen());

				// Creating a city falls under the same cooldown as joining one: the message
				// appears and the name popup never opens.
				play.Do("wait 3", "click createButton", "wait 0.2");
				Assert.Contains("InfoPanel/messageText: you can join a town again in 41d 15h.", play.Screen());
				Assert.DoesNotContain("TextInputPopupControl", play.Screen());

				play.Do("wait 3", "click CityFinderControl/exitButton", "wait 1", "click invites", "wait 1",
					"click CityInviteControl/acceptButton", "wait 0.2");
				Assert.Contains("InfoPanel/messageText: you can join a town again in 41d 15h.", play.Screen());
				Assert.DoesNotContain("ConfirmPopupControl", play.Screen());

				play.Do("wait 1");
				// None of the three refused paths may have reached the server.
				Assert.Empty(play.Commands("JoinCity"));
				Assert.Empty(play.Commands("AcceptCityInvite"));
			}
		}

		// A player in no city names the one the server keeps for them; a player in a city founds a new one
		[Theory]
		[InlineData(false, "RenameCity")]
		[InlineData(true, "CreateCity")]
		public void ANewCityNeedsSixLettersThenItsNameIsSentAndShown(bool inCity, string command)
		{
			// The same NameCityEvent reply is filed under whichever command the theory case
			// expects, so each case passes only if the game sent that exact command.
			string replies = "{\"" + command + "\":[{\"event\":\"NameCityEvent\",\"data\":{\"message\":\"success\",\"name\":\"Rivendale\"}}]}";
			using (Play play = new Play(inCity ? CityPlayer() : Player6(), replies))
			{
				ToCity(play);
				// "abc" is three letters, too short, so the accept button stays disabled.
				// "Rivendale" on the next step is long enough.
				play.Do("click cityFinder", "wait 1", "click createButton", "wait 1", "type inputField abc");
				Assert.Contains("TextInputPopupControl/acceptButton: [button] [disabled]", play.Screen());

				play.Do("type inputField Rivendale", "click TextInputPopupControl/acceptButton", "wait 1");
				Assert.Equal("Rivendale", (string)play.Sent(command)["cityName"]);
				Assert.DoesNotContain("CityFinderControl", play.Screen());
				Assert.Contains("CitySlotsControl/nameTxt: Rivendale", play.Screen());
			}
		}

		// The server refuses the name
		[Fact]
		public void ATakenCityNameSaysSo()
		{
			// Any message other than success leaves the city unnamed, and the game shows the
			// taken-name text instead.
			string replies = "{\"RenameCity\":[{\"event\":\"NameCityEvent\",\"data\":{\"message\":\"taken\",\"name\":\"Rivendale\"}}]}";
			using (Play play = new Play(Player6(), replies))
			{
				ToCity(play);
				play.Do("click cityFinder", "wait 1", "click createButton", "wait 1", "type inputField Rivendale",
					"click TextInputPopupControl/acceptButton", "wait 0.5");
				play.Sent("RenameCity");
				Assert.Contains("InfoPanel/messageText: this town name is already taken.", play.Screen());
				Assert.DoesNotContain("nameTxt: Rivendale", play.Screen());
			}
		}

		/// <summary>
		/// The city screen, then the first slot's building detail (the inn, done), then the next
		/// building: the town hall's second level (5,000 gold to go).
		/// </summary>
		static void ToTownHall(Play play)
		{
			ToCity(play);
			// From the first slot's building detail, nextBuilding moves to the town hall. Its
			// second level starts at 0 of 5,000 gold invested.
			play.Do("click CitySlotControl/selectionButton", "wait 1", "click DetailBuildingControl/nextBuilding", "wait 0.5");
			Assert.Contains("DetailBuildingControl/topTitle: Town Hall", play.Screen());
			Assert.Contains("DetailBuildingControl/progressText: 0 / 5,000", play.Screen());
		}

		[Fact]
		public void InvestingGoldInABuildingSendsTheChosenAmountAndShowsTheProgress()
		{
			// The sample player's 1,500 gold minus the 1,000 invested leaves 500, which the
			// GoldChangeEvent repeats. The UpdateModifierEvent's townhall amount of 1,000 is what
			// moves the progress bar.
			string replies = "{\"CityInvestment\":[{\"event\":\"GoldChangeEvent\",\"data\":{\"gold\":500}},"
				+ "{\"event\":\"UpdateModifierEvent\",\"data\":{\"investments\":{\"townhall\":{\"amount\":1000}}}}]}";
			using (Play play = new Play(CityPlayer(), replies))
			{
				ToTownHall(play);
				// Typing into the slider sets the amount. The improvement sent is "townhall02",
				// the building together with the level being built.
				play.Do("type DetailBuildingControl/investmentSlider 1000", "click DetailBuildingControl/investmentButton", "wait 3");
				JsonObject sent = play.Sent("CityInvestment");
				Assert.Equal("townhall02", (string)sent["improvement"]);
				Assert.Equal(1000, (long)sent["amount"]);
				Assert.False((bool)sent["useGems"]);
				Assert.Equal(0, (long)sent["gemsPrediction"]);
				Assert.Contains("DetailBuildingControl/progressText: 1,000 / 5,000", play.Screen());
				Assert.Contains("PlayerHudControl/textGold: 500", play.Screen());
			}
		}

		// Gems stand for gold at the data's rate (invest curve: a gem per 100 gold)
		[Fact]
		public void InvestingWithGemsAsksFirstThenSendsTheirCost()
		{
			using (Play play = new Play(CityPlayer()))
			{
				ToTownHall(play);
				// The gems button switches the slider to gems before the amount is typed. At one
				// gem per 100 gold, 1,000 gold shows as 10.
				play.Do("click DetailBuildingControl/investGemsButton", "type DetailBuildingControl/investmentSlider 1000");
				Assert.Contains("DetailBuildingControl/investmentSliderText: 10", play.Screen());

				// In gem mode the first press only opens the confirmation, so the server must
				// still have received no investment.
				play.Do("click DetailBuildingControl/investmentButton", "wait 0.5");
				Assert.Empty(play.Commands("CityInvestment"));
				play.Do("click DetailBuildingControl/confirmControl/confirmButton", "wait 0.5");
				JsonObject sent = play.Sent("CityInvestment");
				Assert.Equal(1000, (long)sent["amount"]);
				Assert.True((bool)sent["useGems"]);
				Assert.Equal(10, (long)sent["gemsPrediction"]);
			}
		}

		// The code's own checks
		[Fact]
		public void TooLittleGoldLeavesInvestDisabledAndTooFewGemsOpenTheGemsShop()
		{
			JsonObject player = CityPlayer();
			// 30 gold is too little to invest, and 0 gems is too few for the smallest gem
			// investment, so the gem path opens the missing-gems screen instead of a confirmation.
			player["user"]["gold"] = 30;
			player["user"]["gems"] = 0;
			using (Play play = new Play(player))
			{
				ToTownHall(play);
				Assert.Contains("DetailBuildingControl/investmentButton: [button] [disabled]", play.Screen());

				play.Do("click DetailBuildingControl/investGemsButton", "click DetailBuildingControl/investmentButton", "wait 0.5");
				Assert.Contains("MissingGemsControl", play.Screen());
				Assert.DoesNotContain("confirmControl/confirmButton", play.Screen());
				Assert.Empty(play.Commands("CityInvestment"));
			}
		}

		// Before level 5 the workshop's city button invests toward the city (a step of 100 of 500)
		[Fact]
		public void TheWorkshopsCityInvestmentSendsTutorialInvestAndShowsTheProgress()
		{
			// The sample player's default level is below the city's, so the workshop offers the
			// tutorial investment. One step of 100 takes the gold from 1,500 to 1,400.
			string replies = "{\"TutorialInvest\":[{\"event\":\"GoldChangeEvent\",\"data\":{\"gold\":1400}},"
				+ "{\"event\":\"UpdateUserEvent\",\"data\":{\"tutInv\":100}}]}";
			using (Play play = new Play(null, replies))
			{
				Assert.Contains("ShopHudControl/progressLabel: 0/500", play.Screen());
				play.Do("click ShopHudControl/TutInvestButton", "wait 3");
				play.Sent("TutorialInvest");
				Assert.Contains("ShopHudControl/progressLabel: 100/500", play.Screen());
				Assert.Contains("PlayerHudControl/textGold: 1,400", play.Screen());
			}
		}

		// The last step opens the city; too little gold for a step leaves the button off
		[Fact]
		public void TheLastTutorialInvestmentOpensTheCityAndTooLittleGoldLeavesItOff()
		{
			JsonObject player = Play.SamplePlayer();
			// 400 already invested plus one step of 100 reaches 500, the full amount, and 150 gold
			// covers that step.
			player["user"]["tutInv"] = 400;
			player["user"]["gold"] = 150;
			string replies = "{\"TutorialInvest\":[{\"event\":\"GoldChangeEvent\",\"data\":{\"gold\":50}},"
				+ "{\"event\":\"UpdateUserEvent\",\"data\":{\"tutInv\":500}}]}";
			using (Play play = new Play(player, replies))
			{
				Assert.Contains("ShopHudControl/progressLabel: 400/500", play.Screen());
				play.Do("click ShopHudControl/TutInvestButton", "wait 1");
				play.Sent("TutorialInvest");
				// Completing the tutorial investment swaps TutInvestButton for the city button.
				Assert.Contains("ShopHudControl/CityButton: [button]", play.Screen());
				Assert.DoesNotContain("TutInvestButton", play.Screen());
			}

			// The same player object is reused after the first game is disposed. Play writes it to
			// a new file when constructed, so these changes apply only to the second game.
			player["user"]["tutInv"] = 0;
			// 99 gold is one short of a 100 step, so the button shows disabled.
			player["user"]["gold"] = 99;
			using (Play play = new Play(player))
			{
				Assert.Contains("ShopHudControl/TutInvestButton: [button] [disabled]", play.Screen());
			}
		}

		[Fact]
		public void AnInvitationIsRefusedOrAcceptedFromTheInvitesList()
		{
			JsonObject player = Player6();
			// Two invitations. The refuse and accept checks below find each one by its position in
			// the list.
			player["user"]["invitations"] = new JsonArray("city2:Stonegate:1700000001", "city3:Oakhollow:1700000002");
			string replies = "{\"AcceptCityInvite\":[{\"event\":\"UpdateCityEvent\",\"data\":"
				+ City("city2", "Stonegate", Member("player1", "player1", 6, "", 1500)) + "}]}";
			using (Play play = new Play(player, replies))
			{
				ToCity(play);
				play.Do("click invites", "wait 1");
				Assert.Contains("CityInviteControl/cityName: Stonegate", play.Screen());
				Assert.Contains("CityInviteControl[2]/cityName: Oakhollow", play.Screen());

				play.Do("click CityInviteControl[2]/refuseButton", "wait 1");
				// Refusing sends only the last part of the invitation string, as text, and the row
				// leaves the list.
				Assert.Equal("1700000002", (string)play.Sent("RefuseInvitation")["score"]);
				Assert.DoesNotContain("Oakhollow", play.Screen());

				// Accepting asks for confirmation, then sends both the city id and that last part.
				play.Do("click CityInviteControl/acceptButton", "wait 0.5", "click ConfirmPopupControl/confirmButton", "wait 1");
				JsonObject sent = play.Sent("AcceptCityInvite");
				Assert.Equal("city2", (string)sent["cityId"]);
				Assert.Equal("1700000001", (string)sent["score"]);
				Assert.DoesNotContain("CityInvitesControl", play.Screen());
				Assert.Contains("CitySlotsControl/nameTxt: Stonegate", play.Screen());
			}
		}

		/// <summary>
		/// The members' list, then the first empty card's invitation prompt with the name typed.
		/// </summary>
		static void Invite(Play play, string name)
		{
			ToCity(play);
			play.Do("click cityMembers", "wait 1");
			// With CityPlayer's two members filling the first two cards, the third card is the
			// first empty one, and its call to action is the invite.
			Assert.Contains("NeighbourCardControl[3]/emptyContent/emptyCallToActionText: invite", play.Screen());
			play.Do("click NeighbourCardControl[3]/selectionButton", "wait 0.5", "type TextInputPopupControl/inputField " + name,
				"click TextInputPopupControl/acceptButton", "wait 0.5");
		}

		[Fact]
		public void InvitingAMemberSendsTheTypedNameInLowerCase()
		{
			// On city_invite_success the game shows no info message, which is what the last
			// assertion checks.
			string replies = "{\"InviteCityMember\":[{\"event\":\"CityActionEvent\",\"data\":{\"msg\":\"city_invite_success\"}}]}";
			using (Play play = new Play(CityPlayer(), replies))
			{
				Invite(play, "Bob");
				// The name typed as "Bob" arrives as "bob".
				Assert.Equal("bob", (string)play.Sent("InviteCityMember")["memberName"]);
				Assert.DoesNotContain("TextInputPopupControl", play.Screen());
				Assert.DoesNotContain("InfoPanel/messageText", play.Screen());
			}
		}

		// The server knows no such player
		[Fact]
		public void InvitingAnUnknownPlayerSaysSo()
		{
			string replies = "{\"InviteCityMember\":[{\"event\":\"CityActionEvent\",\"data\":{\"msg\":\"city_invite_invalid_user\"}}]}";
			using (Play play = new Play(CityPlayer(), replies))
			{
				Invite(play, "Nobody");
				play.Sent("InviteCityMember");
				Assert.Contains("InfoPanel/messageText: this invite is not valid.", play.Screen());
			}
		}

		// The settings' friends button in the city invites every friend the Facebook dialog picks
		[Fact]
		public void TheFriendsButtonInTheCityInvitesEachFacebookFriend()
		{
			// signIn false stops the constructor after the server addresses are typed, so the test
			// can write facebook.json before choosing the Facebook sign-in.
			using (Play play = new Play(CityPlayer(), "{}", false))
			{
				// Written into the persistent folder of the game just built, so this login signs
				// in as the Facebook user with friends fb2 and fb3.
				Play.FacebookUser("fb2", "fb3");
				play.Do("click buttonFacebook");
				Assert.True(play.session.RunUntil(Play.InWorkshop, 60f), "reaches the workshop\n" + play.Screen());
				ToCity(play);
				play.Do("click buttonSettings", "wait 1", "click friendsButton", "wait 1");
				// Sent with count 2 waits for both invites and returns the last one, fb3. Commands
				// keeps arrival order, so fb2 came first.
				Assert.Equal("fb3", (string)play.Sent("InviteCityMember", 2)["facebookId"]);
				Assert.Equal("fb2", (string)play.Commands("InviteCityMember")[0]["facebookId"]);
				Assert.Contains("InfoPanel/messageText: friend request sent", play.Screen());
			}
		}

		// The mayor (most votes) sets the lowest level that may join (0 to 40; 0 is a private city),
		// makes the city private and public again
		[Fact]
		public void TheMayorSetsTheCitysMinimumLevelOrMakesItPrivateAndPublicAgain()
		{
			// Both votes go to player1, so the player is mayor and the navigation shows the mayor
			// button.
			using (Play play = new Play(CityPlayer("player1", "player1")))
			{
				ToCity(play);
				play.Do("click NavigationControl/mayor", "wait 1");
				Assert.Contains("MayorCityControl/minPlayerLevelInput: [input] 3", play.Screen());

				// Each typed level is sent at once, so every Sent below waits for one more
				// SetCityMinLevel than before.
				play.Do("type MayorCityControl/minPlayerLevelInput 12", "wait 0.5");
				Assert.Equal(12, (long)play.Sent("SetCityMinLevel")["minLevel"]);

				// 55 is above the allowed range and is sent and shown as 40, the top of the range.
				play.Do("type MayorCityControl/minPlayerLevelInput 55", "wait 0.5");
				Assert.Equal(40, (long)play.Sent("SetCityMinLevel", 2)["minLevel"]);
				Assert.Contains("MayorCityControl/minPlayerLevelInput: [input] 40", play.Screen());

				// Private sends minimum level 0 and disables the level input.
				play.Do("click MayorCityControl/privateButton", "wait 0.5");
				Assert.Equal(0, (long)play.Sent("SetCityMinLevel", 3)["minLevel"]);
				Assert.Contains("MayorCityControl/privateButton/buttonText: on", play.Screen());
				Assert.Contains("MayorCityControl/minPlayerLevelInput: [input] [disabled] 0", play.Screen());

				// a second press makes it public again: the level can be set once more
				play.Do("click MayorCityControl/privateButton", "wait 0.5", "type MayorCityControl/minPlayerLevelInput 8", "wait 0.5");
				// After the second press the input takes a level again, and 8 goes out as the
				// fourth SetCityMinLevel.
				Assert.Equal(8, (long)play.Sent("SetCityMinLevel", 4)["minLevel"]);
				Assert.Contains("MayorCityControl/privateButton/buttonText: off", play.Screen());
			}
		}

		// Only the mayor has the settings
		[Fact]
		public void AMemberWhoIsNotMayorHasNoMayorButton()
		{
			// With the default votes, alice is mayor, so the player gets the members button but
			// not the mayor's.
			using (Play play = new Play(CityPlayer()))
			{
				ToCity(play);
				Assert.Contains("NavigationControl/cityMembers: [button]", play.Screen());
				Assert.DoesNotContain("NavigationControl/mayor", play.Screen());
			}
		}

		/// <summary>
		/// The members' list, then alice's card (her profile, asked with GetUserInfo).
		/// </summary>
		static void ToAlice(Play play)
		{
			ToCity(play);
			play.Do("click cityMembers", "wait 1");
			// The first card is alice, the level-7 member, ahead of player1 at level 6.
			Assert.Contains("NeighbourCardControl/cityMemberContent/playerName: alice", play.Screen());
			play.Do("click NeighbourCardControl/selectionButton", "wait 1");
			// Opening another member's card fetches their profile with GetUserInfo.
			Assert.Equal("alice", (string)play.Sent("GetUserInfo")["playername"]);
			Assert.Contains("DetailShopkeeperControl/playerName: alice", play.Screen());
		}

		// A member's profile pages through the members by level, round the ends; another's is fetched, one's own is not
		[Fact]
		public void AMembersProfilePagesThroughTheMembersByLevel()
		{
			JsonObject player = CityPlayer();
			// carol at level 5 makes the level order alice (7), player1 (6), carol (5).
			player["city"]["members"].AsArray().Add(JsonNode.Parse(Member("player3", "carol", 5, "", 900)));
			using (Play play = new Play(player))
			{
				ToAlice(play);
				// Going back from alice, the first member, wraps round to carol, the last, whose
				// profile is fetched as the second GetUserInfo.
				play.Do("click DetailShopkeeperControl/prevCityMember", "wait 0.5");
				Assert.Equal("carol", (string)play.Sent("GetUserInfo", 2)["playername"]);
				Assert.Contains("DetailShopkeeperControl/playerName: carol", play.Screen());

				// From carol, next wraps to alice (fetched again, the third GetUserInfo), then
				// goes on to player1, the player's own profile, which is not fetched.
				play.Do("click DetailShopkeeperControl/nextCityMember", "wait 0.5", "click DetailShopkeeperControl/nextCityMember", "wait 0.5");
				Assert.Contains("DetailShopkeeperControl/playerName: player1", play.Screen());
				Assert.DoesNotContain("skCityMemberControl/visitButton", play.Screen());
				// Three fetches in all: alice, carol and alice again.
				Assert.Equal(3, play.Commands("GetUserInfo").Count);
			}
		}

		// A vote goes to the member shown; the reply's members give the count
		[Fact]
		public void AVoteForAMemberSendsTheirIdAndShowsTheNewCount()
		{
			// The reply has both members voting for player2, which is the count of 2 the profile
			// must show afterwards.
			string replies = "{\"VoteForMayor\":[{\"event\":\"UpdateCityEvent\",\"data\":{\"members\":["
				+ Member("player1", "player1", 6, "player2", 1500) + "," + Member("player2", "alice", 7, "player2", 250000) + "]}}]}";
			using (Play play = new Play(CityPlayer(), replies))
			{
				ToAlice(play);
				// Before the vote, alice holds only her own vote. The player is not mayor, so
				// there is no kick button.
				Assert.Contains("skCityMemberControl/vote: 1", play.Screen());
				Assert.DoesNotContain("kickButton", play.Screen());

				play.Do("click skCityMemberControl/voteButton", "wait 1");
				Assert.Equal("player2", (string)play.Sent("VoteForMayor")["memberId"]);
				Assert.Contains("skCityMemberControl/vote: 2", play.Screen());
			}
		}

		// Voting again for the member already voted for takes the vote back (a vote for oneself)
		[Fact]
		public void VotingAgainForTheSameMemberWithdrawsTheVote()
		{
			// Both the city's member entry and the user's own vote field say player2, so the game
			// sees a vote for alice already cast.
			JsonObject player = CityPlayer("player2");
			player["user"]["vote"] = "player2";
			using (Play play = new Play(player))
			{
				ToAlice(play);
				play.Do("click skCityMemberControl/voteButton", "wait 1");
				// Withdrawing is sent as a vote for the player's own id.
				Assert.Equal("player1", (string)play.Sent("VoteForMayor")["memberId"]);
			}
		}

		// Votes that move the mayorship take the kick button from the open profile
		[Fact]
		public void TheKickButtonGoesWhenTheMayorshipMoves()
		{
			using (Play play = new Play(CityPlayer("player1", "player1")))
			{
				ToAlice(play);
				Assert.Contains("skCityMemberControl/kickButton", play.Screen());

				// Pushed with no request from the game: both votes now go to alice, the mayorship
				// moves to her, and the open profile loses its kick button.
				play.Push("{\"event\":\"UpdateCityEvent\",\"data\":{\"members\":["
					+ Member("player1", "player1", 6, "player2", 1500) + "," + Member("player2", "alice", 7, "player2", 250000) + "]}}");
				Assert.DoesNotContain("kickButton", play.Screen());
			}
		}

		// A profile fetched while its player is signed in reads online
		[Fact]
		public void AProfileFetchedWhileSignedInReadsOnline()
		{
			// Moves the signin time past the signout time, so this fetched profile reads as signed
			// in.
			string alice = Member("player2", "alice", 7, "", 250000).Replace("2025-03-01T10:00:00Z", "2025-03-01T13:00:00Z");
			using (Play play = new Play(CityPlayer(), "{\"GetUserInfo\":[{\"event\":\"GetUserInfoEvent\",\"data\":" + alice + "}]}"))
			{
				ToAlice(play);
				Assert.Contains("skCityMemberControl/lastActive: online", play.Screen());
			}
		}

		// The mayor kicks a member
		[Fact]
		public void TheMayorKicksAMemberWhoLeavesTheList()
		{
			// The reply leaves only player1, with pop 1 and cap 20, which the members' list shows
			// as "1 / 20".
			string replies = "{\"KickCityMember\":[{\"event\":\"UpdateCityEvent\",\"data\":{\"pop\":1,\"free\":3,\"members\":["
				+ Member("player1", "player1", 6, "player1", 1500) + "]}}]}";
			using (Play play = new Play(CityPlayer("player1", "player1"), replies))
			{
				ToAlice(play);
				play.Do("click skCityMemberControl/kickButton", "wait 1");
				JsonObject sent = play.Sent("KickCityMember");
				// The kick sends both the member's id and name.
				Assert.Equal("player2", (string)sent["memberId"]);
				Assert.Equal("alice", (string)sent["memberName"]);
				Assert.DoesNotContain("DetailShopkeeperControl", play.Screen());
				Assert.DoesNotContain("playerName: alice", play.Screen());
				Assert.Contains("CardsListHalfControl/infoTextCount: 1 / 20", play.Screen());
			}
		}

		/// <summary>
		/// The server's answer to VisitUser: alice's shop, the sample shop with its third crafting
		/// slot open.
		/// </summary>
		static string AlicesShop()
		{
			// Alice's shop is the sample player's own user data renamed, so the visit shows a
			// familiar shop with one change.
			JsonObject alice = Play.SamplePlayer()["user"].AsObject();
			alice["id"] = "player2";
			alice["name"] = "alice";
			alice["playername"] = "alice";
			// The third crafting slot unlocked is the one difference from the sample shop; the
			// visit checks it through CraftingSlotControl[3]'s idle text.
			alice["slots"][2]["locked"] = false;
			// Returns a bare property with no braces, so callers can wrap it alone or join it with
			// ChatChannels in one replies object.
			return "\"VisitUser\":[{\"event\":\"UpdateVisitingUser\",\"data\":" + alice.ToJsonString() + "}]";
		}

		// A member's shop is visited, then the exit leads back to the city
		[Fact]
		public void AMembersShopIsVisitedAndTheExitLeadsBackToTheCity()
		{
			using (Play play = new Play(CityPlayer(), "{" + AlicesShop() + "}"))
			{
				ToAlice(play);
				play.Do("click skCityMemberControl/visitButton");
				Assert.Equal("alice", (string)play.Sent("VisitUser")["playername"]);
				// Visiting changes layout over several frames, so the test waits for LayoutVisit
				// rather than a fixed time.
				Assert.True(play.session.RunUntil(() => Play.game.views.IsInReadyLayout<LayoutVisit>(), 10f), "in alice's shop\n" + play.Screen());
				play.Do("wait 1");
				Assert.Contains("ViewVisit/CraftingSlotsControl/content/CraftingSlotControl[3]/idleText: craft", play.Screen());
				// The visited shop shows without the player's own HUD.
				Assert.DoesNotContain("PlayerHudControl", play.Screen());

				play.Do("click ViewVisit/exitButton");
				Assert.True(play.session.RunUntil(() => Play.game.views.IsInReadyLayout<LayoutCity>(), 10f), "back in the city\n" + play.Screen());
				play.Do("wait 1");
				Assert.Contains("CitySlotsControl/nameTxt: Rivermoor", play.Screen());
			}
		}

		[Fact]
		public void ThePlayersButtonShowsTheirProfile()
		{
			JsonObject player = Play.SamplePlayer();
			// With 120 xp the profile shows 120 / 300 toward level 3.
			player["user"]["xp"] = 120;
			using (Play play = new Play(player))
			{
				play.Do("click PlayerHudControl/buttonPlayer", "wait 1");
				Assert.Contains("DetailShopkeeperControl/playerNameTag: Tester", play.Screen());
				Assert.Contains("DetailShopkeeperControl/progressText: 120 / 300", play.Screen());
				Assert.Contains("DetailShopkeeperControl/userNextLevel: 3", play.Screen());

				play.Do("click DetailShopkeeperControl/exitButton", "wait 1");
				Assert.DoesNotContain("DetailShopkeeperControl", play.Screen());
			}
		}

		// The profile opens on the achievement to claim; the claim shows the next tier
		[Fact]
		public void ClaimingAnAchievementSendsItsUidAndShowsTheNextTier()
		{
			JsonObject player = Play.SamplePlayer();
			// One achievement, unclaimed, so the profile opens on it with its claim button.
			player["user"]["achievements"] = JsonNode.Parse("[{\"uid\":\"cave1\",\"claimed\":false}]");
			string replies = "{\"ClaimReward\":[{\"event\":\"AchievementClaimRewardEvent\",\"data\":{\"uid\":\"cave1\",\"claimed\":true}},"
				+ "{\"event\":\"GemsChangeEvent\",\"data\":{\"gems\":55}}]}";
			using (Play play = new Play(player, replies))
			{
				play.Do("click PlayerHudControl/buttonPlayer", "wait 1");
				Assert.Contains("DetailShopkeeperAchievementControl/achievementDescription: clear the cave 1 times", play.Screen());
				Assert.DoesNotContain("DetailShopkeeperAchievementControl[2]/claimButton", play.Screen());

				play.Do("click DetailShopkeeperAchievementControl/claimButton", "wait 2");
				Assert.Equal("cave1", (string)play.Sent("ClaimReward")["uid"]);
				// The reply marks cave1 claimed, and the same row then shows the next tier, 5
				// clears, with nothing to claim.
				Assert.Contains("DetailShopkeeperAchievementControl/achievementDescription: clear the cave 5 times", play.Screen());
				Assert.DoesNotContain("DetailShopkeeperAchievementControl/claimButton", play.Screen());
				Assert.Contains("PlayerHudControl/textGems: 55", play.Screen());
			}
		}

		// An equipped part is taken off (equipping and buying have no path in the code)
		[Fact]
		public void AnEquippedShopkeeperPartIsTakenOff()
		{
			// The reply clears hair, so the item that was equipped reads as owned afterwards and
			// the second item reads as equipped.
			string replies = "{\"UnequipShopkeeperCustomization\":[{\"event\":\"ShopkeeperUpdateEvent\",\"data\":{\"hair\":null}}]}";
			using (Play play = new Play(null, replies))
			{
				play.Do("click PlayerHudControl/buttonPlayer", "wait 1", "click DetailShopkeeperControl/userPanel/avatarTabButton", "wait 1");
				Assert.Contains("DetailShopkeeperCustomizationControl/contextText: equipped", play.Screen());

				play.Do("click DetailShopkeeperCustomizationControl/selectionButton", "wait 1");
				// Unequipping is sent by family, not by item.
				Assert.Equal("hair", (string)play.Sent("UnequipShopkeeperCustomization")["family"]);
				Assert.Contains("DetailShopkeeperCustomizationControl/contextText: owned", play.Screen());
				Assert.Contains("DetailShopkeeperCustomizationControl[2]/contextText: equipped", play.Screen());
			}
		}

		// The richest players first; a row opens that player's profile
		[Fact]
		public void TheRankingsListTheRichestAndARowOpensThatPlayersProfile()
		{
			string replies = "{\"GetRankings\":[{\"event\":\"GetRankingsEvent\",\"data\":{\"ranks\":["
				+ "{\"rank\":1,\"name\":\"alice#2\",\"score\":250000},{\"rank\":2,\"name\":\"bob#3\",\"score\":120000}]}}],"
				+ "\"GetUserInfo\":[{\"event\":\"GetUserInfoEvent\",\"data\":" + Member("player2", "alice", 7, "", 250000) + "}]}";
			using (Play play = new Play(null, replies))
			{
				play.Do("click PlayerHudControl/buttonRankings", "wait 1");
				JsonObject sent = play.Sent("GetRankings");
				// The rankings open on the richest list, starting from rank 0.
				Assert.Equal("Rankings:Users:Richest", (string)sent["ranking"]);
				Assert.Equal(0, (long)sent["rank"]);
				Assert.Contains("RankingsControl/content/RankingControl/nameTxt: alice", play.Screen());
				// The name is shown without its "#" suffix, and 250,000 is shown as 250K.
				Assert.Contains("RankingsControl/content/RankingControl/scoreTxt: 250K", play.Screen());
				Assert.Contains("RankingsControl/content/RankingControl[2]/nameTxt: bob", play.Screen());

				play.Do("click RankingControl/selectionButton", "wait 1");
				play.Sent("GetUserInfo");
				// The profile is asked for by the full ranked name, suffix included. The reply is
				// level-7 alice, so the next level shows as 8.
				Assert.Equal("alice#2", (string)play.Commands("GetUserInfo")[0]["playername"]);
				Assert.Contains("DetailShopkeeperControl/playerName: alice", play.Screen());
				Assert.Contains("DetailShopkeeperControl/userNextLevel: 8", play.Screen());
			}
		}

		/// <summary>
		/// The chat server's answer to ChatConnect: the world (0) and city (1) channels' populations.
		/// </summary>
		const string ChatChannels = "\"ChatConnect\":[{\"event\":\"ChatChannelEvent\",\"data\":{\"type\":0,\"pop\":12}},"
			+ "{\"event\":\"ChatChannelEvent\",\"data\":{\"type\":1,\"pop\":2}}]";

		// A line to the world channel, one to the city's, and a line from another player
		[Fact]
		public void ChatLinesGoToTheTabsChannelAndIncomingLinesAreListed()
		{
			using (Play play = new Play(CityPlayer(), "{" + ChatChannels + "}"))
			{
				ToCity(play);
				play.Do("click NavigationControl/chat", "wait 1");
				Assert.Contains("ChatControl/populationText: 12", play.Screen());

				play.Do("type ChatControl/inputField Hello world", "click ChatControl/sendButton", "wait 0.5");
				JsonObject sent = play.Sent("ChatMessage");
				Assert.Equal("Hello world", (string)sent["text"]);
				// The world tab sends target type 0 and no target id.
				Assert.Equal(0, (long)sent["targetType"]);
				Assert.Null(sent["targetId"]);
				// A sent line clears the input field.
				Assert.Contains("ChatControl/inputField: [input]\n", play.Screen());

				play.Do("click ChatControl/cityTab", "wait 0.5", "type ChatControl/inputField Hello city", "click ChatControl/sendButton", "wait 0.5");
				sent = play.Sent("ChatMessage", 2);
				Assert.Equal("Hello city", (string)sent["text"]);
				// The city tab sends target type 1, with the city's uid as the target.
				Assert.Equal(1, (long)sent["targetType"]);
				Assert.Equal("city1", (string)sent["targetId"]);

				// An incoming city line, pushed as the server would push it, is added to the open
				// chat list without its sender's "#" suffix.
				play.Push("{\"event\":\"ChatEvent\",\"data\":{\"time\":1700000000000,\"type\":1,\"id\":\"player2\",\"name\":\"alice#2\",\"city\":\"city1\",\"text\":\"Welcome!\",\"level\":7}}");
				Assert.Contains("ChatControl/listView/content/ChatPlayerControl/playerName: alice", play.Screen());
				Assert.Contains("ChatControl/listView/content/ChatPlayerControl/text: Welcome!", play.Screen());
			}
		}

		// The code's own checks: no empty line, no city tab without a city
		[Fact]
		public void AnEmptyChatLineIsNotSentAndThereIsNoCityTabWithoutACity()
		{
			// The sample player is in no city, so the chat's city tab is disabled.
			using (Play play = new Play(null, "{" + ChatChannels + "}"))
			{
				play.Do("click NavigationControl/chat", "wait 1");
				Assert.Contains("ChatControl/cityTab: [button] [disabled]", play.Screen());

				// The quoted empty string types nothing into the field, and send then sends
				// nothing.
				play.Do("type ChatControl/inputField \"\"", "click ChatControl/sendButton", "wait 0.5");
				Assert.Empty(play.Commands("ChatMessage"));
			}
		}

		// From the chat, a line's options (shown once the line is picked) visit its sender's shop
		[Fact]
		public void AChatLinesOptionsVisitTheSendersShop()
		{
			// One replies object holds both the chat channels and alice's shop, which is why
			// AlicesShop returns an unbraced property.
			using (Play play = new Play(CityPlayer(), "{" + ChatChannels + "," + AlicesShop() + "}"))
			{
				ToCity(play);
				play.Do("click NavigationControl/chat", "wait 1");
				// The sender's name arrives capitalised.
				play.Push("{\"event\":\"ChatEvent\",\"data\":{\"time\":1700000000000,\"type\":0,\"id\":\"player2\",\"name\":\"Alice#2\",\"text\":\"Come and see\",\"level\":7}}");
				Assert.Contains("ChatPlayerControl/text: Come and see", play.Screen());
				Assert.DoesNotContain("ChatPlayerControl/optionsPanel", play.Screen());

				// Picking the line opens its options: visit and report, but no invite.
				play.Do("click ChatPlayerControl/selectionButton", "wait 0.5");
				Assert.Contains("ChatPlayerControl/optionsPanel/visitButton: [button]", play.Screen());
				Assert.Contains("ChatPlayerControl/optionsPanel/reportButton: [button]", play.Screen());
				Assert.DoesNotContain("ChatPlayerControl/optionsPanel/inviteButton", play.Screen());

				// Reporting the sender asks for the offence and sends it
				play.Do("click ChatPlayerControl/optionsPanel/reportButton", "wait 0.5", "click ConfirmSmallControl/confirmButton", "wait 0.5",
					"click ChatReportPopupControl/reportSpamButton", "wait 0.5");
				// Report asks for confirmation, then for the offence. The spam choice sends
				// offence id 2 with the sender's id, and the report button is then disabled.
				JsonObject report = play.Sent("ReportPlayer");
				Assert.Equal("player2", (string)report["playerId"]);
				Assert.Equal(2, (int)report["offenseId"]);
				Assert.Contains("ChatPlayerControl/optionsPanel/reportButton: [button] [disabled]", play.Screen());

				play.Do("click ChatPlayerControl/optionsPanel/visitButton");
				// The visit asks for the sender's name in lower case.
				Assert.Equal("alice#2", (string)play.Sent("VisitUser")["playername"]);
				Assert.True(play.session.RunUntil(() => Play.game.views.IsInReadyLayout<LayoutVisit>(), 10f), "in alice's shop\n" + play.Screen());
				play.Do("wait 1");
				// Entering the visit closes the chat.
				Assert.DoesNotContain("ChatControl", play.Screen());
				Assert.Contains("ViewVisit/CraftingSlotsControl/content/CraftingSlotControl[3]/idleText: craft", play.Screen());
			}
		}
	}
}
