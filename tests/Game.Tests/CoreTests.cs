using System;
using System.Collections.Generic;
using System.IO;
using Bellanor;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Core rules the jobs rest on that no job test reaches: what the cookie keeps for the next
	/// start (the device's account, the dev options, the language, the settings), and the number
	/// and time formats of the branches the job screens do not show.
	/// </summary>
	public class CoreTests
	{
		[Fact]
		public void TheNextStartReadsWhatTheCookieFlushed()
		{
			string folder = Path.Combine(Path.GetTempPath(), "core-cookie-" + Guid.NewGuid().ToString("N"));
			string previous = UnityEngine.EngineLoop.PersistentDataPath;
			UnityEngine.EngineLoop.PersistentDataPath = folder;
			try
			{
				var first = new Cookie();
				first.SetString("ccserver", "ws://127.0.0.1:9000");
				first.SetInt("player1:SettingsMulticraftToggle", 1);
				first.SetFloat("7:SettingsFilterMusicVolume", 0.25f);
				first.SetDictionary("cvcMyRank1", new Dictionary<string, object> { { "rank", 3L }, { "name", "x" } });
				first.SetString("gone", "soon");
				first.Flush();
				first.DeleteKey("gone");
				first.Flush();

				var second = new Cookie();
				Assert.Equal("ws://127.0.0.1:9000", second.GetString("ccserver", ""));
				Assert.Equal(1, second.GetInt("player1:SettingsMulticraftToggle", 0));
				Assert.Equal(0.25f, second.GetFloat("7:SettingsFilterMusicVolume", 1f));
				Assert.Equal(3L, (long)second.GetDictionary("cvcMyRank1")["rank"]);
				Assert.False(second.HasKey("gone"));
				Assert.Equal("def", second.GetString("missing", "def"));
			}
			finally
			{
				UnityEngine.EngineLoop.PersistentDataPath = previous;
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void FormatNumberOfAFractionShowsItsDecimalsOnlyWhenItHasSome()
		{
			Assert.Equal("1,500.5", Utils.FormatNumber(1500.5));
			Assert.Equal("12", Utils.FormatNumber(12.0));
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
			Assert.Equal("0s", Utils.FormatTimeSpan(TimeSpan.FromMinutes(-3)));
		}
	}
}
