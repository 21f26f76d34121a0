using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace PrineFen.Tests
{
	/// <summary>
	/// The main menu's Options, Keyboard and Achievements, driven by key presses through the
	/// scenes' own updates, and the save file's gates on load.
	/// </summary>
	[Collection("Game")]
	public class MenusTests
	{
		readonly GameFixture fixture;
		readonly Hartacon game;

		public MenusTests(GameFixture fixture)
		{
			this.fixture = fixture;
			game = fixture.Game;
		}

		T Open<T>(T scene) where T : SceneBase
		{
			fixture.RunUntil(() => StartTests.AtMainMenu(game));
			fixture.Invoke(() => game.OpenScene(StartTests.TopScene(game), scene));
			fixture.RunUntilActive(scene);
			// A frame more: a scene's windows first update the frame after it turns Active, and a
			// window's first update takes the item under a resting pointer, which would undo Press's index.
			int frames = 0;
			fixture.RunUntil(() => frames++ == 1);
			return scene;
		}

		// The cursor starts on the item under the mouse pointer, so each test puts it first.
		void Press(SceneBase scene, string window, int index, params Keys[] keys)
		{
			fixture.Invoke(() => ((WindowSelectable)scene.GetType().GetField(window, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scene)).Index = index);
			foreach (Keys key in keys)
				fixture.PressKey(key);
		}

		string SaveFile { get { return Path.Combine(fixture.SaveDir, game.player.Id.ToString(), game.player.Id + ".sav"); } }

		void SaveAndWait(Action save)
		{
			DateTime before = File.Exists(SaveFile) ? File.GetLastWriteTimeUtc(SaveFile) : DateTime.MinValue;
			save();
			fixture.RunUntil(() => File.Exists(SaveFile) && File.GetLastWriteTimeUtc(SaveFile) > before);
		}

		void LoadAndWait()
		{
			FieldInfo requested = typeof(Hartacon).GetField("GameLoadRequested", BindingFlags.NonPublic | BindingFlags.Instance);
			fixture.Invoke(() => game.RequestLoad());
			fixture.RunUntil(() => !(bool)requested.GetValue(game));
		}

		[Fact]
		public void OptionsAreAppliedAtOnceAndSavedOnLeaving()
		{
			SceneSettings scene = Open(new SceneSettings(game));
			GameOptions options = game.gameOptions;
			try
			{
				// Music Volume up, Effects Volume down, Key Repeat Speed up, Mouse off.
				Press(scene, "optionsWindow", 0, Keys.Down, Keys.Right, Keys.Down, Keys.Left, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Right, Keys.Down, Keys.Down, Keys.Left);
				Assert.Equal(6, options.MusicVolume);
				Assert.Equal(4, options.EffectsVolume);
				Assert.Equal(4, options.KeyRepeatSpeed);
				Assert.Equal(0, options.Mouse);
				Assert.Equal(0.3f, MediaPlayer.Volume, 3);
				Assert.Equal(0.2f, SoundEffect.MasterVolume, 3);
				Assert.Equal(100, Input.repeatPeriod);
				Assert.False(Input.mouseActive);

				SaveAndWait(() => Press(scene, "optionsWindow", 8, Keys.Back));
				fixture.RunUntil(() => StartTests.AtMainMenu(game));
				fixture.Invoke(() => { options.options[1].value = 12; game.ApplyOptions(); });
				LoadAndWait();
				Assert.Equal(6, game.gameOptions.MusicVolume);
				Assert.Equal(0.3f, MediaPlayer.Volume, 3);
			}
			finally
			{
				fixture.Invoke(() => { game.gameOptions.Init(); game.ApplyOptions(); game.RequestSave(); });
				fixture.ReturnToMainMenu();
			}
		}

		[Fact]
		public void AKeyBoundInKeyboardIsSavedAndDrivesInputAfterALoad()
		{
			SceneKeyboard scene = Open(new SceneKeyboard(game));
			try
			{
				// Edit the first binding (Up) to K, then discard: Input keeps Up.
				Press(scene, "keysWindow", 0, Keys.Enter, Keys.K, Keys.Back);
				Assert.Equal(Keys.Up, Input.commandKeys[(int)Command.Up]);
				fixture.ReturnToMainMenu();

				// Edit it again, save and exit; a new start's default keys, then the save's: K moves
				// the cursor up a row (Right to Up).
				scene = Open(new SceneKeyboard(game));
				SaveAndWait(() => Press(scene, "keysWindow", 0, Keys.Enter, Keys.K, Keys.Y));
				fixture.Invoke(() => Input.ResetKeys());
				LoadAndWait();
				scene = Open(new SceneKeyboard(game));
				Press(scene, "keysWindow", 2, Keys.K);
				Assert.Equal(0, ((WindowKeys)typeof(SceneKeyboard).GetField("keysWindow", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scene)).Index);

				// Reset Default, then discard: Input keeps K.
				Press(scene, "keysWindow", 0, Keys.X, Keys.Back);
				Assert.Equal(Keys.K, Input.commandKeys[(int)Command.Up]);
			}
			finally
			{
				fixture.Invoke(() => { Input.ResetKeys(); game.gameOptions.keys = new List<Keys>(); game.RequestSave(); });
				fixture.ReturnToMainMenu();
			}
		}

		[Fact]
		public void AnAchievementUnlockedShowsAsAchieved()
		{
			// Program's own hook, which the fixture (started without Program.Main) does not set.
			Steamworks.SteamUserStats.UserStatsReceived += () => Program.userStatsReceived = true;
			Steamworks.SteamUserStats.SetAchievement("CustomMapLocal");
			Steamworks.SteamUserStats.StoreStats();
			Open(new SceneAchievements(game));
			fixture.RunUntil(() => game.db.achievements.Any(a => a.achieved));
			Assert.Equal(new[] { "CustomMapLocal" }, game.db.achievements.Where(a => a.achieved).Select(a => a.id));
			fixture.ReturnToMainMenu();
		}

		void WriteSave(ulong playerId, string version, int musicVolume)
		{
			GameOptions options = new GameOptions();
			options.Init();
			options.options[1].value = musicVolume;
			options.displayMainMenuHelp = false;
			List<Party> parties = new List<Party> { game.allParties[0] };
			WriteSaveBytes(Serialize(new HartaconSavedata(playerId, version, parties, new List<CampaignSavedata>(), options, new List<IsoMapEditor.Classes.MapData>())));
		}

		static byte[] Serialize(HartaconSavedata savedata)
		{
			MemoryStream stream = new MemoryStream();
			new XmlSerializer(typeof(HartaconSavedata)).Serialize(stream, savedata);
			return stream.ToArray();
		}

		void WriteSaveBytes(byte[] data)
		{
			byte[] key = System.Text.Encoding.Unicode.GetBytes("PLACEHOLDER_KEY0");
			File.WriteAllBytes(SaveFile, Encryption.Encrypt(data, key, new byte[16]));
		}

		List<string> LoadMessage()
		{
			LoadAndWait();
			WindowMessage message = (WindowMessage)typeof(Hartacon).GetField("messageWindow", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
			fixture.Invoke(() => game.CloseMessage());
			return message == null ? null : (List<string>)typeof(WindowMessage).GetField("text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(message);
		}

		[Fact]
		public void TheSaveGatesOtherPlayerOldVersionAndDamagedFile()
		{
			FieldInfo saveDisabled = typeof(Hartacon).GetField("GameSaveDisabled", BindingFlags.NonPublic | BindingFlags.Instance);
			fixture.RunUntil(() => StartTests.AtMainMenu(game));
			string renamed = null;
			fixture.Invoke(() => { renamed = game.allParties[0].name = "Saved party"; });
			try
			{
				// Another player's save: defaults, and saving is disabled, so the file stays.
				WriteSave(game.player.Id + 1, game.version, 17);
				Assert.Equal("Saved data not recognized. Saving disabled.", LoadMessage()[0]);
				Assert.NotEqual(17, game.gameOptions.MusicVolume);
				Assert.DoesNotContain(game.allParties, p => p.name == renamed);
				DateTime written = File.GetLastWriteTimeUtc(SaveFile);
				fixture.Invoke(() => game.RequestSave());
				int frames = 0;
				fixture.RunUntil(() => frames++ > 3);
				Assert.Equal(written, File.GetLastWriteTimeUtc(SaveFile));
				fixture.Invoke(() => saveDisabled.SetValue(game, false));

				// A beta version: its options load, its parties do not.
				WriteSave(game.player.Id, "beta v7.12", 17);
				Assert.Equal("Parties and Campaigns from previous versions", LoadMessage()[0]);
				Assert.Equal(17, game.gameOptions.MusicVolume);
				Assert.Equal(4, game.allParties.Count);
				Assert.DoesNotContain(game.allParties, p => p.name == renamed);

				// Any other version: nothing is taken.
				WriteSave(game.player.Id, "v6.0", 9);
				Assert.Equal("Saved data from version v6.0 cannot be loaded.", LoadMessage()[0]);
				Assert.Equal(17, game.gameOptions.MusicVolume);

				// A damaged file: defaults with the reading error.
				byte[] data = Serialize(new HartaconSavedata(game.player.Id, game.version, game.allParties, new List<CampaignSavedata>(), game.gameOptions, new List<IsoMapEditor.Classes.MapData>()));
				WriteSaveBytes(data.Take(data.Length / 2).ToArray());
				Assert.StartsWith("Error reading saved data (5).", LoadMessage()[0]);
				Assert.Equal(4, game.allParties.Count);
			}
			finally
			{
				fixture.Invoke(() => { saveDisabled.SetValue(game, false); game.gameOptions.Init(); game.ApplyOptions(); game.RequestSave(); });
				fixture.ReturnToMainMenu();
			}
		}
	}
}
