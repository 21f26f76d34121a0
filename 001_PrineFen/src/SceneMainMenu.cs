/*
 * Runs the main menu. Initialize builds a command window of eleven text entries, plus a hidden
 * help window made from the page that LoadContent loads; then each SceneUpdate checks for A, a
 * click on an entry, or B. A chosen entry opens its child scene through Hartacon.OpenScene, with
 * this scene passed as the parent. B only moves the cursor to Exit, and choosing Exit deactivates
 * the window and raises Hartacon.ExitRequested.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BelveVik;
using ValsaRel;

namespace PrineFen
{
	//---------------
	// Main Menu
	//---------------
	// The hub that the title opens once loading ends. It never closes itself: leaving the game
	// goes through Hartacon.ExitRequested, since the title would open a new main menu.
	public class SceneMainMenu : SceneBase
	{
		WindowCommand commandWindow;

		public SceneMainMenu(Game game)
			: base(game)
		{
			title = "Main Menu";
			backgroundName = "Main Menu";
		}

		public override void Initialize()
		{
			base.Initialize();

			List<string> commands = new List<string>() { "Quick Battle", "Local Battle", "Campaign", "Multiplayer", "Parties", "Map Editor", "Achievements", "Help", "Options", "Keyboard", "Exit" };
			// The height follows the list at 24 pixels per entry, so eleven entries give 264.
			commandWindow = new WindowCommand(Game, 48, 144, 192, commands.Count * 24, 192, 24, 1, commands.Count, commands, false);
			commandWindow.Initialize();
			commandWindow.CenterH();
			Windows.Add(commandWindow);

			helpWindow = new WindowHelp(Game, 104, 120, 1024, 480, helpPages);
			helpWindow.Initialize();
			helpWindow.Z = HelpWindowZ;
			helpWindow.Visible = false;
			helpWindow.LoadSideButtons();

			StartPhaseCommand();

			// The help page opens by itself only on the first visit; the flag is cleared and saved at once.
			if (((Hartacon)Game).gameOptions.displayMainMenuHelp)
			{
				((Hartacon)Game).gameOptions.displayMainMenuHelp = false;
				OpenHelp();
				((Hartacon)Game).RequestSave();
			}
		}

		protected override void LoadContent()
		{
			base.LoadContent();
			helpPages = new List<Texture2D>();
			helpPages.Add(Game.Content.Load<Texture2D>("Resources/Pictures/Help/Main Menu Help"));
		}

		public override void SceneUpdate(GameTime gameTime)
		{
			base.SceneUpdate(gameTime);
			UpdatePhaseCommand();
		}

		private void StartPhaseCommand()
		{
			commandWindow.Active = true;
			ResetCommandHelp();
			CommandHelpListAdd(new CommandHelp(start, "Help", Command.Start));
		}

		private void UpdatePhaseCommand()
		{
			if (Input.Trigger(Command.A) || commandWindow.SelectionClick || Click(Command.A))
			{
				Hartacon game = (Hartacon)Game;
				// Each case matches the entry text, so every string here must equal its entry in
				// the list above; text that matches no case does nothing.
				switch (commandWindow.Command)
				{
					case "Quick Battle":
						// Quick and Local differ only in GameMode; each one gets a fresh Room
						// hosted by game.player.
						game.OpenScene(this, new SceneBattleSetupHost(Game, this, GameMode.Quick, new Room() { Host = game.player }));
						break;
					case "Local Battle":
						game.OpenScene(this, new SceneBattleSetupHost(Game, this, GameMode.Local, new Room() { Host = game.player }));
						break;
					case "Campaign":
						game.OpenScene(this, new SceneCampaignSavedataSelection(Game, SceneCampaignSavedataSelection.Mode.Load, null));
						break;
					case "Multiplayer":
						game.OpenScene(this, new SceneChannel(Game));
						break;
					case "Parties":
						game.OpenScene(this, new ScenePartySelection(Game));
						break;
					case "Map Editor":
						game.OpenScene(this, new SceneMapEditor(Game));
						break;
					case "Achievements":
						game.OpenScene(this, new SceneAchievements(Game));
						break;
					case "Help":
						game.OpenScene(this, new SceneHelp(Game));
						break;
					case "Options":
						game.OpenScene(this, new SceneSettings(Game));
						break;
					case "Keyboard":
						game.OpenScene(this, new SceneKeyboard(Game));
						break;
					case "Exit":
						// The window is deactivated so that no further choice is read while the
						// exit request is handled.
						commandWindow.Active = false;
						game.ExitRequested = true;
						break;
				}
			}
			else if (Input.Trigger(Command.B) || Click(Command.B))
			{
				// B does not leave the menu: with eleven entries the cursor goes to index 10,
				// Exit, and A must still confirm it.
				commandWindow.Index = commandWindow.Commands.Count - 1;
			}
		}
	}
}
