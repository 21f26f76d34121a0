/*
 * Runs the campaign hub screen as a phase state machine. Each StartPhase method sets `phase`,
 * shows and activates that phase's windows and rebuilds the command help bar. SceneUpdate
 * refreshes the location menu and character panels every frame, then calls the UpdatePhase method
 * for the current phase; that method reads input and either acts or calls another StartPhase
 * method. Shops, training, saving and battles open as child scenes with this scene as parent.
 * Battle results return through BattleEnd, which reads the still-unchanged `phase` to tell a map
 * battle from a dungeon battle, and hires return through Recruit.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using ValsaRel;
using BelveVik;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Steamworks;

#endregion

namespace PrineFen
{
	/// <summary>
	/// This is a game component that implements IUpdateable.
	/// </summary>
	public class SceneCampaign : SceneBase
	{
		#region Inner Types
		/// <summary>
		/// The current value picks which UpdatePhase method SceneUpdate runs each frame. It is also
		/// read by StartBattle and BattleEnd.
		/// </summary>
		private enum Phase
		{
			Command = 0,
			RanksCommand = 1,
			LocationCommand = 2,
			Map = 3,
			Battle = 4,
			Dungeon = 5,
			Formation = 6,
			ExitConfirm = 7,
			ReleaseCharacterConfirm = 8,
			ClinicConfirm = 9,
			GameOver = 10,
			Victory = 11,
			InputPartyName = 12,
		}

		/// <summary>
		/// Chooses which detail panel sits beside the status window in Formation. It keeps its
		/// value between visits, so Formation reopens on the last panel used.
		/// </summary>
		private enum StatusViewMode
		{
			Equipment = 0,
			Skills = 1,
		}
		#endregion
		#region Fields
		/// <summary>
		/// Stays at Map or Dungeon while a battle scene is open. BattleEnd relies on that value to
		/// know which progress to record.
		/// </summary>
		private Phase phase;
		private Campaign campaign;
		/// <summary>
		/// Resolved from homeLocationId at construction. Every change to it also writes
		/// homeLocationId, so a saved campaign resumes here.
		/// </summary>
		private Location currentLocation;
		/// <summary>
		/// During Map phase this follows the location nearest the map cursor. It is set back to
		/// null when travel is cancelled or a map battle is lost.
		/// </summary>
		private Location targetLocation;
		private BattleOptions battleOptions;

		private SortCriterium sortCriterium;
		private StatusViewMode statusViewMode;

		/// <summary>
		/// Computed when the clinic prompt opens and charged when the player confirms, so the price
		/// shown is the price paid.
		/// </summary>
		private int clinicCost;

		private WindowCommand commandWindow;
		private WindowCommand ranksCommandWindow;
		private WindowCommand locationCommandWindow;
		private WindowStageSelection dungeonStageSelectionWindow;
		private WindowLocationPreview locationPreviewWindow;
		private WindowCharacterSelect characterSelectWindow;
		private WindowCampaignInfo campaignInfoWindow;
		private WindowCharacterStatus characterStatusWindow;
		private WindowEquipment equipmentWindow;
		private WindowCharacterSkills skillsWindow;
		private WindowWorldMap worldMapWindow;
		private WindowConfirm exitConfirmWindow;
		private WindowConfirm releaseCharacterConfirmWindow;
		private WindowConfirm clinicConfirmWindow;
		private WindowMessage gameOverWindow;
		private WindowKeyboard keyboardWindow;
		private WindowOrder sortWindow;
		#endregion

		#region Properties
		public Location CurrentLocation
		{
			get
			{
				return currentLocation;
			}
		}

		public Location TargetLocation
		{
			get
			{
				return targetLocation;
			}
		}
		#endregion

		/// <summary>
		/// Only stores the campaign and resolves the starting location here. All windows are built
		/// later in Initialize.
		/// </summary>
		public SceneCampaign( Game game, Campaign campaign )
			: base( game )
		{
			title = "Campaign";

			this.campaign = campaign;

			currentLocation = campaign.GetLocationById( campaign.homeLocationId );
		}

		/// <summary>
		/// Builds each window hidden at fixed screen positions and registers it in Windows. It then
		/// enters Command phase, and opens help once if the first-run option is still set.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			// The order of this list fixes the indexes RefreshPhaseCommandWindow uses: 1 is
			// Location and 2 is Map. Height is one 24-pixel row per command, so 5 commands give
			// 120.
			List<string> commands = new List<string> {"Party", "Location", "Map", "Save", "Exit"};

			commandWindow = new WindowCommand( Game, 64, 108, 180, commands.Count*24, 180, 24, 1, commands.Count, commands, false );
			commandWindow.Initialize();
			commandWindow.Visible = false;
			Windows.Add( commandWindow );

			// The indexes used by RefreshRanksCommandWindow follow this order: 0 Units, 1 Equip, 2
			// Skills, 3 Training, 4 Dismiss, 5 Rest, 6 Rename Party.
			List<string> ranksCommands = new List<string> { "Units", "Equip", "Skills", "Training", "Dismiss", "Rest", "Rename Party" };

			ranksCommandWindow = new WindowCommand( Game, 688, 108, 180, ranksCommands.Count * 24, 180, 24, 1, ranksCommands.Count, ranksCommands, false );
			ranksCommandWindow.Initialize();
			ranksCommandWindow.title = "PARTY";
			ranksCommandWindow.Visible = false;
			Windows.Add( ranksCommandWindow );

			sortWindow = new WindowOrder( Game, 304, 456 + 96, 6 * 24, 24, sortCriterium );
			sortWindow.Initialize();
			sortWindow.Visible = false;
			Windows.Add( sortWindow );

			// RefreshLocationCommandWindow toggles all six of these entries, indexes 0 to 5,
			// together.
			List<string> locationCommands = new List<string> { "Dungeon", "Equip Shop", "Skills Shop", "Academy", "Tavern", "Clinic", };

			locationCommandWindow = new WindowCommand( Game, 688, 108, 180, locationCommands.Count * 24, 180, 24, 1, locationCommands.Count, locationCommands, false );
			locationCommandWindow.Initialize();
			locationCommandWindow.title = "LOCATION";
			locationCommandWindow.Visible = false;
			Windows.Add( locationCommandWindow );

			characterSelectWindow = new WindowCharacterSelect( Game, 304, 108, campaign.party );
			characterSelectWindow.Initialize();
			characterSelectWindow.Visible = false;
			Windows.Add( characterSelectWindow );

			characterStatusWindow = new WindowCharacterStatus( Game, 684, 108, false );
			characterStatusWindow.Initialize();
			characterStatusWindow.Visible = false;
			// Seeds the status window with the currently selected character before it is first
			// shown. SceneUpdate then keeps it current every frame.
			characterStatusWindow.RefreshData( characterSelectWindow.Character, null, -1, null );
			Windows.Add( characterStatusWindow );

			// The equipment and skills panels share one spot, 240 pixels right of the status
			// window, and only one is shown at a time. The raised Z draws them over the status
			// window.
			equipmentWindow = new WindowEquipment( Game, characterStatusWindow.Position.X + 240, characterStatusWindow.Position.Y );
			equipmentWindow.Initialize();
			equipmentWindow.Visible = false;
			equipmentWindow.HideCursor();
			equipmentWindow.HideIndicatorWhenNotActive();
			equipmentWindow.Opacity = 0;
			equipmentWindow.Z += 10;
			Windows.Add( equipmentWindow );

			skillsWindow = new WindowCharacterSkills( Game, characterStatusWindow.Position.X + 240, characterStatusWindow.Position.Y );
			skillsWindow.Initialize();
			skillsWindow.HideCursor();
			skillsWindow.HideIndicatorWhenNotActive();
			skillsWindow.Opacity = 0;
			skillsWindow.Z += 10;
			skillsWindow.Visible = false;
			Windows.Add( skillsWindow );

			worldMapWindow = new WindowWorldMap( Game, 304, 108, this, campaign );
			worldMapWindow.Initialize();
			// Keeps the map pinned to the current location until Map phase sets `moving`.
			worldMapWindow.LockCurrentLocation();
			worldMapWindow.Visible = false;
			Windows.Add( worldMapWindow );

			// The preview starts on the current location. Map phase later points it at the target
			// under the cursor.
			locationPreviewWindow = new WindowLocationPreview( Game, 64, 444, campaign, currentLocation );
			locationPreviewWindow.Initialize();
			locationPreviewWindow.Visible = false;
			Windows.Add( locationPreviewWindow );

			campaignInfoWindow = new WindowCampaignInfo( Game, 64, 288, campaign );
			campaignInfoWindow.Initialize();
			campaignInfoWindow.Visible = false;
			Windows.Add( campaignInfoWindow );

			// Index 0 (Yes) leads to the save-and-exit scene and index 1 (No) exits without
			// saving. The Z places it above the dimming overlay.
			exitConfirmWindow = new WindowConfirm( Game, 0, 0, 400, new List<string> { "Save data?" }, new List<string> { "Yes", "No" } );
			exitConfirmWindow.Initialize();
			exitConfirmWindow.Center();
			exitConfirmWindow.Z = OverOverlayZ;
			Windows.Add( exitConfirmWindow );

			// The text is left blank here; StartPhaseReleaseCharacterConfirm fills in the
			// character's name each time.
			releaseCharacterConfirmWindow = new WindowConfirm( Game, 0, 0, 400, new List<string> { "" }, new List<string> { "Yes", "No" } );
			releaseCharacterConfirmWindow.Initialize();
			releaseCharacterConfirmWindow.Center();
			Windows.Add( releaseCharacterConfirmWindow );

			// Blank for now; StartPhaseClinicConfirm writes the computed price into it.
			clinicConfirmWindow = new WindowConfirm( Game, 0, 0, 400, new List<string> { "" }, new List<string> { "Yes", "No" } );
			clinicConfirmWindow.Initialize();
			clinicConfirmWindow.Center();
			Windows.Add( clinicConfirmWindow );

			// The victory phase reuses this window with replaced text.
			gameOverWindow = new WindowMessage( Game, 0, 0, 400, 30, new List<string> { "Campaign is over." } );
			gameOverWindow.Initialize();
			gameOverWindow.Center();
			gameOverWindow.Z = OverOverlayZ;
			Windows.Add( gameOverWindow );

			helpWindow = new WindowHelp(Game, 104, 120, 1024, 480, helpPages);
			helpWindow.Initialize();
			helpWindow.Z = HelpWindowZ;
			helpWindow.Visible = false;
			helpWindow.LoadSideButtons();

			keyboardWindow = new WindowKeyboard(Game, 360, 384);
			keyboardWindow.Initialize();
			keyboardWindow.LoadSideButtonsBumpers();
			keyboardWindow.Visible = false;
			keyboardWindow.Center();
			Windows.Add(keyboardWindow);

			// Must come after every window exists, because it shows several of them.
			StartPhaseCommand();

			// Clears the option and requests a save so the automatic help shows only on the first
			// campaign visit.
			if (((Hartacon)Game).gameOptions.displayCampaignHelp)
			{
				((Hartacon)Game).gameOptions.displayCampaignHelp = false;
				OpenHelp();
				((Hartacon)Game).RequestSave();
			}
		}

		/// <summary>
		/// Fills helpPages, which Initialize reads after base.Initialize when it builds the help
		/// window.
		/// </summary>
		protected override void LoadContent()
		{
			base.LoadContent();
			helpPages = new List<Texture2D>();
			helpPages.Add(Game.Content.Load<Texture2D>("Resources/Pictures/Help/Campaign Help"));
			helpPages.Add(Game.Content.Load<Texture2D>("Resources/Pictures/Help/Campaign Help 2"));
		}

		#region Update Methods
		/// <summary>
		/// Allows the game component to update itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		public override void SceneUpdate( GameTime gameTime )
		{
			// Refreshing before the phase dispatch means menu states and panels already match the
			// current location and selection when this frame's input is handled.
			base.SceneUpdate( gameTime );

			RefreshLocationCommandWindow();
			RefreshCharacterStatus();

			switch ( phase )
			{
				case Phase.Command:
					UpdatePhaseCommand();
					break;
				case Phase.RanksCommand:
					UpdatePhaseRanksCommand();
					break;
				case Phase.LocationCommand:
					UpdatePhaseLocationCommand();
					break;
				case Phase.Formation:
					UpdatePhaseFormation();
					break;
				case Phase.Dungeon:
					UpdatePhaseDungeon();
					break;
				case Phase.Map:
					UpdatePhaseMap();
					break;
				case Phase.ExitConfirm:
					UpdatePhaseExitConfirm();
					break;
				case Phase.ReleaseCharacterConfirm:
					UpdatePhaseReleaseCharacterConfirm();
					break;
				case Phase.ClinicConfirm:
					UpdatePhaseClinicConfirm();
					break;
				case Phase.GameOver:
					UpdatePhaseGameOver();
					break;
				case Phase.Victory:
					UpdatePhaseVictory();
					break;
				case Phase.InputPartyName:
					UpdatePhaseInputPartyName(gameTime);
					break;
			}
		}

		/// <summary>
		/// All six location services are enabled only at a village whose state is Completed.
		/// Anywhere else every entry is disabled, Dungeon included.
		/// </summary>
		private void RefreshLocationCommandWindow()
		{
			if ( currentLocation.data.locationType == LocationType.Village && currentLocation.state == LocationState.Completed )
			{
				locationCommandWindow.EnableItem( 0 );
				locationCommandWindow.EnableItem( 1 );
				locationCommandWindow.EnableItem( 2 );
				locationCommandWindow.EnableItem( 3 );
				locationCommandWindow.EnableItem( 4 );
				locationCommandWindow.EnableItem( 5 );
			}
			else
			{
				locationCommandWindow.DisableItem( 0 );
				locationCommandWindow.DisableItem( 1 );
				locationCommandWindow.DisableItem( 2 );
				locationCommandWindow.DisableItem( 3 );
				locationCommandWindow.DisableItem( 4 );
				locationCommandWindow.DisableItem( 5 );
			}
		}

		/// <summary>
		/// Keeps the status, equipment and skills panels on whichever character the selection
		/// cursor is on.
		/// </summary>
		private void RefreshCharacterStatus()
		{
			characterStatusWindow.RefreshData( characterSelectWindow.Character, null, -1, null );
			equipmentWindow.Character = characterSelectWindow.Character;
			skillsWindow.Character = characterSelectWindow.Character;
		}

		#region Command Phase
		/// <summary>
		/// Most phases return through here. It re-applies completion locks and brings back the
		/// campaign info, command menu, world map and preview.
		/// </summary>
		private void StartPhaseCommand()
		{
			RefreshPhaseCommandWindow();
			campaignInfoWindow.Show();
			commandWindow.Show();
			worldMapWindow.Show();
			locationPreviewWindow.Show();
			commandWindow.Active = true;

			phase = Phase.Command;

			ResetCommandHelp();
			CommandHelpListAdd(new CommandHelp(start, "Help", Command.Start));
		}

		/// <summary>
		/// A acts only on an enabled entry. B does not leave the scene; it moves the cursor to the
		/// last entry, Exit (index 4 of 5), so a following A opens the exit prompt.
		/// </summary>
		private void UpdatePhaseCommand()
		{
			if ( Input.Trigger( Command.A ) || commandWindow.SelectionClick || Click( Command.A ) )
			{
				if ( commandWindow.CurrentItemEnabled )
				{
					switch ( commandWindow.Command )
					{
						case "Party":
							commandWindow.Active = false;
							// Party and Location hide the world map to make room for their side
							// menus. Map keeps it visible because the map itself is where input
							// happens.
							worldMapWindow.Hide();
							StartPhaseRanksCommand();
							break;
						case "Location":
							commandWindow.Active = false;
							worldMapWindow.Hide();
							StartPhaseLocationCommand();
							break;
						case "Map":
							commandWindow.Active = false;
							StartPhaseMap();
							break;
						case "Save":
							// The save screen opens as a child scene while phase stays Command, so
							// this menu is waiting when it closes.
							SceneCampaignSavedataSelection sceneCampaignSavedataSelection = new SceneCampaignSavedataSelection( Game, SceneCampaignSavedataSelection.Mode.Save, campaign );
							( (Hartacon)Game ).OpenScene( this, sceneCampaignSavedataSelection );
							break;
						case "Exit":
							commandWindow.Active = false;
							StartPhaseExitConfirm();
							break;
					}
				}
			}
			else if ( Input.Trigger( Command.B ) || Click( Command.B ) )
			{
				commandWindow.Index = commandWindow.Commands.Count - 1;
			}
		}

		/// <summary>
		/// After completion Location and Map are disabled. Nothing here enables them again.
		/// </summary>
		private void RefreshPhaseCommandWindow()
		{
			if ( campaign.complete )
			{
				commandWindow.DisableItem( 1 );
				commandWindow.DisableItem( 2 );
			}
		}
		#endregion
		#region Ranks Command Phase
		/// <summary>
		/// Phase is set first; RefreshRanksCommandWindow then applies party-size and completion
		/// rules before the menu appears.
		/// </summary>
		private void StartPhaseRanksCommand()
		{
			phase = Phase.RanksCommand;
			RefreshRanksCommandWindow();
			ranksCommandWindow.Show();
			characterSelectWindow.Show();
			ranksCommandWindow.Active = true;

			ResetCommandHelp();
			CommandHelpListAdd(new CommandHelp(start, "Help", Command.Start));
		}

		/// <summary>
		/// Dismiss and Units both lead into Formation. UpdatePhaseFormation tells them apart by
		/// reading ranksCommandWindow.Command, which still names the chosen entry.
		/// </summary>
		private void UpdatePhaseRanksCommand()
		{
			if ( Input.Trigger( Command.A ) || ranksCommandWindow.SelectionClick || Click( Command.A ) )
			{
				if ( ranksCommandWindow.CurrentItemEnabled )
				{
					switch ( ranksCommandWindow.Command )
					{
						case "Dismiss":
							ranksCommandWindow.Active = false;
							ranksCommandWindow.Visible = false;
							StartPhaseFormation();
							break;
						case "Rename Party":
							ranksCommandWindow.Active = false;
							// Rename Party leaves the party menu visible behind the keyboard,
							// unlike the Formation entries, which hide it.
							StartPhaseInputPartyName();
							break;
						case "Units":
							ranksCommandWindow.Active = false;
							ranksCommandWindow.Visible = false;
							StartPhaseFormation();
							break;
						case "Training":
							// The selected character's index is passed so the child scene opens on
							// that character.
							SceneDevelopment sceneDevelopment = new SceneDevelopment( Game, campaign, campaign.party, characterSelectWindow.Index, this );
							( (Hartacon)Game ).OpenScene( this, sceneDevelopment );
							break;
						case "Equip":
							SceneEquip sceneEquip = new SceneEquip( Game, campaign.party, characterSelectWindow.Index, this );
							( (Hartacon)Game ).OpenScene( this, sceneEquip );
							break;
						case "Skills":
							SceneSkills sceneSkills = new SceneSkills( Game, campaign, campaign.party, characterSelectWindow.Index, this );
							( (Hartacon)Game ).OpenScene( this, sceneSkills );
							break;
						case "Rest":
							// Resting gives each living character a third of max HP and MP,
							// clamped to the max. For example, MaxHP 50 and hp 40 gives 40 + 16 =
							// 56, clamped to 50. Dead characters are skipped, and a day passes.
							foreach ( Character character in campaign.party.characters )
							{
								if ( character.IsDead == false )
								{
									character.battleStatus.hp = Math.Min( character.MaxHP, character.battleStatus.hp + (int)( character.MaxHP / 3d ) );
									character.battleStatus.mp = Math.Min( character.MaxMP, character.battleStatus.mp + (int)( character.MaxMP / 3d ) );
								}
							}
							characterSelectWindow.Refresh();
							NextDay();
							campaignInfoWindow.Refresh();
							break;
					}
				}
			}
			else if ( Input.Trigger( Command.B ) || Click( Command.B ) )
			{
				// B closes the party menu and the character list and returns to the main command
				// menu.
				ranksCommandWindow.Hide();
				ranksCommandWindow.Active = false;
				characterSelectWindow.Hide();
				StartPhaseCommand();
			}
		}

		/// <summary>
		/// Called when entering the party menu and from Refresh, so Dismiss tracks the party size
		/// after recruiting or releasing.
		/// </summary>
		private void RefreshRanksCommandWindow()
		{
			// Completion locks everything but Units. Otherwise only Dismiss (index 4) is toggled, needing at
			// least two characters.
			if ( campaign.complete )
			{
				ranksCommandWindow.DisableItem( 1 );
				ranksCommandWindow.DisableItem( 2 );
				ranksCommandWindow.DisableItem( 3 );
				ranksCommandWindow.DisableItem( 4 );
				ranksCommandWindow.DisableItem( 5 );
				ranksCommandWindow.DisableItem( 6 );
			}
			else
			{
				if ( campaign.party.characters.Count > 1 )
				{
					ranksCommandWindow.EnableItem( 4 );
				}
				else
				{
					ranksCommandWindow.DisableItem( 4 );
				}
			}
		}
		#endregion
		#region Location Command Phase
		/// <summary>
		/// Clinic, dungeon selection and a cancelled location menu all return through here.
		/// </summary>
		private void StartPhaseLocationCommand()
		{
			characterSelectWindow.Show();
			locationCommandWindow.Show();
			locationCommandWindow.Active = true;

			phase = Phase.LocationCommand;

			ResetCommandHelp();
			CommandHelpListAdd(new CommandHelp(start, "Help", Command.Start));
		}

		private void UpdatePhaseLocationCommand()
		{
			if ( Input.Trigger( Command.A ) || locationCommandWindow.SelectionClick || Click( Command.A ) )
			{
				if ( locationCommandWindow.CurrentItemEnabled )
				{
                    switch (locationCommandWindow.Command)
                    {
                        case "Clinic":
                            locationCommandWindow.Active = false;
                            StartPhaseClinicConfirm();
                            break;
                        case "Equip Shop":
                            // The shop's stock level is derived from the current location's level
                            // through GameValues.
                            SceneShop sceneShop = new SceneShop(Game, campaign.party, characterSelectWindow.Index, GameValues.LocationToShopLevel(currentLocation.level), this);
                            ((Hartacon)Game).OpenScene(this, sceneShop);
                            break;
                        case "Skills Shop":
                            SceneSkillsShop sceneSkillsShop = new SceneSkillsShop(Game, campaign, campaign.party, characterSelectWindow.Index, this);
                            ((Hartacon)Game).OpenScene(this, sceneSkillsShop);
                            break;
                        case "Academy":
                            // Generates 24 new level-1, rank-0 recruits with random classes,
                            // seeded from the current millisecond (0 to 999). Each one takes a new
                            // id from nextRecruitId, so ids advance even for recruits who are not
                            // hired.
                            List<Character> recruits = new List<Character> ();

                            HTRandom rng = new HTRandom(DateTime.Now.Millisecond);

                            for ( int i = 0; i < 24; i++ )
                            {
                                int classId = GameValues.availableClasses[ rng.Next( GameValues.availableClasses.Length ) ];
                                int level = 1;
                                int rank = 0;
                                Character recruit = ((Hartacon)Game).db.GenerateCharacter(rng, campaign.nextRecruitId++, classId, level, false, rank);
                                recruits.Add( recruit );
                            }

                            SceneRecruitment academy = new SceneRecruitment( Game, this, campaign.party, recruits );
                            ( (Hartacon)Game ).OpenScene( this, academy );
                            break;
                        case "Tavern":
                            // The tavern offers the location's stored recruit list. Recruit
                            // removes hired ones from it by id, so they are not offered again.
                            SceneRecruitment tavern = new SceneRecruitment( Game, this, campaign.party, currentLocation.recruits );
                            ( (Hartacon)Game ).OpenScene( this, tavern );
                            break;
                        case "Dungeon":
                            locationCommandWindow.Active = false;
                            StartPhaseDungeon();
                            break;
                    }
				}
			}
			else if ( Input.Trigger( Command.B ) || Click( Command.B ) )
			{
				characterSelectWindow.Hide();
				locationCommandWindow.Hide();
				locationCommandWindow.Active = false;
				StartPhaseCommand();
			}
		}
		#endregion
		#region Formation Phase
		/// <summary>
		/// Shared by Units and Dismiss, and re-entered after a release prompt. It shows whichever
		/// detail panel statusViewMode selects and adds the sort and panel-switch help.
		/// </summary>
		private void StartPhaseFormation()
		{
			phase = Phase.Formation;
			characterSelectWindow.Active = true;
			characterStatusWindow.Show();
			sortWindow.Show();

			if ( statusViewMode == StatusViewMode.Equipment )
			{
				equipmentWindow.Show();
			}
			else
			{
				skillsWindow.Show();
			}

			ClearCommandHelp();
			CommandHelpListAdd(new CommandHelp(b, "Back", Command.B));
			CommandHelpListAdd(new CommandHelp(a, "Select", Command.A));
			CommandHelpListAdd(new CommandHelp(x, "Sort", Command.X));
			CommandHelpListAdd(new CommandHelp(ltrt, "Switch Details", Command.RT, Command.LT));
			CommandHelpListAdd(new CommandHelp(start, "Help", Command.Start));
		}

		private void UpdatePhaseFormation()
		{
			if ( Input.Trigger( Command.A ) || characterSelectWindow.SelectionClick || Click( Command.A ) )
			{
				// In Dismiss mode, choosing a character opens the release prompt for that
				// character.
				if ( ranksCommandWindow.Command == "Dismiss" )
				{
					characterSelectWindow.Active = false;
					StartPhaseReleaseCharacterConfirm();
				}

				// Units toggles selectedForBattle but refuses to clear the last selected
				// character. With one selected, selectedCount is 1, so pressing on that character
				// changes nothing. There is no upper limit here; StartBattle trims the selection
				// to eight.
				if ( ranksCommandWindow.Command == "Units" )
				{
					int selectedCount = 0;

					for ( int i = 0; i < campaign.party.characters.Count; i++ )
					{
						if ( campaign.party.characters[ i ].selectedForBattle )
						{
							selectedCount++;
						}
					}

					if ( !characterSelectWindow.Character.selectedForBattle )
					{
						characterSelectWindow.Character.selectedForBattle = true;
					}
					else
					{
						if ( selectedCount > 1 )
						{
							characterSelectWindow.Character.selectedForBattle = false;
						}
					}
				}
			}
			else if ( Input.Trigger( Command.B ) || Click( Command.B ) )
			{
				characterSelectWindow.Active = false;
				characterStatusWindow.Hide();
				equipmentWindow.Hide();
				skillsWindow.Hide();
				sortWindow.Hide();
				StartPhaseRanksCommand();
			}
			else if ( Input.Trigger( Command.X ) || Click( Command.X ) )
			{
				// Steps to the next of SortCriterium's values 0 to 2, wrapping from 2 back to 0.
				// It sorts campaign.party.characters in place, so the party's stored order
				// changes, not just the view.
				sortCriterium = (SortCriterium)(((int)sortCriterium + 1) % 3);
				switch ( sortCriterium )
				{
					case SortCriterium.Rank:
						campaign.party.characters.Sort( Character.SortByRank );
						break;
					case SortCriterium.Level:
						campaign.party.characters.Sort( Character.SortByLevel );
						break;
					case SortCriterium.Class:
						campaign.party.characters.Sort( Character.SortByClass );
						break;
				}
				characterSelectWindow.Refresh();

				sortWindow.SortCriterium = sortCriterium;
			}
			else if ( Input.Trigger( Command.LT ) || Input.Trigger( Command.RT ) || Click( Command.LT ) || Click( Command.RT ) )
			{
				switch ( statusViewMode )
				{
					case StatusViewMode.Equipment:
						statusViewMode = StatusViewMode.Skills;
						equipmentWindow.Hide();
						skillsWindow.Show();
						break;
					case StatusViewMode.Skills:
						statusViewMode = StatusViewMode.Equipment;
						skillsWindow.Hide();
						equipmentWindow.Show();
						break;
					default:
						break;
				}
			}
		}
		#endregion
		#region Release Character Confirm

		/// <summary>
		/// The prompt names the character under the cursor when Dismiss was confirmed.
		/// </summary>
		private void StartPhaseReleaseCharacterConfirm()
		{
			phase = Phase.ReleaseCharacterConfirm;

			Overlay( OverlayZ );
			releaseCharacterConfirmWindow.Text = new List<string> { "Release " + characterSelectWindow.Character.name + "?" };
			releaseCharacterConfirmWindow.Show();
			releaseCharacterConfirmWindow.Active = true;

			ResetCommandHelp();
			CommandHelpListAdd(new CommandHelp(start, "Help", Command.Start));
		}

		private void UpdatePhaseReleaseCharacterConfirm()
		{
			if ( Input.Trigger( Command.B ) || Click( Command.B ) )
			{
				releaseCharacterConfirmWindow.Visible = false;
				releaseCharacterConfirmWindow.Active = false;
				HideOverlay();

				StartPhaseFormation();
			}
			else if ( Input.Trigger( Command.A ) || releaseCharacterConfirmWindow.SelectionClick || Click( Command.A ) )
			{
				if ( releaseCharacterConfirmWindow.Index == 0 )
				{
					// After removal, if no one is left selected for battle, the first remaining
					// character is selected. Index 0 exists because Dismiss is only enabled while
					// the party has more than one character.
					campaign.party.characters.Remove( characterSelectWindow.Character );
					characterSelectWindow.Refresh();

					int selectedCount = 0;

					for ( int i = 0; i < campaign.party.characters.Count; i++ )
					{
						if ( campaign.party.characters[ i ].selectedForBattle )
						{
							selectedCount++;
						}
					}

					if ( selectedCount == 0 )
					{
						campaign.party.characters[ 0 ].selectedForBattle = true;
					}

					releaseCharacterConfirmWindow.Visible = false;
					releaseCharacterConfirmWindow.Active = false;
					HideOverlay();

					// Dismiss stays available only while more than one character remains, which
					// matches the Dismiss item (index 4 in RefreshRanksCommandWindow)
					// enabling rule.
					if ( campaign.party.characters.Count > 1 )
					{
						StartPhaseFormation();
					}
					else
					{
						characterStatusWindow.Hide();
						equipmentWindow.Hide();
						skillsWindow.Hide();
						StartPhaseRanksCommand();
					}
				}
				else
				{
					releaseCharacterConfirmWindow.Visible = false;
					releaseCharacterConfirmWindow.Active = false;
					HideOverlay();

					StartPhaseFormation();
				}
			}
		}
		#endregion
		#region Clinic Confirm Phase
		/// <summary>
		/// Each living character costs Cost × 0.25 × (2 − hp/MaxHP − mp/MaxMP), truncated per
		/// character, and the mp term counts as 1 when MaxMP is 0. Example: Cost 200, hp 30/60, mp
		/// 10/40 gives 200 × 0.25 × 1.25 = 62. A character at full health adds 0.
		/// </summary>
		private void StartPhaseClinicConfirm()
		{
			phase = Phase.ClinicConfirm;

			Overlay( OverlayZ );

			clinicCost = 0;

			for ( int i = 0; i < campaign.party.characters.Count; i++ )
			{
				if ( !campaign.party.characters[i].IsDead )
					clinicCost += (int)( campaign.party.characters[ i ].Cost * 0.25 * ( 2f - campaign.party.characters[ i ].battleStatus.hp / (float)campaign.party.characters[ i ].MaxHP - ( campaign.party.characters[ i ].MaxMP > 0 ? campaign.party.characters[ i ].battleStatus.mp / (float)campaign.party.characters[ i ].MaxMP : 1f ) ) );
			}

			clinicConfirmWindow.Text = new List<string> { "Restore party's health for " + clinicCost + " " + GameValues.GP_NAME + "?" };
			clinicConfirmWindow.Show();
			clinicConfirmWindow.Active = true;

			// Yes is disabled when the party cannot afford the price; the CurrentItemEnabled check
			// then ignores A on it.
			if ( clinicCost > campaign.party.gold )
				clinicConfirmWindow.DisableItem( 0 );
			else
				clinicConfirmWindow.EnableItem( 0 );

			ResetCommandHelp();
			CommandHelpListAdd(new CommandHelp(start, "Help", Command.Start));
		}

		/// <summary>
		/// Yes restores every living character to full HP and MP and subtracts clinicCost from
		/// gold. No just closes the prompt. Both return to the location menu.
		/// </summary>
		private void UpdatePhaseClinicConfirm()
		{
			if ( Input.Trigger( Command.B ) || Click( Command.B ) )
			{
				clinicConfirmWindow.Hide();
				clinicConfirmWindow.Active = false;
				HideOverlay();

				StartPhaseLocationCommand();
			}
			else if ( Input.Trigger( Command.A ) || clinicConfirmWindow.SelectionClick || Click( Command.A ) )
			{
				if ( clinicConfirmWindow.CurrentItemEnabled )
				{
					if ( clinicConfirmWindow.Index == 0 )
					{
						for ( int i = 0; i < campaign.party.characters.Count; i++ )
						{
							Character character = campaign.party.characters[ i ];

							if ( !character.IsDead )
							{
								character.battleStatus.hp = character.MaxHP;
								character.battleStatus.mp = character.MaxMP;
							}
						}

						campaign.party.gold -= clinicCost;

						campaignInfoWindow.Refresh();
						characterSelectWindow.Refresh();
						characterStatusWindow.Refresh();
					}

					clinicConfirmWindow.Hide();
					clinicConfirmWindow.Active = false;
					HideOverlay();

					StartPhaseLocationCommand();
				}
			}
		}
		#endregion

		#region Dungeon Phase
		/// <summary>
		/// The stage window is rebuilt on each entry from currentLocation so it reflects current
		/// stage states. The previous instance is removed from Windows first.
		/// </summary>
		private void StartPhaseDungeon()
		{
			if ( dungeonStageSelectionWindow != null )
				Windows.Remove( dungeonStageSelectionWindow );

			dungeonStageSelectionWindow = new WindowStageSelection( Game, 688, 288, currentLocation );
			dungeonStageSelectionWindow.Initialize();
			dungeonStageSelectionWindow.Visible = false;
			Windows.Add( dungeonStageSelectionWindow );

			dungeonStageSelectionWindow.Active = true;
			dungeonStageSelectionWindow.Show();

			phase = Phase.Dungeon;

			ResetCommandHelp();
			CommandHelpListAdd(new CommandHelp(start, "Help", Command.Start));
		}

		private void UpdatePhaseDungeon()
		{
			if ( Input.Trigger( Command.A ) || dungeonStageSelectionWindow.SelectionClick || Click( Command.A ) )
			{
				if ( dungeonStageSelectionWindow.CurrentItemEnabled )
				{
					HTRandom rng;
					// An active stage uses a seed derived from the campaign, location and map (for
					// example seed 1000, id 3, mapId 7 gives 1021), so retries replay the same
					// battle, with depth 1 + Index. Any other enabled stage uses a time-based seed
					// and depth 0.
					if ( dungeonStageSelectionWindow.Stage.state == StageState.Active )
					{
						rng = new HTRandom( campaign.seed + currentLocation.data.id * dungeonStageSelectionWindow.Stage.data.mapId );
						StartBattle( dungeonStageSelectionWindow.Stage, rng, 1 + dungeonStageSelectionWindow.Index );
					}
					else
					{
						rng = new HTRandom( DateTime.Now.Millisecond );
						StartBattle( dungeonStageSelectionWindow.Stage, rng, 0 );
					}
				}
			}
			else if ( Input.Trigger( Command.B ) || Click( Command.B ) )
			{
				dungeonStageSelectionWindow.Active = false;
				dungeonStageSelectionWindow.Hide();
				StartPhaseLocationCommand();
			}
		}
		#endregion
		#region Map Phase
		/// <summary>
		/// Setting `moving` lets the map cursor roam. The command menu stays visible but inactive.
		/// </summary>
		private void StartPhaseMap()
		{
			phase = Phase.Map;

			worldMapWindow.moving = true;

			ClearCommandHelp();
			CommandHelpListAdd(new CommandHelp(b, "Back", Command.B));
			CommandHelpListAdd(new CommandHelp(a, "Move/Attack", Command.A));
			CommandHelpListAdd(new CommandHelp(start, "Help", Command.Start));
		}

		private void UpdatePhaseMap()
		{
			// The target and the preview follow the cursor every frame, before input is checked.
			targetLocation = worldMapWindow.ClosestLocation;
			locationPreviewWindow.Location = targetLocation;

			if ( Input.Trigger( Command.A ) || worldMapWindow.MouseLeftClick || Click( Command.A ) )
			{
				// Only the current location or one adjacent to it reacts. Hidden locations and
				// distant picks do nothing.
				if ( currentLocation == targetLocation || campaign.AreAdjacent( currentLocation, targetLocation ) )
				{
					// An uncaptured location triggers its first stage with a seed fixed per
					// campaign and location, so the assault repeats identically until it is won.
					if ( targetLocation.state == LocationState.Active )
					{
						worldMapWindow.LockTargetLocation();
						worldMapWindow.moving = false;

						HTRandom rng = new HTRandom( campaign.seed + targetLocation.data.id );
						StartBattle( targetLocation.stages[ 0 ], rng, 0 );
					}
					else if ( targetLocation.state == LocationState.Completed )
					{
						HTRandom rng = new HTRandom( DateTime.Now.Millisecond );

						// rng.Next(100) returns 0 to 99, so a probability of 30 ambushes on 30 of
						// the 100 values. 0 never ambushes and 100 or more always does.
						int ambushProbability = (int)campaign.AmbushProbability( targetLocation );

						if ( rng.Next( 100 ) < ambushProbability )
						{
							worldMapWindow.LockTargetLocation();
							worldMapWindow.moving = false;

							StartBattle( targetLocation.stages[ 0 ], rng, 0 );
						}
						else
						{
							// Safe travel moves the party and stores the new home. It restores a
							// third of HP and MP, clamped, and advances a day before returning to
							// the command menu.
							currentLocation = targetLocation;
							worldMapWindow.moving = false;
							worldMapWindow.LockCurrentLocation();
							campaign.homeLocationId = currentLocation.data.id;

							foreach ( Character character in campaign.party.characters )
							{
								character.battleStatus.hp = Math.Min( character.MaxHP, character.battleStatus.hp + (int)( character.MaxHP / 3d ) );
								character.battleStatus.mp = Math.Min( character.MaxMP, character.battleStatus.mp + (int)( character.MaxMP / 3d ) );
							}
							characterSelectWindow.Refresh();

							NextDay();
							campaignInfoWindow.Refresh();

							StartPhaseCommand();
						}
					}
				}
			}
			else if ( Input.Trigger( Command.B ) || Click( Command.B ) )
			{
				// Cancelling puts the map and the preview back on the current location and clears
				// the target.
				worldMapWindow.LockCurrentLocation();
				worldMapWindow.moving = false;
				targetLocation = null;
				locationPreviewWindow.Location = currentLocation;
				StartPhaseCommand();
			}
		}
		#endregion
		#region Exit Confirm
		/// <summary>
		/// Dims the screen and opens the save-before-exit prompt.
		/// </summary>
		private void StartPhaseExitConfirm()
		{
			phase = Phase.ExitConfirm;

			Overlay( OverlayZ );
			exitConfirmWindow.Show();
			exitConfirmWindow.Active = true;

			ResetCommandHelp();
			CommandHelpListAdd(new CommandHelp(start, "Help", Command.Start));
		}

		private void UpdatePhaseExitConfirm()
		{
			if ( Input.Trigger( Command.B ) || Click( Command.B ) )
			{
				exitConfirmWindow.Active = false;
				exitConfirmWindow.Hide();
				HideOverlay();

				StartPhaseCommand();
			}
			if ( Input.Trigger( Command.A ) || exitConfirmWindow.SelectionClick || Click( Command.A ) )
			{
				// Yes goes to the save screen in save-and-exit mode; No leaves the campaign scene
				// directly.
				if ( exitConfirmWindow.Index == 0 )
				{
					SceneCampaignSavedataSelection sceneCampaignSavedataSelection = new SceneCampaignSavedataSelection( Game, SceneCampaignSavedataSelection.Mode.SaveAndExit, campaign );
					( (Hartacon)Game ).OpenScene( this, sceneCampaignSavedataSelection );
				}
				else
				{
					Exit();
				}
			}
		}
		#endregion
		#region Game Over Phase
		/// <summary>
		/// Shown only when BattleEnd leaves the party empty. The single A action returns to the
		/// main menu.
		/// </summary>
		private void StartPhaseGameOver()
		{
			phase = Phase.GameOver;

			Overlay( OverlayZ );
			gameOverWindow.Show();

			ClearCommandHelp();
			CommandHelpListAdd(new CommandHelp(a, "Main Menu", Command.A));
			CommandHelpListAdd(new CommandHelp(start, "Help", Command.Start));
		}

		private void UpdatePhaseGameOver()
		{
			if ( Input.Trigger( Command.A ) || Click( Command.A ) )
			{
				Exit();
			}
		}
		#endregion
		#region Victory Phase
		/// <summary>
		/// Reuses the game-over window with a victory message. It sets the achievement for
		/// difficulty 0, 1 or 2 and stores stats whatever the difficulty.
		/// </summary>
		private void StartPhaseVictory()
		{
			phase = Phase.Victory;

			Overlay( OverlayZ );
			gameOverWindow.Text = new List<string> { "Congratulations!", campaign.party.name + " have become Legends!" };
			gameOverWindow.Show();

			ClearCommandHelp();
			CommandHelpListAdd(new CommandHelp(a, "Continue", Command.A));
			CommandHelpListAdd(new CommandHelp(start, "Help", Command.Start));

            switch (campaign.difficulty)
            {
                case 0:
                    SteamUserStats.SetAchievement("SinglePlayerCampaignEasy");
                    break;
                case 1:
                    SteamUserStats.SetAchievement("SinglePlayerCampaignMedium");
                    break;
                case 2:
                    SteamUserStats.SetAchievement("SinglePlayerCampaignHard");
                    break;
            }

            SteamUserStats.StoreStats();
		}

		private void UpdatePhaseVictory()
		{
			// Returns to the command menu, where Location and Map are now locked because the
			// campaign is complete.
			if ( Input.Trigger( Command.A ) || Click( Command.A ) )
			{
				gameOverWindow.Hide();
				HideOverlay();

				StartPhaseCommand();
			}
		}
		#endregion
		#region Input Phases
		/// <summary>
		/// The keyboard starts prefilled with the current party name so it can be edited rather
		/// than retyped.
		/// </summary>
		private void StartPhaseInputPartyName()
		{
			phase = Phase.InputPartyName;
			keyboardWindow.Show();
			keyboardWindow.Active = true;
			keyboardWindow.Text = campaign.party.name;
			keyboardWindow.plainText = true;
			ClearCommandHelp();
			CommandHelpListAdd(new CommandHelp(a, "Write/OK", Command.A));
			CommandHelpListAdd(new CommandHelp(b, "Cancel", Command.B));
			CommandHelpListAdd(new CommandHelp(lbrb, "Move Cursor", Command.RB, Command.LB));
			Overlay(OverlayZ);
		}

		private void UpdatePhaseInputPartyName(GameTime gameTime)
		{
			// Cancel clears the keyboard text and leaves the party name unchanged.
			if (Input.Trigger(Command.B) || Click(Command.B))
			{
				keyboardWindow.Text = "";
				keyboardWindow.Active = false;
				keyboardWindow.Hide();
				HideOverlay();

				StartPhaseRanksCommand();
			}
			else if (Input.Trigger(Command.A) || Click(Command.A) || keyboardWindow.OkClick)
			{
				// The name is committed only when OnOk is true; other A presses do nothing in this
				// method.
				if (keyboardWindow.OnOk)
				{
					campaign.party.name = keyboardWindow.Text;
					keyboardWindow.Text = "";
					keyboardWindow.Active = false;
					keyboardWindow.Hide();
					HideOverlay();

					campaignInfoWindow.Refresh();
					StartPhaseRanksCommand();
				}
			}
			else
			{
				// Only clicked bumper buttons move the text cursor here.
				if (Click(Command.LB))
				{
					keyboardWindow.CursorLeft();
				}
				else if (Click(Command.RB))
				{
					keyboardWindow.CursorRight();
				}
			}
		}
		#endregion
		#endregion
		#region AI Battle Methods
		/// <summary>
		/// Builds two alliances: 0 holds the campaign party and 1 an AI party generated from `rng`.
		/// Then it configures the battle options and opens the battle scene. `phase` is left
		/// unchanged for BattleEnd.
		/// </summary>
		private void StartBattle( Stage stage, HTRandom rng, int dungeonDepth )
		{
			List<Alliance> alliances = new List<Alliance>();

			alliances.Add( new Alliance() );
			alliances[ 0 ].name = "Allies";
			alliances[ 0 ].id = 0;
			Party[] parties = new Party[1];

			parties[ 0 ] = campaign.party;
			parties[ 0 ].player = ( (Hartacon)Game ).player;

			int selectedCount = 0;
			// Keeps at most the first eight selected characters in list order and clears selection
			// on the rest. This runs before CreateBattleReserves is called.
			for ( int i = 0; i < campaign.party.characters.Count; i++ )
			{
				if ( campaign.party.characters[ i ].selectedForBattle && selectedCount < 8 )
				{
					selectedCount++;
				}
				else
				{
					campaign.party.characters[ i ].selectedForBattle = false;
				}
			}

			campaign.party.CreateBattleReserves();

			alliances[ 0 ].AddParty( parties[ 0 ] );

			alliances.Add( new Alliance() );
			alliances[ 1 ].name = "Enemies";
			alliances[ 1 ].id = 1;
			Party[] enemies = new Party[1];

			enemies[ 0 ] = new Party( rng, GameMode.AI, Game );
			enemies[ 0 ].partyControl = PartyControl.AI;
			enemies[ 0 ].player = new Player();

			// Base enemy count is 4, plus 2 when the current location is a village, plus the
			// difficulty. Example: difficulty 1 at a village gives 7.
			int enemyCount = 4 + (currentLocation.data.locationType == LocationType.Village ? 2 : 0) + campaign.difficulty;

			List<int> enemyUnitLevels = new List<int>();

			// Groups the count into units. Each group grows while NextDouble is at most 0.66,
			// capped by what remains, and becomes one enemy of level stage.level + 3 × (size − 1).
			// Example: 7 remaining with draws 0.2, 0.5, 0.9 gives a group of 3 at stage.level + 6,
			// leaving 4.
			while ( enemyCount > 0 )
			{
				int count = 1;

				for ( ; count < enemyCount; count++ )
				{
					if ( rng.NextDouble() > 0.66 )
						break;
				}

				enemyCount -= count;

				enemyUnitLevels.Add( ( count < 2 ) ? stage.level : stage.level + 3 * ( count - 1 ) );
			}

			for ( int i = 0; i < enemyUnitLevels.Count; i++ )
			{
				// Each enemy gets a random available class and a random rank from 0 to 3.
				int classId = GameValues.availableClasses[ rng.Next( GameValues.availableClasses.Length ) ];
				int level = enemyUnitLevels[ i ];
				int rank = rng.Next(4);
				Character character = new Character( Game, -1, ( (Hartacon)Game ).db.CharacterClassData(classId), level, rank, true, rng );
				character.Initialize();

				character.selectedForBattle = true;

				enemies[ 0 ].AddCharacter( character );
			}

			alliances[ 1 ].AddParty( enemies[ 0 ] );

			battleOptions = new BattleOptions( Game, GameMode.AI );
			battleOptions.mapId = stage.data.mapId;
			battleOptions.Placement = 2;
			battleOptions.TurnTimeout = 3;

			// The depth only counts for dungeon battles; map battles always pass 0.
			battleOptions.MakePrizes( alliances, phase == Phase.Dungeon ? dungeonDepth : 0, true, phase == Phase.Dungeon );

			battleOptions.stage = stage;

			int weatherProbability = 0;
			SceneBattle sceneBattle = new SceneBattle( Game, this, alliances, battleOptions, null, campaign.difficulty, ref weatherProbability );
			( (Hartacon)Game ).OpenScene( this, sceneBattle );

			// Music is stopped after the battle scene has been opened.
			MediaPlayerStop();
		}

		public override void BattleEnd( bool success, bool systemQuit )
		{
			base.BattleEnd( success, systemQuit );

			if ( success )
			{
				SteamUserStats.SetAchievement("FirstVictory");
				SteamUserStats.StoreStats();
			}

			// Iterates backwards so removing a character does not skip the next one. On difficulty
			// 2, a loss removes every dead character and a win removes only buried ones. All other
			// dead characters revive at 1 HP.
			for ( int i = campaign.party.characters.Count - 1; i >= 0; i-- )
			{
				Character character = campaign.party.characters[ i ];
				if (character.IsDead)
				{
				    if ( campaign.difficulty == 2 )
				    {
				        if (success)
				        {
				            if (character.buried)
				            {
				                campaign.party.characters.Remove(character);
				                characterSelectWindow.Refresh();
				            }
				            else
				            {
				                character.battleStatus.hp = 1;
				            }
				        }
				        else
				        {
				            campaign.party.characters.Remove(character);
				            characterSelectWindow.Refresh();
				        }
				    }
				    else
				    {
				        character.battleStatus.hp = 1;
				    }
				}
			}

			// An empty party ends the campaign. Otherwise, the first time every dungeon is
			// completed triggers completion and victory. Both paths skip the healing, day and
			// location updates below.
			if (campaign.party.characters.Count == 0)
			{
				StartPhaseGameOver();
            }
            else if ( !campaign.complete && campaign.CompletedDungeonsCount() == campaign.DungeonsCount() )
            {
				CampaignComplete();
				StartPhaseVictory();
			}
			else
			{
				// A win restores 1/(2 + difficulty) of max HP and MP, clamped: half on difficulty
				// 0 and a quarter on difficulty 2.
				if (success)
				{
					foreach ( Character character in campaign.party.characters )
					{
						character.battleStatus.hp = Math.Min(character.MaxHP, character.battleStatus.hp + (int)(character.MaxHP / (2d + campaign.difficulty)));
						character.battleStatus.mp = Math.Min(character.MaxMP, character.battleStatus.mp + (int)(character.MaxMP / (2d + campaign.difficulty)));
					}
				}
                characterSelectWindow.Refresh();
                NextDay();

				// Converts battle points by integer division, and negative results add nothing.
				campaign.gup += Math.Max( 0, campaign.party.battlePoints / GameValues.POINTS_TO_GUP_RATIO );
				campaignInfoWindow.Refresh();

				if ( phase == Phase.Map )
				{
					// A map win moves the party to the target. A location conquered for the first
					// time becomes Completed, reveals its neighbours, marks stage 0 cleared and
					// opens stage 1 when there is one.
					if ( success )
					{
					    currentLocation = targetLocation;
						campaign.homeLocationId = currentLocation.data.id;

						if ( currentLocation.state != LocationState.Completed )
						{
							currentLocation.state = LocationState.Completed;
							ActivateAdjacentLocations();

							currentLocation.stages[ 0 ].state = StageState.Completed;
							locationPreviewWindow.Refresh();
							if ( currentLocation.stages.Count > 1 )
							{
								currentLocation.stages[ 1 ].state = StageState.Active;
							}
						}
					}
					else
					{
						worldMapWindow.LockCurrentLocation();
						locationPreviewWindow.Location = currentLocation;
						targetLocation = null;
					}
					StartPhaseCommand();
				}

				if ( phase == Phase.Dungeon )
				{
					if ( success )
					{
						// Window Index 0 maps to stages[1], so the cleared stage is Index + 1 and
						// the next one to unlock is Index + 2, if it exists and is not cleared yet.
						currentLocation.stages[ dungeonStageSelectionWindow.Index + 1 ].state = StageState.Completed;
						if ( currentLocation.stages.Count > dungeonStageSelectionWindow.Index + 2 && currentLocation.stages[ dungeonStageSelectionWindow.Index + 2 ].state != StageState.Completed )
						{
							currentLocation.stages[ dungeonStageSelectionWindow.Index + 2 ].state = StageState.Active;
						}
						dungeonStageSelectionWindow.Refresh();
					}
				}
			}
		}

		/// <summary>
		/// Marks the campaign complete and stores a rebuilt copy of the party, typed as Online, in
		/// the game's party list. Every entry with the same id is replaced, or the copy is
		/// appended, and then a save is requested.
		/// </summary>
		private void CampaignComplete()
		{
			campaign.complete = true;
            PartySavedata partySavedata = new PartySavedata(campaign.party);
            
            partySavedata.type = GameMode.Online;

			Party party = new Party(partySavedata, Game);
			party.LoadContent(Game.Content);
			party.InitializeCharacters(Game);

			bool alreadyExists = false;

			for (int i = 0; i < ((Hartacon)Game).allParties.Count; i++)
			{
				if (((Hartacon)Game).allParties[i].id == party.id)
				{
					((Hartacon)Game).allParties[i] = party;
					alreadyExists = true;
				}
			}

			if (!alreadyExists)
			{
				((Hartacon)Game).allParties.Add(party);
			}

			((Hartacon)Game).RequestSave();
		}

		/// <summary>
		/// Links are pairs of location ids treated as two-way. Each Hidden neighbour of the current
		/// location becomes Active with its first stage active; neighbours already revealed keep
		/// their state.
		/// </summary>
		private void ActivateAdjacentLocations()
		{
			for ( int i = 0; i < campaign.links.Count; i++ )
			{
				if ( campaign.links[ i ][ 0 ] == currentLocation.data.id )
				{
					Location location = campaign.GetLocationById( campaign.links[ i ][ 1 ] );
					if ( location.state == LocationState.Hidden )
					{
						location.state = LocationState.Active;
						location.stages[ 0 ].state = StageState.Active;
						int index = campaign.locations.IndexOf( location );
						campaign.locations[ index ].state = LocationState.Active;
					}
				}
				if ( campaign.links[ i ][ 1 ] == currentLocation.data.id )
				{
					Location location = campaign.GetLocationById( campaign.links[ i ][ 0 ] );
					if ( location.state == LocationState.Hidden )
					{
						location.state = LocationState.Active;
						location.stages[ 0 ].state = StageState.Active;
						int index = campaign.locations.IndexOf( location );
						campaign.locations[ index ].state = LocationState.Active;
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Called back by the recruitment scene. Removal by id matters only for the tavern list;
		/// academy recruits were never in it.
		/// </summary>
		public override void Recruit( List<Character> recruits )
		{
            foreach (Character character in recruits)
            {
                campaign.party.AddCharacter(character);
                // The recruits handed over are copies: the hired one is found by its id.
                currentLocation.recruits.RemoveAll(recruit => recruit.id == character.id);
            }

			characterSelectWindow.Refresh();
			campaignInfoWindow.Refresh();

			// The achievement depends on which location entry is still highlighted, which is the
			// service that opened the recruitment scene.
			if ( recruits.Count > 0 )
			{
				if ( locationCommandWindow.Command == "Academy" )
				{
					SteamUserStats.SetAchievement("Academy");
				}
				if ( locationCommandWindow.Command == "Tavern" )
				{
					SteamUserStats.SetAchievement("Mercenary");
				}
				SteamUserStats.StoreStats();
			}
		}

		/// <summary>
		/// Each day increments the counter. Above difficulty 0 it also raises the level of a random
		/// location, so waiting makes later battles harder.
		/// </summary>
		public void NextDay()
		{
			campaign.day++;
		    if (campaign.difficulty > 0)
		    {
		        campaign.IncreaseRandomLocationLevel();
		    }
		}

		/// <summary>
		/// Re-applies the party-menu and main-menu locks, which depend on party size and campaign
		/// completion.
		/// </summary>
		public override void Refresh()
		{
			base.Refresh();

			RefreshRanksCommandWindow();
			RefreshPhaseCommandWindow();
		}
	}
}
