// The host does Unity's part: the program that loads the game's scene (HostScene), runs its frames
// and reads typed lines from standard input (HostSession lists them).
//   Host [PERSISTENT_DATA_FOLDER] [--data DATA_FOLDER] [--fast] [--release SERVER]
// PERSISTENT_DATA_FOLDER (Application.persistentDataPath) is ./.hostdata by default; DATA_FOLDER
// (the language texts of the build) is data/ of the repository. The build is a dev build; with
// --release a release build, its server SERVER (ws://127.0.0.1:PORT) and its data DATA_FOLDER.
// Frames run all the time at 30 a second, as on a device; with --fast they run only during a
// wait, back to back. At the end of standard input the host quits once the last wait is over.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace Host
{
	public static class Program
	{
		public const string DEFAULT_PERSISTENT_FOLDER = ".hostdata";

		public static int Main(string[] args)
		{
			string persistent = DEFAULT_PERSISTENT_FOLDER;
			string data = null;
			bool fast = false;
			string release = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--fast")
					fast = true;
				else if (args[i] == "--data" && i + 1 < args.Length)
					data = args[++i];
				else if (args[i] == "--release" && i + 1 < args.Length)
					release = args[++i];
				else if (!args[i].StartsWith("--", StringComparison.Ordinal))
					persistent = args[i];
				else
				{
					Console.Error.WriteLine("usage: Host [PERSISTENT_DATA_FOLDER] [--data DATA_FOLDER] [--fast] [--release SERVER]");
					return 2;
				}
			}

			if (data == null)
				data = HostScene.FindDataFolder(AppContext.BaseDirectory);
			if (data == null || !Directory.Exists(data))
			{
				Console.Error.WriteLine("host: no data folder (give --data DATA_FOLDER)");
				return 1;
			}

			TextWriter output = Console.Out;
			output.WriteLine("host: data {0} ({1}), persistent data {2}", data, HostScene.FileUrl(data), Path.GetFullPath(persistent));
			HostScene.Build(data, persistent, release);
			HostSession session = new HostSession(output, !fast);

			BlockingCollection<string> lines = new BlockingCollection<string>();
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
					lines.Add(line);
				lines.CompleteAdding();
			});
			reader.IsBackground = true;
			reader.Start();

			while (!session.quit)
			{
				// Lines are carried out between frames; a wait holds the next ones back.
				string line;
				while (!session.quit && session.waitFrames == 0 && lines.TryTake(out line))
					session.Execute(line);

				if (session.quit)
					break;
				if (session.waitFrames == 0 && lines.IsCompleted)
					break;

				if (fast && session.waitFrames == 0)
				{
					// Nothing runs until the next line.
					if (lines.TryTake(out line, Timeout.Infinite))
						session.Execute(line);
					continue;
				}

				session.Frame();
				session.ReportExceptions();
			}

			session.End();
			return 0;
		}
	}
}
