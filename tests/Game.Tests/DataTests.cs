using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Bellanor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The shipped data/ files, loaded the way the game loads them: the language through
	/// Bootstrap.Languages and Game.LoadLanguage, the static data through the LoadingManager
	/// (file table, download, CRC) ending in Game.LoadStaticData.
	/// </summary>
	public class DataTests : IDisposable
	{
		static readonly string DataFolder = Path.Combine(FindRepoRoot(), "data");

		readonly Bellanor.Game _game;

		public DataTests()
		{
			EngineLoop.Reset();
			GameObject bootstrap = new GameObject("Bootstrap");
			Bootstrap component = bootstrap.AddComponent<Bootstrap>();
			component.enabled = false;
			TextAsset language = new TextAsset(File.ReadAllBytes(Path.Combine(DataFolder, "language_en.bytes")));
			language.name = "language_en";
			component.Languages = new List<TextAsset>() { language };

			// The Game constructor loads the default language; Game.Init would also build the
			// whole scene, so the instance is set as Init sets it.
			_game = new Bellanor.Game();
			SetGameInstance(_game);
		}

		public void Dispose()
		{
			SetGameInstance(null);
			EngineLoop.Reset();
		}

		static void SetGameInstance(Bellanor.Game game)
		{
			typeof(Bellanor.Game).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, game);
		}

		static string FindRepoRoot()
		{
			string dir = AppContext.BaseDirectory;
			while (dir != null && !File.Exists(Path.Combine(dir, "Game.sln")))
				dir = Path.GetDirectoryName(dir);
			return dir ?? throw new DirectoryNotFoundException("Game.sln not found above " + AppContext.BaseDirectory);
		}

		static string FileUrl(string folder)
		{
			return new Uri(folder + Path.DirectorySeparatorChar).AbsoluteUri;
		}

		static void LoadStaticData(string folder)
		{
			LoadingManager.instance.Initialize(FileUrl(folder), LoadingQuality.high, false);
			for (int i = 0; i < 10 && LoadingManager.instance.state == LoadingManager.ManagerState.LoadingFat; i++)
				EngineLoop.Frame();
			if (LoadingManager.instance.state != LoadingManager.ManagerState.Initialized)
				return;
			LoadingManager.instance.LoadStaticData("1.0.00000");
			for (int i = 0; i < 10 && !LoadingManager.instance.IsStaticDataLoaded() && LoadingManager.instance.state == LoadingManager.ManagerState.Initialized; i++)
				EngineLoop.Frame();
		}

		[Fact]
		public void LanguageLoadsThroughGameAndMissingKeyReturnsKey()
		{
			Assert.Equal("connecting to the server...", _game.text.GetText("connecting"));
			Assert.Equal("no_such_key", _game.text.GetText("no_such_key", true, true, true));

			// Highlight marks are dropped, or coloured for a dark or a light background.
			Assert.Equal("owned", _game.text.GetText("customization_owned"));
			Assert.Equal("<color=#FFCC33>owned</color>", _game.text.GetText("customization_owned", true));
			Assert.Equal("<color=#8C4A00>owned</color>", _game.text.GetText("customization_owned", isHighlightOnLight: true));
			Assert.Contains("\\n", _game.text.GetText("cannot_connect_body"));
			Assert.Contains("\n", _game.text.GetText("cannot_connect_body", true, true));
		}

		[Fact]
		public void StaticDataLoadsThroughLoadingManagerAndLookupsAnswer()
		{
			LoadStaticData(DataFolder);

			Assert.True(LoadingManager.instance.IsStaticDataLoaded());
			StaticData data = Bellanor.Game.instance.data;
			Assert.Empty(EngineLoop.Exceptions);

			ItemData sword = data.FindItem("shortsword");
			Assert.Equal("short sword", sword.name);
			Assert.Equal("knife", sword.item1);
			Assert.Equal(6, sword.iron);
			Assert.Null(data.FindItem("no_such_item"));

			Assert.Equal(2, data.FindModule("wood", 2).level);
			Assert.Null(data.FindModule("wood", 3));
			Assert.Equal(ModuleSpecialityData.Speciality.Discipline, data.FindModuleSpeciality(data.FindModule("woodworking", 1)).speciality);

			// Hero levels are indexed by level; past the table the top level answers.
			Assert.Equal(50, data.GetHeroLevel(1).xp);
			Assert.Equal(data.heroLevels[data.heroLevels.Count - 1].xp, data.GetHeroLevel(1000).xp);

			Assert.Equal(QuestRewardData.Type.Item, data.FindQuestRewardData("garreth02").type);
			Assert.Equal(AdventureRewardData.Type.Gold, data.FindAdventureRewardData("cave", 2).type);
			Assert.Equal(new[] { "carpenter", "blacksmith", "tailor" }, StaticData.WORKERS);
		}

		[Fact]
		public void StaticDataWithWrongCrcShutsLoaderDown()
		{
			string folder = Path.Combine(Path.GetTempPath(), "datatests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				File.Copy(Path.Combine(DataFolder, "staticdata.bytes"), Path.Combine(folder, "staticdata.bytes"));
				File.WriteAllText(Path.Combine(folder, "fat.txt"), "static * staticdata.bytes 00000000\n");
				List<ushort> codes = new List<ushort>();
				LoadingManager.instance.OnShutdown += codes.Add;

				LoadStaticData(folder);

				Assert.Equal(new ushort[] { LoadingManager.SHUTDOWN_STATIC_DATA_CRC_ERROR }, codes);
				Assert.False(LoadingManager.instance.IsStaticDataLoaded());
				Assert.Null(Bellanor.Game.instance.data);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void BundleLevelIsReachedAndArtLoadsAsPlaceholder()
		{
			LoadStaticData(DataFolder);
			LoadingManager.instance.RequestBundleLevel(2);
			LoadingReference reference = new LoadingReference();
			LoadResult result = LoadResult.NotFound;
			reference.OnAsyncResult += r => result = r;
			reference.LoadAsync("icon_coin", typeof(Sprite));

			EngineLoop.Frame();

			Assert.Equal(2, LoadingManager.instance.currentLoadLevel);
			Assert.True(LoadingManager.instance.AllRequestedBundleLoaded());
			Assert.Equal(LoadResult.Success, result);
			Assert.NotNull(reference.GetAsset<Sprite>());
		}
	}
}
