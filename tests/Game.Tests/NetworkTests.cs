using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Bellanor;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The network layer as the game joins it: the host's scene signs in to the stand-in server,
	/// then server messages go through Game's own receive path (socket thread, queue, events,
	/// dispatch) and commands through its send queue.
	/// </summary>
	public class NetworkTests : IDisposable
	{
		readonly string _persistent = Path.Combine(Path.GetTempPath(), "network-tests-" + Guid.NewGuid().ToString("N"));
		readonly string _data = HostScene.FindDataFolder(AppContext.BaseDirectory);
		StandInServer _server;
		HostSession _session;

		public NetworkTests()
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

		/// <summary>
		/// Boots the scene, points the dev options at the stand-in server and signs in until the
		/// workshop shows and the receive path is on again.
		/// </summary>
		void SignIn()
		{
			string player = Path.Combine(Path.GetDirectoryName(_data), "stubs", "Server", "player.json");
			_server = new StandInServer(FreePort(), player);
			_server.log = TextWriter.Null;
			_server.Start();

			HostScene.Build(_data, _persistent);
			_session = new HostSession(TextWriter.Null, false);
			Assert.True(_session.RunUntil(() => UiHost.Find("textServer") != null, 10f), "the dev options screen shows");
			Assert.True(UiHost.Type("textServer", _server.url));
			Assert.True(UiHost.Type("textDataServer", HostScene.FileUrl(_data)));
			Assert.True(UiHost.Click("buttonDeviceId"));
			Assert.True(_session.RunUntil(() => Bellanor.Game.instance != null && Bellanor.Game.instance.gameMachine.state is StateWorkshop
				&& Bellanor.Game.instance.ServerProcessMessage, 60f), "signed in; script exceptions:\n" + Exceptions());
		}

		static string Exceptions()
		{
			return string.Join("\n", EngineLoop.Exceptions.Select(e => e.ToString()));
		}

		[Fact]
		public void PushedEventUpdatesUserAndFiresItsFieldListeners()
		{
			SignIn();
			User user = Bellanor.Game.instance.user;
			var changes = new List<FieldArg>();
			user.Gold.onChange += (sender, e) => changes.Add(e as FieldArg);
			long before = user.Gold;

			_server.Push("{\"event\":\"GoldChangeEvent\",\"data\":{\"gold\":" + (before + 250) + "}}");

			Assert.True(_session.RunUntil(() => changes.Count > 0, 5f), "the gold change reached the user");
			Assert.Equal(before + 250, (long)user.Gold);
			Assert.Equal(before + 250, (long)changes[0].valueNew);
			Assert.Equal(before, (long)changes[0].valueOld);
		}

		[Fact]
		public void ListUpdateKeepsTheElementsThatMatchById()
		{
			SignIn();
			City city = Bellanor.Game.instance.user.City;
			_server.Push("{\"event\":\"UpdateCityEvent\",\"data\":{\"members\":[{\"id\":\"a\",\"playername\":\"Ann\"},{\"id\":\"b\",\"playername\":\"Bob\"}]}}");
			Assert.True(_session.RunUntil(() => city.members.Count == 2, 5f));
			CityMember ann = city.members.Single(x => x.id == "a");
			int childChanges = 0;
			city.members.onChildChange += (sender, e) => childChanges++;

			_server.Push("{\"event\":\"UpdateCityEvent\",\"data\":{\"members\":[{\"id\":\"c\",\"playername\":\"Cid\"},{\"id\":\"a\",\"playername\":\"Anna\"}]}}");

			Assert.True(_session.RunUntil(() => city.members.Any(x => x.id == "c"), 5f));
			Assert.Same(ann, city.members.Single(x => x.id == "a"));
			Assert.Equal("Anna", ann.playername);
			Assert.DoesNotContain(city.members, x => x.id == "b");
			Assert.Equal(new[] { "c", "a" }, city.members.Select(x => x.id).ToArray());
			Assert.Equal(1, childChanges);
		}

		[Fact]
		public void CommandGoesOutAsTheJsonObjectTheServerReads()
		{
			SignIn();
			string received = null;
			_server.onCommand += (name, message) => { if (name == "SetFlag") received = message; };

			Bellanor.Game.instance.ServerSend("command", "SetFlag", "flag", 7, "value", true, "gold", Bellanor.Game.instance.user.Gold);

			Assert.True(_session.RunUntil(() => received != null, 5f), "the server got SetFlag");
			using (JsonDocument doc = JsonDocument.Parse(received))
			{
				JsonElement root = doc.RootElement;
				Assert.Equal("SetFlag", root.GetProperty("command").GetString());
				Assert.Equal(7, root.GetProperty("flag").GetInt32());
				Assert.True(root.GetProperty("value").GetBoolean());
				Assert.Equal((long)Bellanor.Game.instance.user.Gold, root.GetProperty("gold").GetInt64());
			}
			Assert.True(_session.RunUntil(() => Bellanor.Game.instance.webSocketAckdId == Bellanor.Game.instance.webSocketSendId, 5f), "the reply freed the send queue");
		}

		/// <summary>
		/// Counts down "steps" frames in its own machine, then stops.
		/// </summary>
		class CountdownEvent : SequentialNetworkEvent
		{
			[NetworkEventAttributeAlias("steps")]
			public long steps;
			public int initCount;

			protected override void Init()
			{
				base.Init();
				initCount++;
				if (steps > 0)
					gameMachine.TransitionTo(new Countdown(this));
			}

			class Countdown : State
			{
				readonly CountdownEvent _evt;

				public Countdown(CountdownEvent evt)
				{
					_evt = evt;
				}

				protected override Result Update()
				{
					return --_evt.steps > 0 ? Result.Continue : Result.Stop;
				}
			}
		}

		[Fact]
		public void SequentialEventRunsUntilItsMachineStops()
		{
			var evt = new CountdownEvent();
			evt.data = new Dictionary<string, object>() { { "steps", 3L } };

			var results = new List<NetworkEventExecuteResult>();
			for (int frame = 0; frame < 6; ++frame)
				results.Add(evt.Execute());

			Assert.Equal(1, evt.initCount);
			Assert.Equal(new[] { NetworkEventExecuteResult.Continue, NetworkEventExecuteResult.Continue, NetworkEventExecuteResult.Stop },
				results.Take(3).ToArray());

			var idle = new CountdownEvent();
			idle.data = new Dictionary<string, object>() { { "steps", 0.0 } };
			Assert.Equal(NetworkEventExecuteResult.Stop, idle.Execute());
		}
	}
}
