using System;
using System.IO;
using System.Linq;
using System.Reflection;
using IsoMapEditor.Classes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PrineFen.Tests
{
	/// <summary>
	/// The map editor as the main menu opens it, driven key by key, and the map checks it runs
	/// before an upload.
	/// </summary>
	[Collection("Game")]
	public class MapEditorTests
	{
		readonly GameFixture fixture;
		readonly Hartacon game;

		public MapEditorTests(GameFixture fixture)
		{
			this.fixture = fixture;
			game = fixture.Game;
			fixture.RunUntil(() => StartTests.AtMainMenu(game));
		}

		SceneMapEditor OpenEditor()
		{
			SceneMapEditor editor = null;
			fixture.Invoke(() => game.OpenScene(StartTests.TopScene(game), editor = new SceneMapEditor(game)));
			fixture.RunUntilActive(editor);
			return editor;
		}

		// One frame of the scene with only these keys pressed, one after another.
		void Press(SceneBase editor, params Keys[] keys)
		{
			fixture.Invoke(() =>
			{
				foreach (Keys key in keys)
				{
					KeyPress.Press(key);
					editor.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));
				}
			});
		}

		[Fact]
		public void ANewMapIsPaintedSavedIntoCustomMapsAndLoadsBackFromTheSaveFile()
		{
			int before = game.db.customMaps.Count;
			SceneMapEditor editor = OpenEditor();
			// New Map, create it with the default options (Grassland, 12 x 12).
			Press(editor, Keys.Enter, Keys.Enter);
			Assert.Equal(before + 1, game.db.customMaps.Count);
			Assert.True(Steamworks.SteamUserStats.GetAchievement("CustomMapLocal", out bool achieved) && achieved);
			// Terrain: raise the middle square; Objects: the block; Spawn: team 0; save and close.
			Press(editor, Keys.Enter, Keys.D2, Keys.Back, Keys.D2, Keys.Enter, Keys.Enter, Keys.Right, Keys.Back,
				Keys.D2, Keys.Enter, Keys.Enter, Keys.Back, Keys.Back);
			MapData map = game.db.customMaps.Last();
			Assert.Equal(12 * 12, map.maptiles.Length);
			Assert.True(map.maptiles[6 * 12 + 6].Height > 0);
			Assert.Equal(1, map.maptiles.Count(t => t.ObjectId == 2));
			Assert.Equal(1, map.maptiles.Count(t => t.TeamId == 0));
			Assert.True(map.validated);

			string file = Path.Combine(fixture.SaveDir, game.player.Id.ToString(), game.player.Id + ".sav");
			DateTime saved = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
			fixture.Invoke(() => game.RequestSave());
			fixture.RunUntil(() => File.Exists(file) && File.GetLastWriteTimeUtc(file) > saved);
			var inMemory = game.db.customMaps;
			fixture.Invoke(() => game.RequestLoad());
			fixture.RunUntil(() => game.db.customMaps != inMemory);
			// As the title does after the load: the authors, left out of the file.
			fixture.Invoke(() => game.db.LoadPlayers(game.GraphicsDevice));
			MapData loaded = game.db.customMaps.Single(m => m.id == map.id);
			Assert.Equal(map.maptiles.Select(t => (t.Height, t.TileId, t.ObjectId, t.TeamId)),
				loaded.maptiles.Select(t => (t.Height, t.TileId, t.ObjectId, t.TeamId)));
			fixture.Invoke(() => game.db.customMaps.Remove(loaded));
			fixture.ReturnToMainMenu();
		}

		// Spawn team 1, then the palette turned to Tools, which has one item: the cursor is kept on
		// it, so A opens painting and paints the middle square unpassable.
		[Fact]
		public void APaletteTurnedToFewerItemsKeepsTheCursorOnOne()
		{
			SceneMapEditor editor = OpenEditor();
			Press(editor, Keys.Enter, Keys.Enter, Keys.D2, Keys.D2, Keys.Right, Keys.D2, Keys.Enter, Keys.Enter, Keys.Back, Keys.Back);
			MapData map = game.db.customMaps.Last();
			Assert.True(map.maptiles[6 * 12 + 6].ForcedUnpassable);
			fixture.Invoke(() => game.db.customMaps.Remove(map));
			fixture.ReturnToMainMenu();
		}

		[Fact]
		public void ALocalMapIsClonedAndTheCloneRenamed()
		{
			MapData source = NewMapData(9, 8);
			source.id = 900;
			source.name = "Island";
			source.player = game.player;
			source.maptiles[3].Height = 2;
			source.maptiles[5].TeamId = 1;
			fixture.Invoke(() => game.db.customMaps.Add(source));
			SceneMapEditor editor = OpenEditor();
			// Local Maps, the first map, Clone; then save and close the copy.
			Press(editor, Keys.Down, Keys.Down, Keys.Enter);
			fixture.Invoke(() => ((WindowMapSelectPreviews)Field(editor, "mapSelectWindow")).Index = game.db.customMaps.IndexOf(source));
			Press(editor, Keys.Enter, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter, Keys.Back);
			MapData copy = game.db.customMaps.Last();
			Assert.Equal("Island Copy", copy.name);
			Assert.Equal(game.db.customMaps.Max(m => m.id), copy.id);
			Assert.NotSame(source.maptiles[3], copy.maptiles[3]);
			Assert.Equal(source.maptiles.Select(t => (t.Height, t.TeamId)), copy.maptiles.Select(t => (t.Height, t.TeamId)));

			// The copy stays selected and the menu on Clone: up to Rename, write an "s", then OK.
			Press(editor, Keys.Enter, Keys.Up, Keys.Up, Keys.Enter);
			WindowKeyboard keyboard = (WindowKeyboard)Field(editor, "keyboardWindow");
			fixture.Invoke(() => keyboard.Index = 44);
			Press(editor, Keys.Enter);
			fixture.Invoke(() => keyboard.Index = 73);
			Press(editor, Keys.Enter);
			Assert.Equal("Island Copys", copy.name);
			Assert.Equal("Island", source.name);
			fixture.Invoke(() => game.db.customMaps.RemoveAll(m => m.id >= source.id));
			fixture.ReturnToMainMenu();
		}

		[Fact]
		public void ACustomMapIsPickedInQuickBattleSetupAndTheBattleStartsOnIt()
		{
			MapData map = NewMapData(8, 8);
			map.id = 910;
			map.player = game.player;
			map.validated = true;
			for (int x = 0; x < 8; x++)
			{
				map.maptiles[x].TeamId = 0;
				map.maptiles[7 * 8 + x].TeamId = 1;
			}
			fixture.Invoke(() =>
			{
				game.db.customMaps.Add(map);
				// Its help page, which opens on the first visit, was seen.
				game.gameOptions.displaySetupHelp = false;
			});
			SceneBattleSetupHost setup = null;
			fixture.Invoke(() => game.OpenScene(StartTests.TopScene(game), setup = new SceneBattleSetupHost(game, StartTests.TopScene(game), ValsaRel.GameMode.Quick, new BelveVik.Room() { Host = game.player })));
			fixture.RunUntilActive(setup);
			// Two parties of the player's, in alliances 0 and 1 (picked in the setup's own party phase).
			fixture.Invoke(() =>
			{
				for (int i = 0; i < 2; i++)
				{
					setup.partySlots[i].party = game.allParties[i];
					setup.partySlots[i].player = game.allParties[i].player = game.player;
				}
			});
			// Map, the custom one, then Start.
			Press(setup, Keys.Down, Keys.Enter);
			WindowMapSelect maps = (WindowMapSelect)Field(setup, "mapSelectWindow");
			fixture.Invoke(() =>
			{
				// The list holds validated maps only, six a page.
				var page = (System.Collections.Generic.List<MapData>)Field(maps, "maps");
				while (!page.Contains(map))
					maps.NextPage();
				maps.SetCursorPosition(page.IndexOf(map));
			});
			Press(setup, Keys.Enter, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
			fixture.RunUntil(() => StartTests.TopScene(game) is SceneBattle && StartTests.TopScene(game).state == SceneState.Active);
			GameMap battleMap = (GameMap)Field(StartTests.TopScene(game), "map");
			Assert.Equal(910, battleMap.Id);
			// Everyone starts on the squares painted as spawns.
			foreach (Character character in (System.Collections.Generic.List<Character>)Field(StartTests.TopScene(game), "characters"))
				Assert.Contains(character.MapPositionPoint.Y, new[] { 0, 7 });
			fixture.Invoke(() => game.db.customMaps.Remove(map));
			fixture.ReturnToMainMenu();
		}

		[Fact]
		public void ValidationRefusesAMapWithTooFewFreeSquaresOrSplitInTwo()
		{
			fixture.Invoke(() =>
			{
				Assert.True(Validated(NewMapData(8, 8)));
				// 4 x 5 = 20 free squares, fewer than 24.
				Assert.False(Validated(NewMapData(4, 5)));
				// A wall of unpassable squares across the middle.
				MapData split = NewMapData(8, 8);
				for (int x = 0; x < 8; x++)
					split.maptiles[4 * 8 + x].ForcedUnpassable = true;
				Assert.False(Validated(split));
				// A wall too high to climb splits it just as well.
				MapData cliff = NewMapData(8, 8);
				for (int x = 0; x < 8; x++)
					for (int y = 4; y < 8; y++)
						cliff.maptiles[y * 8 + x].Height = 20;
				Assert.False(Validated(cliff));
			});
		}

		bool Validated(MapData mapData)
		{
			GameMap map = new GameMap(game, mapData, game.db.TilesetData(mapData.tilesetId), new SpriteBatch(game.GraphicsDevice));
			map.Initialize();
			map.Validate();
			return mapData.validated;
		}

		static MapData NewMapData(int width, int height)
		{
			MapData mapData = new MapData();
			mapData.id = 899;
			mapData.name = "Test";
			mapData.width = width;
			mapData.height = height;
			mapData.maptiles = new MapTile[width * height];
			for (int i = 0; i < height; i++)
				for (int j = 0; j < width; j++)
				{
					MapTile tile = new MapTile(j, i);
					tile.TileId = 1;
					tile.ObjectId = -1;
					tile.TeamId = -1;
					mapData.maptiles[i * width + j] = tile;
				}
			return mapData;
		}

		// A page of online maps that arrives when no list is awaited (its wait was cancelled) is
		// dropped: the editor stays on its menu.
		[Fact]
		public void AMapListThatArrivesOutsideItsWaitIsDropped()
		{
			SceneMapEditor editor = OpenEditor();
			BelveVik.NetMessage page = new BelveVik.NetMessage(0, 0);
			foreach (int value in new[] { (int)BelveVik.MessageType.DataUpdateReply2, 0, 1, 0 })
				page.Write(value);
			page.ResetPosition();
			fixture.Invoke(() => game.session.inputQueue.Add(page));
			Press(editor, Keys.None);
			Assert.Equal("Command", Field(editor, "phase").ToString());
			fixture.ReturnToMainMenu();
		}

		static object Field(object owner, string name)
		{
			return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}
	}
}
