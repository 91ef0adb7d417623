using System;
using System.Collections.Generic;
using System.IO;
using Bellanor;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The core rules the game's jobs rest on: the state machine, the scheduler, the cookie and
	/// the number and time formats the screens show.
	/// </summary>
	public class CoreTests
	{
		class Recorder : State
		{
			public readonly List<string> log;
			public readonly string name;
			public Func<Recorder, State.Result> onUpdate;
			public Action<Recorder> onIn;

			public Recorder(List<string> log, string name)
			{
				this.log = log;
				this.name = name;
			}

			protected override void TransitionIn(State previous)
			{
				log.Add("in " + name);
				if (onIn != null)
					onIn(this);
			}

			protected override void TransitionOut(State next)
			{
				log.Add("out " + name);
			}

			protected override Result Update()
			{
				log.Add("update " + name);
				return onUpdate != null ? onUpdate(this) : Result.Continue;
			}
		}

		[Fact]
		public void MachineEntersFirstStateThenUpdatesAndAppliesResult()
		{
			var log = new List<string>();
			var machine = new Machine("test");
			var a = new Recorder(log, "a");
			var b = new Recorder(log, "b");
			a.onUpdate = s => State.Result.TransitionTo(b);

			// Queued before the first Update: the machine counts as started, the state is entered by
			// the Update, which also runs it.
			machine.TransitionTo(a);
			Assert.True(machine.started);
			Assert.Null(machine.state);
			Assert.Empty(log);

			machine.Update();
			Assert.Same(machine, a.Machine);
			Assert.Equal(new[] { "in a", "update a", "out a", "in b" }, log);
			Assert.True(machine.InIn<Recorder>());
			Assert.Same(b, machine.GetState<Recorder>());
		}

		[Fact]
		public void TransitionFromTransitionInIsQueuedUntilItReturns()
		{
			var log = new List<string>();
			var machine = new Machine("test");
			var b = new Recorder(log, "b");
			var a = new Recorder(log, "a");
			a.onIn = s =>
			{
				s.Machine.TransitionTo(b);
				log.Add("a asked");
			};

			machine.TransitionTo(a);
			machine.Update();
			Assert.Equal(new[] { "in a", "a asked", "out a", "in b", "update b" }, log);
			Assert.Same(b, machine.state);
		}

		[Fact]
		public void TransitionFromInsideUpdateWaitsForTheUpdateToReturn()
		{
			var log = new List<string>();
			var machine = new Machine("test");
			var a = new Recorder(log, "a");
			var b = new Recorder(log, "b");
			a.onUpdate = s =>
			{
				// As a handler would, while the machine is running this update.
				machine.TransitionTo(b);
				log.Add("a done");
				return State.Result.Continue;
			};
			machine.TransitionTo(a);
			machine.Update();
			Assert.Equal(new[] { "in a", "update a", "a done", "out a", "in b" }, log);
		}

		[Fact]
		public void ResultStopLeavesTheStateAndFiresOnStop()
		{
			var log = new List<string>();
			var machine = new Machine("test");
			var a = new Recorder(log, "a");
			a.onUpdate = s => State.Result.Stop;
			int stops = 0;
			machine.onStop += (sender, e) => stops++;

			machine.TransitionTo(a);
			machine.Update();
			Assert.Equal(new[] { "in a", "update a", "out a" }, log);
			Assert.False(machine.started);
			Assert.Null(machine.state);
			Assert.Equal(1, stops);

			// A stopped machine does nothing on Update and Stop does not fire twice.
			machine.Update();
			machine.Stop();
			Assert.Equal(1, stops);

			// Started again, Stop from outside leaves the state at once.
			var b = new Recorder(log, "b");
			machine.TransitionTo(b);
			machine.Update();
			machine.Stop();
			Assert.Equal(new[] { "in a", "update a", "out a", "in b", "update b", "out b" }, log);
			Assert.False(machine.started);
			Assert.Equal(2, stops);
		}

		[Fact]
		public void CallbackInStateWaitsItsDelayThenMovesOn()
		{
			var log = new List<string>();
			var machine = new Machine("test");
			var next = new Recorder(log, "next");
			machine.TransitionTo(new TimerUtils.CallbackInState(0.5f, next));
			int frames = 0;
			while (frames < 1000 && !log.Contains("in next"))
			{
				UnityEngine.EngineLoop.Frame();
				machine.Update();
				frames++;
			}
			Assert.Same(next, machine.state);
			Assert.InRange(frames * UnityEngine.Time.deltaTime, 0.5f, 0.5f + 2 * UnityEngine.Time.deltaTime);
		}

		[Fact]
		public void SchedulerRunsByPriorityAndToleratesChangesDuringUpdate()
		{
			var scheduler = new Scheduler();
			var log = new List<string>();
			Action ui = () => log.Add("ui");
			Action late = () => log.Add("late");
			Action fsm = null;
			fsm = () =>
			{
				log.Add("fsm");
				scheduler.UnregisterUpdate(ui);
				scheduler.RegisterUpdate(late, Scheduler.Priority.ServerEvent);
			};
			scheduler.RegisterUpdate(ui, Scheduler.Priority.Ui);
			scheduler.RegisterUpdate(fsm, Scheduler.Priority.Fsm);
			scheduler.RegisterUpdate(() => log.Add("server"), Scheduler.Priority.ServerEvent);

			scheduler.Update();
			Assert.Equal(new[] { "server", "fsm" }, log);

			log.Clear();
			scheduler.UnregisterUpdate(fsm);
			scheduler.Update();
			Assert.Equal(new[] { "server", "late" }, log);
		}

		[Fact]
		public void CookieReadsWhatAnEarlierOneFlushed()
		{
			string folder = Path.Combine(Path.GetTempPath(), "core-cookie-" + Guid.NewGuid().ToString("N"));
			string previous = UnityEngine.EngineLoop.PersistentDataPath;
			UnityEngine.EngineLoop.PersistentDataPath = folder;
			try
			{
				var first = new Cookie();
				first.SetString("ccserver", "ws://127.0.0.1:9000");
				first.SetInt("firstLoading", 1);
				first.SetFloat("7:SettingsFilterMusicVolume", 0.25f);
				first.SetDictionary("cvcMyRank1", new Dictionary<string, object> { { "rank", 3L }, { "name", "x" } });
				first.SetString("gone", "soon");
				first.Flush();
				first.DeleteKey("gone");
				first.SetString("unflushed", "y");

				var second = new Cookie();
				Assert.Equal("ws://127.0.0.1:9000", second.GetString("ccserver", ""));
				Assert.Equal(1, second.GetInt("firstLoading", 0));
				Assert.Equal(0.25f, second.GetFloat("7:SettingsFilterMusicVolume", 1f));
				Assert.Equal(3L, (long)second.GetDictionary("cvcMyRank1")["rank"]);
				Assert.True(second.HasKey("gone"));
				Assert.False(second.HasKey("unflushed"));
				Assert.Equal("def", second.GetString("missing", "def"));
				Assert.Null(second.GetDictionary("missing"));

				first.Flush();
				Assert.False(new Cookie().HasKey("gone"));
			}
			finally
			{
				UnityEngine.EngineLoop.PersistentDataPath = previous;
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
			}
		}

		[Theory]
		[InlineData(999L, "999")]
		[InlineData(-1234567L, "-1,234,567")]
		public void FormatNumberGroupsThousands(long value, string expected)
		{
			Assert.Equal(expected, Utils.FormatNumber(value));
		}

		[Fact]
		public void FormatNumberOfDoublesAndOtherSeparator()
		{
			Assert.Equal("1,500.5", Utils.FormatNumber(1500.5));
			Assert.Equal("12", Utils.FormatNumber(12.0));
			Assert.Equal("1 500", Utils.FormatNumber(1500L, ' '));
		}

		[Theory]
		[InlineData(999L, 0, "999")]
		[InlineData(1999L, 1, "1.9K")]
		[InlineData(-2500000L, 1, "-2.5M")]
		public void AbreviateNumberCutsToUnits(long value, int decimals, string expected)
		{
			Assert.Equal(expected, Utils.abreviateNumber(value, decimals));
		}

		[Fact]
		public void FormatTimeSpanShowsTheLargestUnits()
		{
			Assert.Equal("1d 2h", Utils.FormatTimeSpan(new TimeSpan(1, 2, 3, 4)));
			Assert.Equal("1d", Utils.FormatTimeSpan(new TimeSpan(1, 2, 3, 4), true));
			Assert.Equal("3h", Utils.FormatTimeSpan(new TimeSpan(3, 0, 5)));
			Assert.Equal("4m 5s", Utils.FormatTimeSpan(new TimeSpan(0, 4, 5)));
			Assert.Equal("45s", Utils.FormatTimeSpan(TimeSpan.FromSeconds(45.9)));
			Assert.Equal("0s", Utils.FormatTimeSpan(TimeSpan.Zero));
			Assert.Equal("0s", Utils.FormatTimeSpan(TimeSpan.FromMinutes(-3)));
		}

		[Fact]
		public void ServerTimesAreMillisecondsSinceTheEpoch()
		{
			Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc), Utils.FromUnixTime(0));
			Assert.Equal(new DateTime(2020, 1, 1, 0, 0, 1, DateTimeKind.Utc), Utils.FromUnixTime(1577836801000));
			long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			Assert.InRange(Utils.MsSinceEpoch(), now - 1000, now + 1000);
			Assert.InRange(Utils.NowUnixTime(), now - 1000, now + 1000);
		}

		[Fact]
		public void RoundingHelpers()
		{
			Assert.Equal(3L, Utils.RealRound(2.5f));
			Assert.Equal(-3L, Utils.RealRound(-2.5));
			Assert.Equal(200.0, Utils.MRound(150.0, 100));
			Assert.Equal(100f, Utils.MRound(149f, 100L));
			Assert.Equal(1200L, Utils.roundToNiceNumber(1234L));
			Assert.Equal(87L, Utils.roundToNiceNumber(87.4));
		}

		[Fact]
		public void SegmentedCurveSumsItsSegments()
		{
			var curve = new List<CurveData>
			{
				new CurveData { value = 60, target = 3600, unit = 0.5 },
				new CurveData { value = 0, target = 60, unit = 1.0 },
			};
			Assert.Equal(30.0, curve.applySegmentedCurve(30), 6);
			Assert.Equal(330.0, curve.applySegmentedCurve(600), 6);
			Assert.Equal(1830.0, curve.applySegmentedCurve(3600), 6);
			Assert.Equal(1835.0, curve.applySegmentedCurve(3610), 6);
			Assert.Equal(0.0, curve.applySegmentedCurve(-5), 6);
		}

		[Fact]
		public void QuicksortOrdersWithTheComparer()
		{
			object[] items = { 5, 3, 9, 1, 3, 7, 2, 8, 0, 6 };
			items.Quicksort((a, b) => ((int)a).CompareTo((int)b));
			Assert.Equal(new object[] { 0, 1, 2, 3, 3, 5, 6, 7, 8, 9 }, items);
		}
	}
}
