using System.IO;
using System.Text.Json.Nodes;
using Bellanor;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The start: the start options of a release build, the dev options pointed at the
	/// server stand-in and kept for the next start, the device and Facebook sign-ins, the Facebook
	/// sign-out, and what the player sees when the server refuses or cannot be reached.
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

		// A release build opens on the start options; their Facebook button without facebook.json
		// is refused and brings the player back to them, and Play signs in with the device.
		[Fact]
		public void TheStartOptionsPlaySignsInWithTheDeviceAfterAFacebookRefusal()
		{
			using (Play play = new Play(release: true))
			{
				play.Do("click ControlStartOptions/buttonFacebook", "wait 2");
				Assert.Contains("OKPopupControl/description: invalid account", play.Screen());
				play.Do("click OKPopupControl/okButton", "wait 1");
				Assert.Contains("ControlStartOptions/buttonStart/buttonText: play", play.Screen());
				Assert.Empty(play.Commands("Authorize"));

				play.Do("click ControlStartOptions/buttonStart");
				Assert.True(play.session.RunUntil(Play.InWorkshop, 60f), "reaches the workshop\n" + play.Screen());
				JsonObject authorize = play.Sent("Authorize");
				Assert.Equal("device", (string)authorize["authType"]);
				Assert.False(string.IsNullOrEmpty((string)authorize["deviceId"]));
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

		/// <summary>
		/// The dev options' Facebook button, with facebook.json written, up to the workshop.
		/// </summary>
		static void FacebookSignIn(Play play)
		{
			Play.FacebookUser();
			play.Do("click buttonFacebook");
			Assert.True(play.session.RunUntil(Play.InWorkshop, 60f), "reaches the workshop\n" + play.Screen());
			play.Do("wait 1");
		}

		// Without facebook.json nobody signs in to Facebook; with it the file's token is sent.
		[Fact]
		public void TheFacebookButtonSignsInWithTheFilesTokenOnceThereIsOne()
		{
			using (Play play = new Play(null, "{}", false))
			{
				play.Do("click buttonFacebook", "wait 2");
				Assert.Contains("OKPopupControl/description: invalid account", play.Screen());
				play.Do("click OKPopupControl/okButton", "wait 1");
				Assert.Empty(play.Commands("Authorize"));

				FacebookSignIn(play);
				JsonObject authorize = play.Sent("Authorize");
				Assert.Equal("facebook", (string)authorize["authType"]);
				Assert.Equal("fb-token-1", (string)authorize["token"]);
			}
		}

		[Fact]
		public void SigningOutOfFacebookFromTheSettingsReturnsToTheLoginScreen()
		{
			using (Play play = new Play(null, "{}", false))
			{
				FacebookSignIn(play);
				play.Do("click buttonSettings", "wait 1", "click facebookButton", "wait 1");
				Assert.Contains("OkCancelPopupControl/description: sign out?\\nAnn", play.Screen());
				play.Do("click OkCancelPopupControl/okButton");
				Assert.True(play.session.RunUntil(() => Play.game.gameMachine.state is StateLogin && play.Screen().Contains("ControlDevOptions/buttonDeviceId"), 10f),
					"back at the login screen\n" + play.Screen());

				// Facebook is signed out too: after a device sign-in the settings offer to sign in.
				play.Do("click buttonDeviceId");
				Assert.True(play.session.RunUntil(Play.InWorkshop, 60f), "signs in with the device\n" + play.Screen());
				play.Do("wait 1", "click buttonSettings", "wait 1");
				Assert.Contains("setupPanel/facebookButton/buttonText: sign in", play.Screen());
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
