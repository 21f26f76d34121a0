/*
 * Runs a help screen as a state machine: a main command window leads to Gameplay, Database or
 * Info, and each of these has its own command window and one or more content windows. SceneUpdate
 * dispatches on phase, and within a phase on subPhase. Each Start method sets the state, shows and
 * activates windows and rebuilds the button hints, while each Update method polls input and calls
 * the next Start method. All windows are built once in Initialize and only toggled afterwards. B
 * steps back one level, and from the top level it leaves the scene.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
	internal class SceneHelp : SceneBase
	{
		/// <summary>
		/// Top-level state; Command is the main menu and the other three match its entries.
		/// </summary>
		enum Phase
		{
			Command,
			Gameplay,
			Database,
			Info
		}
		/// <summary>
		/// Second-level state inside a phase. Selection means that phase's command window has
		/// focus, and the others mean a content window is open. Each phase's Update method handles
		/// only the sub-phases reachable from it.
		/// </summary>
		enum SubPhase
		{
			Selection,
			StatusAilments,
			Stats,
			Keys,
			GameplayTopics,
		}

		Phase phase;
		SubPhase subPhase;

		WindowCommand commandWindow;
		WindowCommand gameplayCommandWindow;
		WindowCommand databaseCommandWindow;
		WindowCommand infoCommandWindow;
		WindowStatusAilmentsInfo statusAilmentsInfoWindow;
		WindowStatsInfo statsInfoWindow;
		WindowKeysInfoPic keysInfoPicWindow;
		WindowHelp gameplayHelpWindow;

		string command = "";
		/// <summary>
		/// Label of the last gameplay topic whose pages were loaded into the help window. It is
		/// compared each frame to detect cursor movement and reset to empty when a phase starts.
		/// </summary>
		string subCommand = "";

		/// <summary>
		/// One page list per gameplay topic, indexed in the same order as the gameplay command
		/// entries.
		/// </summary>
		List<List<Texture2D>> gameplayHelpPages;

		public SceneHelp(Game game) : base(game)
		{
			title = "Help";
		}

		/// <summary>
		/// Creates every window once and adds it to Windows, hidden except for the main menu; later
		/// phases only show, hide and activate them.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			List<string> commandWindowCommands = new List<string>()
			{
				"Gameplay",
				"Database",
				"Info"
			};
			// One size argument is 32 per entry, so adding a command to the list grows the window
			// to fit.
			commandWindow = new WindowCommand(
				Game,
				48,
				120,
				192,
				32 * commandWindowCommands.Count,
				192,
				32,
				1,
				commandWindowCommands.Count,
				commandWindowCommands,
				false);
			commandWindow.Initialize();
			Windows.Add(commandWindow);

			List<string> gameplayCommandWindowCommands = new List<string>()
			{
				"Attacks and Skills",
				"Facing",
				"Elevation",
				"Status Ailments",
				"Development"
			};
			// Placed at the same spot as the main menu. Only one command window is shown at a
			// time, so they replace one another on screen.
			gameplayCommandWindow = new WindowCommand(
				Game,
				48,
				120,
				192,
				32 * gameplayCommandWindowCommands.Count,
				192,
				32,
				1,
				gameplayCommandWindowCommands.Count,
				gameplayCommandWindowCommands,
				false);
			gameplayCommandWindow.Initialize();
			gameplayCommandWindow.title = "GAMEPLAY";
			gameplayCommandWindow.Visible = false;
			Windows.Add(gameplayCommandWindow);

			List<string> databaseCommandWindowCommands = new List<string>()
			{
				"Stats",
				"Status Ailments"
			};
			databaseCommandWindow = new WindowCommand(
				Game,
				48,
				120,
				192,
				32 * databaseCommandWindowCommands.Count,
				192,
				32,
				1,
				databaseCommandWindowCommands.Count,
				databaseCommandWindowCommands,
				false);
			databaseCommandWindow.Initialize();
			databaseCommandWindow.title = "DATABASE";
			databaseCommandWindow.Visible = false;
			Windows.Add(databaseCommandWindow);

			List<string> infoCommandWindowCommands = new List<string>()
			{
				"Controls/Keys"
			};
			infoCommandWindow = new WindowCommand(
				Game,
				48,
				120,
				192,
				32 * infoCommandWindowCommands.Count,
				192,
				32,
				1,
				infoCommandWindowCommands.Count,
				infoCommandWindowCommands,
				false);
			infoCommandWindow.Initialize();
			infoCommandWindow.title = "INFO";
			infoCommandWindow.Visible = false;
			Windows.Add(infoCommandWindow);

			// The three content windows and the help window share one position to the right of the
			// menus and are shown one at a time.
			statusAilmentsInfoWindow = new WindowStatusAilmentsInfo(
				Game,
				312,
				120);
			statusAilmentsInfoWindow.Initialize();
			statusAilmentsInfoWindow.HideIndicatorWhenNotActive();
			statusAilmentsInfoWindow.Visible = false;
			statusAilmentsInfoWindow.LoadSideButtons();
			Windows.Add(statusAilmentsInfoWindow);

			statsInfoWindow = new WindowStatsInfo(
				Game,
				312,
				120);
			statsInfoWindow.Initialize();
			statsInfoWindow.HideIndicatorWhenNotActive();
			statsInfoWindow.Visible = false;
			statsInfoWindow.LoadSideButtons();
			Windows.Add(statsInfoWindow);

			keysInfoPicWindow = new WindowKeysInfoPic(
				Game,
				312,
				120);
			keysInfoPicWindow.Initialize();
			keysInfoPicWindow.Visible = false;
			Windows.Add(keysInfoPicWindow);

			// Starts with no pages; UpdateSubPhaseGameplaySelection assigns the list for the
			// highlighted topic.
			gameplayHelpWindow = new WindowHelp(
				Game,
				312,
				120,
				864,
				504,
				null);
			gameplayHelpWindow.Initialize();
			gameplayHelpWindow.Visible = false;
			gameplayHelpWindow.LoadSideButtons();
			Windows.Add(gameplayHelpWindow);

			// Called last because it shows and activates commandWindow, which must already exist.
			StartPhaseCommand();
		}
		protected override void LoadContent()
		{
			base.LoadContent();

			// Entry i holds the pages for gameplay entry i, so adding a topic means changing both
			// lists in the same order. Here each topic has a single picture.
			gameplayHelpPages = new List<List<Texture2D>>();

			gameplayHelpPages.Add(new List<Texture2D>());
			gameplayHelpPages[0].Add(Game.Content.Load<Texture2D>("Resources/Pictures/Help/Attacks and Skills Help"));

			gameplayHelpPages.Add(new List<Texture2D>());
			gameplayHelpPages[1].Add(Game.Content.Load<Texture2D>("Resources/Pictures/Help/Facing Help"));

			gameplayHelpPages.Add(new List<Texture2D>());
			gameplayHelpPages[2].Add(Game.Content.Load<Texture2D>("Resources/Pictures/Help/Elevation Help"));

			gameplayHelpPages.Add(new List<Texture2D>());
			gameplayHelpPages[3].Add(Game.Content.Load<Texture2D>("Resources/Pictures/Help/Status Ailments Help"));

			gameplayHelpPages.Add(new List<Texture2D>());
			gameplayHelpPages[4].Add(Game.Content.Load<Texture2D>("Resources/Pictures/Help/Development Help"));
		}
		public override void SceneUpdate(GameTime gameTime)
		{
			base.SceneUpdate(gameTime);

			// A phase value other than these four does nothing here.
			switch (phase)
			{
				case Phase.Command:
					UpdatePhaseCommand();
					break;
				case Phase.Gameplay:
					UpdatePhaseGameplay();
					break;
				case Phase.Database:
					UpdatePhaseDatabase();
					break;
				case Phase.Info:
					UpdatePhaseInfo();
					break;
			}
		}

		private void StartPhaseCommand()
		{
			phase = Phase.Command;

			commandWindow.Show();
			commandWindow.Active = true;

			ResetCommandHelp();
		}
		private void UpdatePhaseCommand()
		{
			// A, a click on a row or a click on the A hint all confirm. A disabled item is ignored
			// and the menu stays active.
			if (Input.Trigger(Command.A) || commandWindow.SelectionClick || Click(Command.A))
			{
				if (commandWindow.CurrentItemEnabled)
				{
					commandWindow.Active = false;
					commandWindow.Hide();

					// Dispatches by label text, so these strings must match the labels built in
					// Initialize.
					switch (commandWindow.Command)
					{
						case "Gameplay":
							StartPhaseGameplay();
							break;
						case "Database":
							StartPhaseDatabase();
							break;
						case "Info":
							StartPhaseInfo();
							break;
					}
				}
			}

			// Checked separately from A, so B leaves the scene from the top menu.
			if (Input.Trigger(Command.B) || Click(Command.B))
			{
				Exit();
			}
		}

		private void StartPhaseGameplay()
		{
			phase = Phase.Gameplay;
			
			// Clearing subCommand makes the next selection update see a change. The highlighted
			// topic's pages then load even if the cursor did not move.
			subCommand = "";

			// Shown here but activated in StartSubPhaseGameplaySelection, which also runs when
			// returning from a topic.
			gameplayCommandWindow.Show();

			StartSubPhaseGameplaySelection();
		}
		private void UpdatePhaseGameplay()
		{
			switch (subPhase)
			{
				case SubPhase.Selection:
					UpdateSubPhaseGameplaySelection();
					break;
				case SubPhase.GameplayTopics:
					UpdateSubPhaseGameplayTopics();
					break;
			}
		}
		private void StartSubPhaseGameplaySelection()
		{
			subPhase = SubPhase.Selection;

			gameplayCommandWindow.Active = true;
			ResetCommandHelp();
		}
		private void UpdateSubPhaseGameplaySelection()
		{
			// When the highlighted entry differs from the last one, the help window's pages and
			// title switch to it. Because of the else, A pressed in that same frame is ignored.
			// For example, moving from Facing to Elevation loads gameplayHelpPages[2].
			if (gameplayCommandWindow.Command != subCommand)
			{
				subCommand = gameplayCommandWindow.Command;
				gameplayHelpWindow.HelpPages = gameplayHelpPages[gameplayCommandWindow.Index];
				gameplayHelpWindow.title = gameplayCommandWindow.Command;
			}
			else if (Input.Trigger(Command.A) || gameplayCommandWindow.SelectionClick || Click(Command.A))
			{
				if (gameplayCommandWindow.CurrentItemEnabled)
				{
					// The help window already holds this topic's pages from the change check
					// above, so it only needs to be shown.
					gameplayHelpWindow.Show();

					gameplayCommandWindow.Active = false;

					StartSubPhaseGameplayTopics();
				}
			}

			// Going back also hides the help window, whether or not it was shown, before returning
			// to the main menu.
			if (Input.Trigger(Command.B) || Click(Command.B))
			{
				gameplayCommandWindow.Active = false;
				gameplayCommandWindow.Hide();
				gameplayHelpWindow.Visible = false;

				StartPhaseCommand();
			}
		}
		/// <summary>
		/// The command window stays visible but inactive while the pages are read.
		/// </summary>
		private void StartSubPhaseGameplayTopics()
		{
			subPhase = SubPhase.GameplayTopics;
			
			ClearCommandHelp();
			CommandHelpListAdd(new CommandHelp(b, "Back", Command.B));
			CommandHelpListAdd(new CommandHelp(dLeftRight, "Prev/Next", Command.Right, Command.Left));
		}
		private void UpdateSubPhaseGameplayTopics()
		{
			// Returning reactivates the gameplay menu through StartSubPhaseGameplaySelection,
			// which also restores the default hints.
			if (Input.Trigger(Command.B) || Click(Command.B))
			{
				gameplayHelpWindow.Visible = false;
				StartSubPhaseGameplaySelection();
			}
		}

		private void StartPhaseDatabase()
		{
			phase = Phase.Database;
			
			subCommand = "";

			databaseCommandWindow.Show();

			StartSubPhaseDatabaseSelection();
		}
		private void UpdatePhaseDatabase()
		{
			switch (subPhase)
			{
				case SubPhase.Selection:
					UpdateSubPhaseDatabaseSelection();
					break;
				case SubPhase.StatusAilments:
					UpdateSubPhaseStatusAilments();
					break;
				case SubPhase.Stats:
					UpdateSubPhaseStats();
					break;
			}
		}
		private void StartSubPhaseDatabaseSelection()
		{
			subPhase = SubPhase.Selection;

			databaseCommandWindow.Active = true;
			ResetCommandHelp();
		}
		private void UpdateSubPhaseDatabaseSelection()
		{
			if (Input.Trigger(Command.A) || databaseCommandWindow.SelectionClick || Click(Command.A))
			{
				if (databaseCommandWindow.CurrentItemEnabled)
				{
					databaseCommandWindow.Active = false;

					// Each case opens a content window that takes focus; the database menu stays
					// visible behind it.
					switch (databaseCommandWindow.Command)
					{
						case "Status Ailments":
							StartSubPhaseStatusAilments();
							break;
						case "Stats":
							databaseCommandWindow.Active = false;
							StartSubPhaseStats();
							break;
					}
				}
			}

			// Hides both content windows as well as the menu before going back to the top level.
			if (Input.Trigger(Command.B) || Click(Command.B))
			{
				statusAilmentsInfoWindow.Visible = false;
				statsInfoWindow.Visible = false;

				databaseCommandWindow.Active = false;
				databaseCommandWindow.Hide();

				StartPhaseCommand();
			}
		}
		private void StartSubPhaseStatusAilments()
		{
			subPhase = SubPhase.StatusAilments;
			statusAilmentsInfoWindow.Show();
			statusAilmentsInfoWindow.Active = true;

			ClearCommandHelp();
			CommandHelpListAdd(new CommandHelp(b, "Back", Command.B));
			CommandHelpListAdd(new CommandHelp(dLeftRight, "Prev/Next", Command.Right, Command.Left));
		}
		private void UpdateSubPhaseStatusAilments()
		{
			// Paging here reacts only to clicks on the Left and Right hints. B is checked last, so
			// a page click in the same frame takes priority.
			if (Click(Command.Left))
			{
				statusAilmentsInfoWindow.PrevPage();
			}
			else if (Click(Command.Right))
			{
				statusAilmentsInfoWindow.NextPage();
			}
			else if (Input.Trigger(Command.B) || Click(Command.B))
			{
				// Deactivated and hidden before StartSubPhaseDatabaseSelection gives focus back to
				// the menu.
				statusAilmentsInfoWindow.Active = false;
				statusAilmentsInfoWindow.Visible = false;
				StartSubPhaseDatabaseSelection();
			}
		}
		private void StartSubPhaseStats()
		{
			subPhase = SubPhase.Stats;
			statsInfoWindow.Show();
			statsInfoWindow.Active = true;

			ClearCommandHelp();
			CommandHelpListAdd(new CommandHelp(b, "Back", Command.B));
			CommandHelpListAdd(new CommandHelp(dLeftRight, "Prev/Next", Command.Right, Command.Left));
		}
		private void UpdateSubPhaseStats()
		{
			// Same paging and back handling as the status ailments view, applied to the stats
			// window.
			if (Click(Command.Left))
			{
				statsInfoWindow.PrevPage();
			}
			else if (Click(Command.Right))
			{
				statsInfoWindow.NextPage();
			}
			else if (Input.Trigger(Command.B) || Click(Command.B))
			{
				statsInfoWindow.Active = false;
				statsInfoWindow.Visible = false;
				StartSubPhaseDatabaseSelection();
			}
		}

		private void StartPhaseInfo()
		{
			phase = Phase.Info;
			
			subCommand = "";

			// Info has a single entry, Controls/Keys, which opens a picture window.
			infoCommandWindow.Show();
			
			StartSubPhaseInfoSelection();
		}
		private void UpdatePhaseInfo()
		{
			switch (subPhase)
			{
				case SubPhase.Selection:
					UpdateSubPhaseInfoSelection();
					break;
				case SubPhase.Keys:
					UpdateSubPhaseKeys();
					break;
			}
		}
		private void StartSubPhaseInfoSelection()
		{
			subPhase = SubPhase.Selection;

			infoCommandWindow.Active = true;
			ResetCommandHelp();
		}
		private void UpdateSubPhaseInfoSelection()
		{
			if (Input.Trigger(Command.A) || infoCommandWindow.SelectionClick || Click(Command.A))
			{
				if (infoCommandWindow.CurrentItemEnabled)
				{
					infoCommandWindow.Active = false;

					switch (infoCommandWindow.Command)
					{
						case "Controls/Keys":
							StartSubPhaseKeys();
							break;
					}
				}
			}

			if (Input.Trigger(Command.B) || Click(Command.B))
			{
				infoCommandWindow.Active = false;
				infoCommandWindow.Hide();
				
				StartPhaseCommand();
			}
		}
		/// <summary>
		/// The keys picture is only shown, not activated, and the only hint offered is Back.
		/// </summary>
		private void StartSubPhaseKeys()
		{
			subPhase = SubPhase.Keys;
			keysInfoPicWindow.Show();

			ClearCommandHelp();
			CommandHelpListAdd(new CommandHelp(b, "Back", Command.B));
		}
		private void UpdateSubPhaseKeys()
		{
			// Hiding the picture and restarting the selection sub-phase reactivates the info menu,
			// which stayed visible.
			if (Input.Trigger(Command.B) || Click(Command.B))
			{
				keysInfoPicWindow.Visible = false;
				StartSubPhaseInfoSelection();
			}
		}
	}
}
