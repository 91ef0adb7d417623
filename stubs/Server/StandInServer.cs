// Stand-in for the game server: a plain WebSocket server on 127.0.0.1 that lets the client's code
// run. It speaks the client's wire format (a client message is a JSON object with "command"; a
// reply is {"events":[{"event":NAME,"data":{...}}]}, a push also carries "isLoop":true), prints
// each command, answers each command with the events the replies file lists for its name, else
// Authorize with a SignInEvent carrying the player file and any other command with an empty reply
// (so the client's send queue goes on), and sends pushes it is given. It computes no game rule.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace StandIn
{
	public class StandInServer
	{
		public const string AUTHORIZE_COMMAND = "Authorize";
		public const string SIGN_IN_EVENT = "SignInEvent";

		/// <summary>
		/// Keys starting with this are notes for the reader of a data file; they are not sent.
		/// </summary>
		public const string COMMENT_PREFIX = "_comment";

		readonly int _port;
		readonly string _playerFile;
		readonly string _repliesFile;
		readonly object _lock = new object();
		readonly List<string> _commands = new List<string>();

		WebSocketServer _server;
		JsonObject _replies = new JsonObject();
		DateTime _repliesStamp = DateTime.MinValue;

		/// <summary>
		/// playerFile: the SignInEvent data (version, user, city, key...), sent on Authorize.
		/// repliesFile (optional): {"CommandName":[{"event":NAME,"data":{...}},...],...}, read
		/// again whenever it changes on disk.
		/// </summary>
		public StandInServer(int port, string playerFile, string repliesFile = null)
		{
			_port = port;
			_playerFile = playerFile;
			_repliesFile = repliesFile;
			log = Console.Out;
		}

		/// <summary>
		/// Where each command received and each reply sent is printed (null: nowhere).
		/// </summary>
		public TextWriter log { get; set; }

		public string url { get { return string.Format("ws://127.0.0.1:{0}", _port); } }

		/// <summary>
		/// Raised on the server's thread with the command name and the whole message.
		/// </summary>
		public event Action<string, string> onCommand;

		/// <summary>
		/// The names of the commands received so far, in order.
		/// </summary>
		public List<string> commands
		{
			get
			{
				lock (_lock)
				{
					return new List<string>(_commands);
				}
			}
		}

		public StandInServer Start()
		{
			if (_server != null)
				throw new InvalidOperationException("already started");

			// The player file is read at once so a bad file shows before a client comes.
			LoadPlayer();
			ReloadReplies();

			_server = new WebSocketServer(IPAddress.Loopback, _port);
			_server.Log.Level = LogLevel.Fatal;
			_server.AddWebSocketService<Session>("/", session => session.owner = this);
			_server.Start();
			Print("listening on {0}", url);
			return this;
		}

		public void Stop()
		{
			if (_server == null)
				return;
			_server.Stop();
			_server = null;
			Print("stopped");
		}

		/// <summary>
		/// Sends events to every connected client as a push ("isLoop":true). json is one event
		/// {"event":NAME,"data":{...}}, a list of them, or a whole message {"events":[...]}.
		/// Returns the number of clients it went to.
		/// </summary>
		public int Push(string json)
		{
			JsonNode node = JsonNode.Parse(json);
			JsonArray events;
			if (node is JsonArray array)
			{
				events = array;
			}
			else if (node is JsonObject obj && obj["events"] is JsonArray inner)
			{
				events = inner;
			}
			else if (node is JsonObject single && single["event"] != null)
			{
				events = new JsonArray(single);
			}
			else
			{
				throw new FormatException("push: expected {\"event\":NAME,\"data\":{...}}, a list of them or {\"events\":[...]}");
			}

			foreach (JsonNode evt in events)
				CheckEvent(evt, "push");

			var message = new JsonObject();
			message["events"] = events.DeepClone();
			message["isLoop"] = true;
			string text = message.ToJsonString();

			WebSocketServiceHost host;
			if (_server == null || !_server.WebSocketServices.TryGetServiceHost("/", out host))
				return 0;
			int count = host.Sessions.Count;
			host.Sessions.Broadcast(text);
			Print("< push {0} to {1} client(s)", EventNames(events), count);
			return count;
		}

		/// <summary>
		/// The reply to one client message.
		/// </summary>
		internal string Answer(string message)
		{
			string command = null;
			try
			{
				var request = JsonNode.Parse(message) as JsonObject;
				if (request != null && request["command"] is JsonValue value && value.TryGetValue(out string name))
					command = name;
			}
			catch (JsonException)
			{
			}

			if (command == null)
			{
				Print("> (no command) {0}", message);
				return Reply(new JsonArray());
			}

			lock (_lock)
			{
				_commands.Add(command);
			}
			Print("> {0}", message);

			Action<string, string> handler = onCommand;
			if (handler != null)
				handler(command, message);

			JsonArray events = new JsonArray();
			JsonArray listed = RepliesFor(command);
			if (listed != null)
			{
				events = (JsonArray)listed.DeepClone();
			}
			else if (command == AUTHORIZE_COMMAND)
			{
				var signIn = new JsonObject();
				signIn["event"] = SIGN_IN_EVENT;
				signIn["data"] = LoadPlayer();
				events.Add(signIn);
			}

			Print("< {0}", events.Count == 0 ? "(empty reply)" : EventNames(events));
			return Reply(events);
		}

		static string Reply(JsonArray events)
		{
			var reply = new JsonObject();
			reply["events"] = events;
			return reply.ToJsonString();
		}

		JsonObject LoadPlayer()
		{
			JsonObject player = JsonNode.Parse(File.ReadAllText(_playerFile)) as JsonObject;
			if (player == null)
				throw new FormatException(string.Format("{0}: not a JSON object", _playerFile));
			StripComments(player);
			return player;
		}

		JsonArray RepliesFor(string command)
		{
			lock (_lock)
			{
				ReloadReplies();
				return _replies[command] as JsonArray;
			}
		}

		void ReloadReplies()
		{
			if (string.IsNullOrEmpty(_repliesFile) || !File.Exists(_repliesFile))
				return;

			DateTime stamp = File.GetLastWriteTimeUtc(_repliesFile);
			if (stamp == _repliesStamp)
				return;

			JsonObject replies = JsonNode.Parse(File.ReadAllText(_repliesFile)) as JsonObject;
			if (replies == null)
				throw new FormatException(string.Format("{0}: not a JSON object", _repliesFile));
			StripComments(replies);
			foreach (KeyValuePair<string, JsonNode> entry in replies)
			{
				if (!(entry.Value is JsonArray list))
					throw new FormatException(string.Format("{0}: \"{1}\" is not a list of events", _repliesFile, entry.Key));
				foreach (JsonNode evt in list)
					CheckEvent(evt, _repliesFile);
			}

			_replies = replies;
			_repliesStamp = stamp;
		}

		static void CheckEvent(JsonNode evt, string where)
		{
			var obj = evt as JsonObject;
			if (obj == null || !(obj["event"] is JsonValue name) || !name.TryGetValue(out string _) || !(obj["data"] is JsonObject))
				throw new FormatException(string.Format("{0}: an event is {{\"event\":NAME,\"data\":{{...}}}}, not {1}", where, evt == null ? "null" : evt.ToJsonString()));
		}

		static void StripComments(JsonObject obj)
		{
			var keys = new List<string>();
			foreach (KeyValuePair<string, JsonNode> entry in obj)
			{
				if (entry.Key.StartsWith(COMMENT_PREFIX, StringComparison.Ordinal))
					keys.Add(entry.Key);
			}
			foreach (string key in keys)
				obj.Remove(key);
		}

		static string EventNames(JsonArray events)
		{
			var names = new List<string>();
			foreach (JsonNode evt in events)
				names.Add((string)evt["event"]);
			return string.Join(", ", names);
		}

		internal void Print(string format, params object[] args)
		{
			TextWriter writer = log;
			if (writer == null)
				return;
			lock (writer)
			{
				writer.WriteLine("[server] " + string.Format(format, args));
				writer.Flush();
			}
		}

		/// <summary>
		/// One client connection.
		/// </summary>
		class Session : WebSocketBehavior
		{
			StandInServer _owner;

			public StandInServer owner
			{
				set { _owner = value; }
			}

			protected override void OnOpen()
			{
				_owner.Print("client connected");
			}

			protected override void OnClose(CloseEventArgs e)
			{
				_owner.Print("client disconnected ({0})", e.Code);
			}

			protected override void OnMessage(MessageEventArgs e)
			{
				if (!e.IsText)
					return;

				string reply;
				try
				{
					reply = _owner.Answer(e.Data);
				}
				catch (Exception ex)
				{
					// A broken data file must not leave the client waiting for its reply.
					_owner.Print("error: {0}", ex.Message);
					reply = Reply(new JsonArray());
				}
				Send(reply);
			}
		}
	}
}
