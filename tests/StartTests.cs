using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

namespace PrineFen.Tests
{
	/// <summary>
	/// The game as Program starts it: the title loads the database and the save, then opens the
	/// main menu.
	/// </summary>
	[Collection("Game")]
	public class StartTests
	{
		readonly GameFixture fixture;
		readonly Hartacon game;

		public StartTests(GameFixture fixture)
		{
			this.fixture = fixture;
			game = fixture.Game;
		}

		public static SceneBase TopScene(Hartacon game)
		{
			List<SceneBase> scenes = (List<SceneBase>)typeof(Hartacon).GetField("scenes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
			return scenes == null || scenes.Count == 0 ? null : scenes[scenes.Count - 1];
		}

		public static bool AtMainMenu(Hartacon game)
		{
			return game.gameLoaded && TopScene(game) is SceneMainMenu && TopScene(game).state == SceneState.Active;
		}

		[Fact]
		public void TheGameLoadsTheDatabaseAndReachesTheMainMenu()
		{
			fixture.RunUntil(() => AtMainMenu(game));
			Assert.True(game.dbLoaded);
			Assert.Equal(4, game.db.DefaultMapsCount());
			// No save at first: the four default parties of four units.
			Assert.Equal(4, game.allParties.Count);
			Assert.All(game.allParties, party => Assert.Equal(4, party.characters.Count));
		}

		[Fact]
		public void TheSaveFileLoadsBackWithTheSameParties()
		{
			List<string> saved = null;
			string file = null;
			DateTime before = DateTime.MinValue;
			fixture.RunUntil(() => AtMainMenu(game));
			fixture.Invoke(() =>
			{
				game.allParties[0].name = "Renamed";
				game.gameOptions.options[1].value = 3;
				saved = PartyLines(game);
				file = Path.Combine(fixture.SaveDir, game.player.Id.ToString(), game.player.Id + ".sav");
				before = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
				game.RequestSave();
			});
			fixture.RunUntil(() => File.Exists(file) && File.GetLastWriteTimeUtc(file) > before);
			fixture.Invoke(() =>
			{
				// Changed after the save, so only a load from the file brings the saved values back.
				game.allParties[0].name = "Changed";
				game.gameOptions.options[1].value = 7;
				game.RequestLoad();
			});
			fixture.RunUntil(() => game.allParties.Count > 0 && game.allParties[0].name == "Renamed");
			Assert.Equal(saved, PartyLines(game));
			Assert.Equal(3, game.gameOptions.options[1].value);
			// The main menu's help was seen on the first visit, and that was saved too.
			Assert.False(game.gameOptions.displayMainMenuHelp);
		}

		static List<string> PartyLines(Hartacon game)
		{
			List<string> lines = new List<string>();
			foreach (Party party in game.allParties)
				lines.Add(party.id + " " + party.name + " " + party.type + " " + party.gold + " " + party.characters.Count + " " + party.characters[0].name + " " + party.characters[0].level);
			return lines;
		}
	}
}
