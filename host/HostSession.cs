// The host does Unity's part: this runs the frames (Unity's player loop, through the engine
// stand-in) and carries out the typed lines a player's hand would: a tap, a key, a long press, a
// drag, typing into a field, waiting, looking at the screen.
//   click PATH        tap the object (a path or its tail, as the screen prints it; a world object
//                     too): press, one frame, release, one frame
//   button N [PATH]   the same with mouse button N (0 left, 1 right, 2 middle); without PATH over
//                     no object
//   doubletap PATH    two taps, a frame apart
//   hold PATH SECONDS press the object, keep it pressed that long of game time, release
//   drag PATH TO [SECONDS]  press the object, (keep it pressed SECONDS, default one frame,) move
//                     the pointer in steps to TO, release. TO is another object's path or X Y: a
//                     point in the pressed object's space (world coordinates for a world object)
//   key NAME          press the key (a KeyCode name: Escape, Return...) for one frame
//   type PATH TEXT    type TEXT into the input field (the whole rest of the line; "" for nothing)
//   wait SECONDS      let that much game time pass
//   screen            print the screen (the active UI as text)
//   quit              end (the game gets OnApplicationQuit)
// A PATH holding spaces is written in double quotes. Lines starting with # are comments. A press
// gives what Unity's input gives: the pointer handlers of the object, Input's mouse button and
// Input.mousePosition (world objects are seen through the current world camera).
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Bellanor;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public class HostSession
	{
		const int DRAG_STEPS = 10;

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
					else
						Tap(path, 0);
					break;
				}
				case "button":
				{
					int button;
					string number = TakePath(ref rest);
					string path = TakePath(ref rest);
					if (!int.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out button) || button < 0 || button > 2)
						Fail("usage: button N [PATH] (N 0, 1 or 2)");
					else if (path.Length > 0)
						Tap(path, button);
					else
					{
						UiHost.PressNothing(button);
						Frame();
						Frame();
					}
					break;
				}
				case "doubletap":
				{
					string path = TakePath(ref rest);
					if (path.Length == 0)
						Fail("usage: doubletap PATH");
					else if (Tap(path, 0))
						Tap(path, 0);
					break;
				}
				case "hold":
				{
					string path = TakePath(ref rest);
					float seconds;
					if (path.Length == 0 || !TryNumber(rest, out seconds) || seconds < 0f)
						Fail("usage: hold PATH SECONDS");
					else if (Press(path, 0))
					{
						RunSeconds(seconds);
						UiHost.Release();
						Frame();
					}
					break;
				}
				case "drag":
					Drag(rest);
					break;
				case "key":
				{
					KeyCode key;
					if (!Enum.TryParse(rest, true, out key) || !Enum.IsDefined(typeof(KeyCode), key))
						Fail("usage: key NAME (a KeyCode name: Escape, Return...)");
					else
					{
						Input.Press(key);
						Frame();
						Frame();
					}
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
					Fail("unknown line; say click PATH | button N [PATH] | doubletap PATH | hold PATH SECONDS | drag PATH TO [SECONDS] | key NAME | type PATH TEXT | wait SECONDS | screen | quit");
					break;
			}
			ReportExceptions();
			_output.Flush();
		}

		/// <summary>
		/// Presses the object at the path with mouse button N; false (and says so) when there is no
		/// such object. A press nothing takes, or taken by a non-interactable object, is said too.
		/// </summary>
		bool Press(string path, int button)
		{
			SeeWorld();
			GameObject pressed;
			if (!UiHost.Press(path, button, out pressed))
			{
				Fail(string.Format("{0}: no such active object, or UI input is off", path));
				return false;
			}
			if (pressed == null || !UiHost.TakesPress(pressed))
				Fail(string.Format("{0}: it took no press", path));
			return true;
		}

		/// <summary>
		/// The world is seen through the game's current world camera (in Unity, the raycaster on it).
		/// </summary>
		static void SeeWorld()
		{
			IsoCamera world = IsoCamera.currentIsoCam;
			UiHost.worldCamera = world != null ? world.camera : null;
		}

		/// <summary>
		/// A tap: press, a frame, release, a frame.
		/// </summary>
		bool Tap(string path, int button)
		{
			if (!Press(path, button))
				return false;
			Frame();
			UiHost.Release();
			Frame();
			return true;
		}

		/// <summary>
		/// drag PATH TO_PATH [SECONDS] or drag PATH X Y [SECONDS]: press, keep pressed SECONDS (one
		/// frame by default), move the pointer to the target in steps of a frame, release (over
		/// TO_PATH's object, or over the object dragged), a frame.
		/// </summary>
		void Drag(string rest)
		{
			string path = TakePath(ref rest);
			SeeWorld();
			GameObject target = UiHost.Find(path);
			string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			float x, y;
			Vector2 to;
			GameObject over = null;
			string after;
			if (words.Length >= 2 && TryNumber(words[0], out x) && TryNumber(words[1], out y))
			{
				to = target != null ? UiHost.ToScreen(target, new Vector3(x, y, 0f)) : Vector2.zero;
				after = words.Length > 2 ? words[2] : string.Empty;
			}
			else
			{
				GameObject toObject = UiHost.Find(TakePath(ref rest));
				if (toObject == null)
				{
					Fail("usage: drag PATH TO_PATH [SECONDS] | drag PATH X Y [SECONDS] (TO_PATH an active object)");
					return;
				}
				to = UiHost.ScreenPoint(toObject);
				over = toObject;
				after = rest.Trim();
			}
			float seconds = EngineLoop.Step;
			if (path.Length == 0 || (after.Length > 0 && (!TryNumber(after, out seconds) || seconds < 0f)))
			{
				Fail("usage: drag PATH TO_PATH [SECONDS] | drag PATH X Y [SECONDS]");
				return;
			}
			if (!Press(path, 0))
				return;
			RunSeconds(seconds);
			Vector2 from = Input.mousePosition;
			for (int i = 1; i <= DRAG_STEPS && !quit; i++)
			{
				UiHost.MovePointer(Vector2.Lerp(from, to, (float)i / DRAG_STEPS));
				Frame();
			}
			UiHost.Release(over);
			Frame();
		}

		static bool TryNumber(string text, out float value)
		{
			return float.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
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
