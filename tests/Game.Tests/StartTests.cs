using System;
using System.Collections.Generic;
using System.IO;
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
	/// The start as a player sees it: the host's scene boots, the dev options screen is pointed at
	/// the stand-in server (in-process, on a free loopback port) and at data/, and the game signs
	/// in and reaches the workshop with the sample player.
	/// </summary>
	public class StartTests : IDisposable
	{
		readonly string _persistent = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
		readonly string _data = HostScene.FindDataFolder(AppContext.BaseDirectory);
		readonly string _previousPersistent = EngineLoop.PersistentDataPath;
		StandInServer _server;
		HostSession _session;

		public StartTests()
		{
			EngineLoop.Reset();
			EngineLoop.Log = TextWriter.Null;
		}

		public void Dispose()
		{
			if (_session != null)
				_session.End();
			if (_server != null)
				_server.Stop();
			EngineLoop.Reset();
			EngineLoop.PersistentDataPath = _previousPersistent;
			UnityEngine.Debug.isDebugBuild = false;
			if (Directory.Exists(_persistent))
				Directory.Delete(_persistent, true);
		}

		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		string PlayerFile()
		{
			return Path.Combine(Path.GetDirectoryName(_data), "stubs", "Server", "player.json");
		}

		StandInServer StartServer(int port)
		{
			StandInServer server = new StandInServer(port, PlayerFile());
			server.log = TextWriter.Null;
			return server.Start();
		}

		static bool InWorkshop()
		{
			return Bellanor.Game.instance != null && Bellanor.Game.instance.gameMachine != null
				&& Bellanor.Game.instance.gameMachine.state is StateWorkshop
				&& Bellanor.Game.instance.views.IsInReadyLayout<LayoutWorkshop>();
		}

		/// <summary>
		/// Boots the scene and fills the dev options with the server address and data/, then
		/// signs in with the device id.
		/// </summary>
		void BootAndSignIn(string serverUrl)
		{
			HostScene.Build(_data, _persistent);
			_session = new HostSession(TextWriter.Null, false);

			Assert.True(_session.RunUntil(() => UiHost.Find("textServer") != null, 10f), "the dev options screen shows");
			Assert.True(UiHost.Type("textServer", serverUrl));
			Assert.True(UiHost.Type("textDataServer", HostScene.FileUrl(_data)));
			Assert.True(UiHost.Click("buttonDeviceId"));
		}

		static string Exceptions()
		{
			List<string> lines = new List<string>();
			foreach (Exception e in EngineLoop.Exceptions)
				lines.Add(e.ToString());
			return string.Join("\n", lines);
		}

		[Fact]
		public void DevOptionsPointedAtTheServerReachTheWorkshop()
		{
			Assert.NotNull(_data);
			_server = StartServer(FreePort());

			BootAndSignIn(_server.url);

			Assert.True(_session.RunUntil(InWorkshop, 120f), "reaches StateWorkshop; script exceptions:\n" + Exceptions());
			Assert.Equal(StandInServer.AUTHORIZE_COMMAND, _server.commands[0]);
			Assert.Equal("device", Bellanor.Game.instance.gameCookie.GetString(Bellanor.AuthenticationManager.COOKIE_CURRENT_TYPE, string.Empty));
			Assert.True(Bellanor.Game.instance.ServerProcessMessage, "StatePlay turned the receive path back on");
			JsonNode player = JsonNode.Parse(File.ReadAllText(PlayerFile()))["user"];
			Assert.Equal((long)player["gold"], Bellanor.Game.instance.user.Gold.value);
			Assert.Equal(player["modules"].AsArray().Count, Bellanor.Game.instance.user.Modules.Count);
			Assert.True(EngineLoop.Exceptions.Count == 0, Exceptions());
		}

		[Fact]
		public void AnUnreachableServerGivesCannotConnectAndTheDevOptionsAgain()
		{
			Assert.NotNull(_data);
			int port = FreePort();
			string url = string.Format("ws://127.0.0.1:{0}", port);

			// Nothing listens on the port: the connection fails, the game goes back to the login
			// and says it cannot connect.
			BootAndSignIn(url);
			string title = "OKPopupControl/topTitle: " + Bellanor.Game.instance.text.GetText("cannot_connect");
			Assert.True(_session.RunUntil(() => UiHost.Screen().Contains(title), 20f), "cannot connect shows; screen:\n" + UiHost.Screen());
			Assert.Equal(url, UiHost.Find("textServer").GetComponent<InputField>().text);

			// The player closes the popup and tries again once the server is up.
			Assert.True(UiHost.Click("OKPopupControl/okButton"));
			_server = StartServer(port);
			Assert.True(UiHost.Click("buttonDeviceId"));
			Assert.True(_session.RunUntil(InWorkshop, 120f), "reaches StateWorkshop on the second try; script exceptions:\n" + Exceptions());
			Assert.Equal(StandInServer.AUTHORIZE_COMMAND, _server.commands[0]);
		}
	}
}
