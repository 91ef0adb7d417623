// Stand-in for the game server: the console program around StandInServer.
//   Server [PORT] [PLAYER_FILE] [REPLIES_FILE]
// PORT 8080, PLAYER_FILE stubs/Server/player.json and REPLIES_FILE stubs/Server/replies.json by
// default (the copies beside the program when not started from the repository root). Lines on
// standard input: "push {json}" sends an event to the client as a push; "quit" stops.
using System;
using System.IO;
using System.Threading;

namespace StandIn
{
	public static class Program
	{
		public const int DEFAULT_PORT = 8080;

		public static int Main(string[] args)
		{
			int port = DEFAULT_PORT;
			if (args.Length > 0 && (!int.TryParse(args[0], out port) || port <= 0 || port > 65535))
			{
				Console.Error.WriteLine("usage: Server [PORT] [PLAYER_FILE] [REPLIES_FILE]");
				return 2;
			}
			string playerFile = args.Length > 1 ? args[1] : DefaultFile("player.json");
			string repliesFile = args.Length > 2 ? args[2] : DefaultFile("replies.json");

			StandInServer server = new StandInServer(port, playerFile, repliesFile);
			try
			{
				server.Start();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("[server] cannot start: {0}", e.Message);
				return 1;
			}
			server.Print("player {0}, replies {1}", playerFile, File.Exists(repliesFile) ? repliesFile : "(none)");

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0)
					continue;
				if (line == "quit")
					break;
				if (line.StartsWith("push ", StringComparison.Ordinal))
				{
					try
					{
						if (server.Push(line.Substring(5)) == 0)
							server.Print("push: no client connected");
					}
					catch (Exception e)
					{
						server.Print("push: {0}", e.Message);
					}
					continue;
				}
				server.Print("unknown line (push {{json}} | quit): {0}", line);
			}

			// Standard input closed (started in the background): serve until killed.
			if (line == null)
				Thread.Sleep(Timeout.Infinite);

			server.Stop();
			return 0;
		}

		/// <summary>
		/// stubs/Server/NAME from the repository root, else the copy beside the program.
		/// </summary>
		static string DefaultFile(string name)
		{
			string source = Path.Combine("stubs", "Server", name);
			if (File.Exists(source))
				return source;
			return Path.Combine(AppContext.BaseDirectory, name);
		}
	}
}
