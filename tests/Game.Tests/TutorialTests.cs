using System.Collections.Generic;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The tutorials (L1, L2, I4): a new player's first crafting tutorial, skipping them all, and
	/// naming the player.
	/// </summary>
	public class TutorialTests
	{
		/// <summary>
		/// A player who has done no tutorial, with a blacksmith, iron and a metal workshop.
		/// </summary>
		static JsonObject NewPlayer()
		{
			JsonObject player = Play.SamplePlayer();
			JsonObject user = player["user"].AsObject();
			user["level"] = 1;
			user["xp"] = 0;
			user["tutorials"] = JsonNode.Parse("{\"f1\":0,\"f2\":0,\"f3\":0,\"f4\":0,\"f5\":0,\"f6\":0,\"f7\":0,\"f8\":0}");
			user["resources"] = JsonNode.Parse("[{\"uid\":\"wood\",\"stored\":12},{\"uid\":\"iron\",\"stored\":10}]");
			user["employees"] = JsonNode.Parse("[{\"index\":0,\"uid\":\"carpenter\",\"locked\":false},{\"index\":1,\"uid\":\"blacksmith\",\"locked\":false}]");
			user["modules"].AsArray().Add(JsonNode.Parse("{\"id\":\"m4\",\"family\":\"metalworking\",\"level\":1,\"inLimbo\":false,\"x\":3,\"y\":3,\"o\":0}"));
			user["modifier"]["iron_capacity"] = 20;
			user["modifier"]["metalworking"] = 12;
			user["modifier"]["metalworking_capacity"] = 12;
			return player;
		}

		[Fact]
		public void TheFirstCraftingTutorialLeadsToTheCraftAndSetsItsFlag()
		{
			using (Play play = new Play(NewPlayer()))
			{
				Assert.Contains("objectivesPanel/descriptionText: craft a knife", play.Screen());
				play.Do("button 0", "wait 1", "click CraftingSlotControl0", "wait 1",
					"click InventoryItemCardControl_Craft_knife/selectionButton", "wait 1");

				JsonObject craft = play.Sent("CraftItem");
				Assert.Equal("knife", (string)craft["object"]);
				Assert.Equal(0, (int)craft["slot"]);
				JsonObject flag = play.Sent("SetTutorial");
				Assert.Equal(8, (int)flag["flag"]);
				Assert.True((bool)flag["value"]);
				Assert.DoesNotContain("descriptionText: craft a knife", play.Screen());
			}
		}

		[Fact]
		public void SkippingAllSetsEveryFlagWord()
		{
			using (Play play = new Play(NewPlayer()))
			{
				play.Do("button 1", "wait 1", "click OkCancelPopupControl/okButton", "wait 1");
				List<JsonObject> flags = play.Commands("SetTutorial");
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
				play.Do("wait 3", "type inputField ab", "wait 1");
				Assert.Contains("acceptButton: [button] [disabled]", play.Screen());
				play.Do("type inputField Hero Smith", "wait 1", "click acceptButton", "wait 1");

				Assert.Equal("Hero Smith", (string)play.Sent("RenamePlayer")["name"]);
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
			string replies = "{\"RenamePlayer\":[{\"event\":\"PlayerNameEvent\",\"data\":{\"message\":\"invalid\",\"name\":\"\"}}]}";
			using (Play play = new Play(player, replies))
			{
				play.Do("wait 3", "type inputField Hero Smith", "wait 1", "click acceptButton", "wait 1");
				play.Sent("RenamePlayer");
				Assert.Contains("this name holds a character that is not allowed.", play.Screen());
			}
		}
	}
}
