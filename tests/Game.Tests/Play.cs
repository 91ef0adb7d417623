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
	/// The game as a player starts it: the host's scene, the server stand-in on a free loopback
	/// port with a player (the sample player, as the test changes it) and the replies the test
	/// gives, the dev options pointed at both, the device sign-in, the workshop. Host lines drive
	/// it as the host does; any exception in the game's log fails the test.
	/// </summary>
	public sealed class Play : IDisposable
	{
		public static readonly string data = HostScene.FindDataFolder(AppContext.BaseDirectory);

		public readonly StandInServer server;
		public readonly HostSession session;
		readonly string _folder = Path.Combine(Path.GetTempPath(), "play-" + Guid.NewGuid().ToString("N"));
		readonly string _repliesFile;
		readonly StringWriter _output = new StringWriter();
		readonly StringWriter _log = new StringWriter();
		readonly List<JsonObject> _sent = new List<JsonObject>();

		/// <summary>
		/// The sample player's sign-in data (stubs/Server/player.json), to change for a test.
		/// </summary>
		public static JsonObject SamplePlayer()
		{
			return JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(data), "stubs", "Server", "player.json"))).AsObject();
		}

		/// <summary>
		/// Signs in with the player (the sample player by default) and waits in the workshop.
		/// replies: the server's replies file ({"Command":[{"event":...,"data":...}]}). release: a
		/// release build the host points at the server, left on its start options.
		/// </summary>
		public Play(JsonObject player = null, string replies = "{}", bool signIn = true, bool release = false)
		{
			EngineLoop.Reset();
			EngineLoop.Log = _log;
			Directory.CreateDirectory(_folder);
			string playerFile = Path.Combine(_folder, "player.json");
			File.WriteAllText(playerFile, (player ?? SamplePlayer()).ToJsonString());
			_repliesFile = Path.Combine(_folder, "replies.json");
			File.WriteAllText(_repliesFile, replies);

			server = new StandInServer(FreePort(), playerFile, _repliesFile);
			server.log = TextWriter.Null;
			server.onCommand += (name, json) => {
				lock (_sent)
					_sent.Add(JsonNode.Parse(json).AsObject());
			};
			server.Start();

			HostScene.Build(data, Path.Combine(_folder, "persistent"), release ? server.url : null);
			session = new HostSession(_output, false);
			Do("wait 1");
			if (release)
				return;
			Do("type textServer " + server.url,
				"type textDataServer " + HostScene.FileUrl(data));
			if (!signIn)
				return;
			Do("click buttonDeviceId");
			Assert.True(session.RunUntil(InWorkshop, 60f), "reaches the workshop\n" + _log);
			Do("wait 2");
		}

		/// <summary>
		/// Writes facebook.json in the persistent folder: the Facebook stand-in's next login signs in
		/// as Ann (id fb1, token fb-token-1) with these friends.
		/// </summary>
		public static void FacebookUser(params string[] friends)
		{
			JsonObject user = new JsonObject { ["id"] = "fb1", ["name"] = "Ann", ["token"] = "fb-token-1",
				["friends"] = new JsonArray(friends.Select(f => (JsonNode)f).ToArray()) };
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "facebook.json"), user.ToJsonString());
		}

		public static Bellanor.Game game { get { return Bellanor.Game.instance; } }

		public static bool InWorkshop()
		{
			return game != null && game.gameMachine != null && game.gameMachine.state is StateWorkshop
				&& game.views.IsInReadyLayout<LayoutWorkshop>();
		}

		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Carries out host lines (click, type, hold, drag, key, wait...), running the frames a wait
		/// asks for; each line must take, and the game's log must hold no exception.
		/// </summary>
		public void Do(params string[] lines)
		{
			foreach (string line in lines)
			{
				int before = _output.GetStringBuilder().Length;
				session.Execute(line);
				while (session.waitFrames > 0)
					session.Frame();
				string said = _output.GetStringBuilder().ToString(before, _output.GetStringBuilder().Length - before);
				Assert.False(said.Contains("\n! "), line + " failed:\n" + said + "\nscreen:\n" + Screen());
				Assert.True(EngineLoop.Exceptions.Count == 0, "exception in the game's log after " + line + ":\n" + _log);
			}
		}

		/// <summary>
		/// The screen as the host prints it.
		/// </summary>
		public string Screen()
		{
			return UiHost.Screen();
		}

		/// <summary>
		/// Runs frames until the server has received count messages of that command (at most five
		/// seconds of game time) and returns the last.
		/// </summary>
		public JsonObject Sent(string command, int count = 1)
		{
			session.RunUntil(() => Commands(command).Count >= count, 5f);
			List<JsonObject> sent = Commands(command);
			Assert.True(sent.Count >= count, command + " sent " + count + " time(s); the server received: " + string.Join(", ", server.commands));
			return sent[sent.Count - 1];
		}

		public List<JsonObject> Commands(string command)
		{
			lock (_sent)
				return _sent.Where(m => (string)m["command"] == command).ToList();
		}

		/// <summary>
		/// What the server answers from now on ({"Command":[events]}).
		/// </summary>
		public void Replies(string replies)
		{
			File.WriteAllText(_repliesFile, replies);
		}

		/// <summary>
		/// Pushes an event ({"event":NAME,"data":{...}}) to the game and runs a second of frames.
		/// </summary>
		public void Push(string json)
		{
			Assert.Equal(1, server.Push(json));
			Do("wait 1");
		}

		public void Dispose()
		{
			session.End();
			server.Stop();
			EngineLoop.Reset();
			EngineLoop.Log = Console.Error;
			try
			{
				Directory.Delete(_folder, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
