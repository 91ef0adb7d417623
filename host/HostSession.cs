// The host does Unity's part: this runs the frames (Unity's player loop, through the engine
// stand-in) and carries out the typed lines a player's hand would: a tap, typing into a field,
// waiting, looking at the screen.
//   click PATH        tap the UI object (a path or its tail, as the screen prints it)
//   type PATH TEXT    type TEXT into the input field (the whole rest of the line; "" for nothing)
//   wait SECONDS      let that much game time pass
//   screen            print the screen (the active UI as text)
//   quit              end (the game gets OnApplicationQuit)
// A PATH holding spaces is written in double quotes. Lines starting with # are comments.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public class HostSession
	{
		readonly TextWriter _output;
		readonly bool _realTime;
		readonly Stopwatch _clock = Stopwatch.StartNew();
		long _frames;
		int _exceptionsSeen;
		int _waitFrames;

		/// <summary>
		/// realTime: each frame takes at least its step of wall-clock time, as on a device (the
		/// server and the files answer in real time). Otherwise frames run back to back, each
		/// giving the socket threads a moment.
		/// </summary>
		public HostSession(TextWriter output, bool realTime)
		{
			_output = output;
			_realTime = realTime;
			_exceptionsSeen = EngineLoop.Exceptions.Count;
		}

		public bool quit { get; private set; }

		/// <summary>
		/// Frames still to run before the next line is carried out (set by wait).
		/// </summary>
		public int waitFrames { get { return _waitFrames; } }

		public long frames { get { return _frames; } }

		/// <summary>
		/// One frame of the game, paced as the session says.
		/// </summary>
		public void Frame()
		{
			EngineLoop.Frame();
			_frames++;
			if (_waitFrames > 0)
				_waitFrames--;

			if (_realTime)
			{
				long due = (long)(_frames * EngineLoop.Step * 1000.0);
				long ahead = due - _clock.ElapsedMilliseconds;
				if (ahead > 0)
					Thread.Sleep((int)ahead);
			}
			else
			{
				Thread.Sleep(1);
			}

			if (EngineLoop.QuitRequested)
				quit = true;
		}

		/// <summary>
		/// Runs frames until done() holds (true) or maxSeconds of game time passed (false).
		/// </summary>
		public bool RunUntil(Func<bool> done, float maxSeconds)
		{
			int max = Mathf.CeilToInt(maxSeconds / EngineLoop.Step);
			for (int i = 0; i < max; i++)
			{
				if (done())
					return true;
				Frame();
			}
			return done();
		}

		public void RunSeconds(float seconds)
		{
			int n = Mathf.CeilToInt(seconds / EngineLoop.Step - 0.0001f);
			for (int i = 0; i < n && !quit; i++)
				Frame();
		}

		/// <summary>
		/// Carries out one typed line. A wait only sets the frames to run (waitFrames); the
		/// caller runs them before the next line.
		/// </summary>
		public void Execute(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
				return;

			_output.WriteLine("> " + line);
			string verb = line;
			string rest = string.Empty;
			int space = line.IndexOf(' ');
			if (space > 0)
			{
				verb = line.Substring(0, space);
				rest = line.Substring(space + 1).Trim();
			}

			switch (verb)
			{
				case "click":
				{
					string path = TakePath(ref rest);
					if (path.Length == 0)
						Fail("usage: click PATH");
					else if (!UiHost.Click(path))
						Fail(string.Format("click {0}: no such active object, or it took no tap", path));
					break;
				}
				case "type":
				{
					string path = TakePath(ref rest);
					string text = rest;
					if (text == "\"\"")
						text = string.Empty;
					if (path.Length == 0)
						Fail("usage: type PATH TEXT");
					else if (!UiHost.Type(path, text))
						Fail(string.Format("type {0}: no such active input field, or it takes no typing", path));
					break;
				}
				case "wait":
				{
					float seconds;
					if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0f)
						Fail("usage: wait SECONDS");
					else
						_waitFrames = Mathf.CeilToInt(seconds / EngineLoop.Step - 0.0001f);
					break;
				}
				case "screen":
					PrintScreen();
					break;
				case "quit":
					quit = true;
					break;
				default:
					Fail("unknown line; say click PATH | type PATH TEXT | wait SECONDS | screen | quit");
					break;
			}
			ReportExceptions();
			_output.Flush();
		}

		public void PrintScreen()
		{
			_output.WriteLine(string.Format(CultureInfo.InvariantCulture, "--- screen at {0:0.00}s ---", Time.time));
			string screen = UiHost.Screen();
			_output.Write(screen);
			if (screen.Length > 0 && !screen.EndsWith("\n", StringComparison.Ordinal))
				_output.WriteLine();
			_output.WriteLine("---");
		}

		/// <summary>
		/// Says on the output when scripts threw since the last line (the log has them).
		/// </summary>
		public void ReportExceptions()
		{
			int count = EngineLoop.Exceptions.Count;
			if (count > _exceptionsSeen)
			{
				Exception last = EngineLoop.Exceptions[count - 1];
				_output.WriteLine(string.Format("! {0} script exception(s), last: {1}: {2}", count - _exceptionsSeen, last.GetType().Name, last.Message));
				_exceptionsSeen = count;
			}
		}

		/// <summary>
		/// Unity's end of the application: OnApplicationQuit to every script (Bootstrap shuts the
		/// game down).
		/// </summary>
		public void End()
		{
			EngineLoop.SendToAll("OnApplicationQuit");
			ReportExceptions();
			_output.Flush();
		}

		void Fail(string message)
		{
			_output.WriteLine("! " + message);
		}

		static string TakePath(ref string rest)
		{
			string path;
			if (rest.StartsWith("\"", StringComparison.Ordinal))
			{
				int end = rest.IndexOf('"', 1);
				if (end < 0)
					end = rest.Length;
				path = rest.Substring(1, Math.Max(end - 1, 0));
				rest = end < rest.Length ? rest.Substring(end + 1).TrimStart() : string.Empty;
				return path;
			}

			int space = rest.IndexOf(' ');
			if (space < 0)
			{
				path = rest;
				rest = string.Empty;
			}
			else
			{
				path = rest.Substring(0, space);
				rest = rest.Substring(space + 1);
			}
			return path;
		}
	}
}
