using System.IO;
using System.Text.Json.Nodes;
using Bellanor;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The start (A2, A3): the dev options pointed at the server stand-in and kept for the next
	/// start, the device sign-in, and what the player sees when the server refuses or cannot be
	/// reached.
	/// </summary>
	public class StartTests
	{
		[Fact]
		public void DeviceSignInReachesTheWorkshopWithThePlayersHud()
		{
			JsonObject player = Play.SamplePlayer();
			player["user"]["gold"] = 1234;
			using (Play play = new Play(player))
			{
				JsonObject authorize = play.Sent("Authorize");
				Assert.Equal("device", (string)authorize["authType"]);
				Assert.False(string.IsNullOrEmpty((string)authorize["deviceId"]));
				Assert.Contains("PlayerHudControl/textGold: 1,234", play.Screen());
				Assert.Contains("PlayerHudControl/textName: player1", play.Screen());
			}
		}

		[Fact]
		public void TheNextStartShowsTheDevOptionsOfTheLastSignIn()
		{
			using (Play play = new Play())
			{
				string persistent = EngineLoop.PersistentDataPath;
				play.session.End();
				EngineLoop.Reset();
				HostScene.Build(Play.data, persistent);
				new HostSession(TextWriter.Null, false).RunSeconds(1f);
				Assert.Contains("textServer: [input] " + play.server.url, play.Screen());
				Assert.Contains("textDataServer: [input] " + HostScene.FileUrl(Play.data), play.Screen());
			}
		}

		[Theory]
		[InlineData("serverDown", "server down")]
		[InlineData("unknown", "invalid account")]
		public void ASignInErrorShowsItsReasonAndTheDevOptionsStay(string reason, string shown)
		{
			string replies = "{\"Authorize\":[{\"event\":\"SignInErrorEvent\",\"data\":{\"reason\":\"" + reason + "\",\"estimateTime\":0}}]}";
			using (Play play = new Play(null, replies, false))
			{
				play.Do("click buttonDeviceId", "wait 2");
				Assert.Contains("OKPopupControl/description: " + shown, play.Screen());
				Assert.False(Play.InWorkshop());
				play.Do("click OKPopupControl/okButton", "wait 1");
				Assert.Contains("textServer: [input] " + play.server.url, play.Screen());
			}
		}

		[Fact]
		public void AnUnreachableServerSaysSoThenTheNextTrySignsIn()
		{
			using (Play play = new Play(null, "{}", false))
			{
				play.server.Stop();
				play.Do("click buttonDeviceId", "wait 5");
				Assert.Contains("OKPopupControl/topTitle: cannot connect", play.Screen());

				play.server.Start();
				play.Do("click OKPopupControl/okButton", "click buttonDeviceId");
				Assert.True(play.session.RunUntil(Play.InWorkshop, 60f), "signs in on the second try");
			}
		}
	}
}
