/*
 * Runs a battle scene's settings menu and its exit paths. The settings command window opens
 * Options, Help or a Quit confirmation. Each sub-phase handler hides its own window on leaving and
 * reopens the command window on returning. Confirming quit, or acknowledging a closed session,
 * ends every alliance's battle, reports to the parent scene and calls Exit, which requests a save
 * and leaves the scene in its final phase. EndPhaseSettings closes whichever settings window is
 * open. Draw adds the four direction arrows during movement targeting and a map-name banner while
 * the battle opens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using ValsaRel;

namespace PrineFen
{
	public partial class SceneBattle : SceneBase
	{
		#region Private fields
		/// <summary>
		/// Top-level battle state. Cancelling settings restores it from previousPhase, and Exit
		/// leaves it at Phase9_Exit.
		/// </summary>
		private enum Phase
		{
			Phase0_Open,
			Phase1_BattleStart,
			Phase2_TurnBegin,
			Phase3_Command,
			Movement,
			Phase4_Action,
			Phase5_TurnEnd,
			PhaseGhostParties,
			PhaseRoomClosed,
			Phase7_Results,
			Phase8_Settings,
			PhaseSessionClosed,
			Phase9_Exit,
		}

		/// <summary>
		/// Finer state within a phase. The settings menu uses SettingsCommandSelection, Options,
		/// Help and SettingsConfirm, and Draw checks MoveTargetMovement, DefensiveStanceSelection
		/// and Wait.
		/// </summary>
		private enum SubPhase
		{
			AIWorking,
			CommandSelection,
			Moving,
			MoveTargetMovement,
			MoveTargetSelection,
			MoveToTarget,
			AttackAreaSelection,
			SkillSelection,
			SkillAreaSelection,
			EquipSelection,
			DefensiveStanceSelection,
			QuitConfirm,
			ActionSequences,
			ActionName,
			Path,
			CommandWaiting,
			CommandAckWaiting,
			GhostPartyMessage,
			GhostCharacterDisappearing,
			GhostMovingCamera,
			AfterGhostMessage,
			Viewing,
			ResultsAnimation,
			ResultsPrizes,
			Counterattack,
			SequenceEvents,
			Wait,
			SettingsCommandSelection,
			SettingsConfirm,
			Options,
			Help,
			Bury,
			MapName
		}

		#endregion Private fields

		#region Private methods
		private void UpdateSubPhaseSettingsCommandSelection() 
		{
			// A key press, a click on an entry or an on-screen A click all confirm the highlighted
			// command. The three string checks are separate, so a command matching none of them
			// leaves the menu open.
			if (Input.Trigger(Command.A) || this.settingsCommandWindow.SelectionClick || this.Click(Command.A))
			{
				if (this.settingsCommandWindow.Command == "Options")
				{
					this.settingsCommandWindow.Active = false;
					this.settingsCommandWindow.Hide();
					this.optionsWindow.Active = true;
					this.optionsWindow.DisabledInput = false;
					this.optionsWindow.Show();
					this.subPhase = SubPhase.Options;
					this.ResetCommandHelp();
					this.CommandHelpListAdd(new CommandHelp(this.dLeftRight, "Change", Command.Right, Command.Left));
					this.CommandHelpListAdd(new CommandHelp(this.scroll, "Change", Command.Right, Command.Left));
				}
				if (this.settingsCommandWindow.Command == "Help")
				{
					this.settingsCommandWindow.Active = false;
					this.settingsCommandWindow.Hide();
					this.helpWindow.active = true;
					this.helpWindow.Show();
					this.subPhase = SubPhase.Help;
					this.ClearCommandHelp();
					this.CommandHelpListAdd(new CommandHelp(this.dLeftRight, "Prev/Next", Command.Right, Command.Left));
					this.CommandHelpListAdd(new CommandHelp(this.b, "Close Help", Command.B));
				}
				if (this.settingsCommandWindow.Command == "Quit")
				{
					this.settingsCommandWindow.Active = false;
					this.settingsCommandWindow.Hide();
					// Index 1 is preselected, so confirming at once returns to the menu; only
					// index 0 quits (see UpdateSubPhaseSettingsConfirm).
					this.settingsConfirmWindow.Index = 1;
					this.settingsConfirmWindow.Active = true;
					this.settingsConfirmWindow.DisabledInput = false;
					this.settingsConfirmWindow.Show();
					this.subPhase = SubPhase.SettingsConfirm;
					this.ResetCommandHelp();
				}
			}
			else if (Input.Trigger(Command.B) || this.Click(Command.B))
			{
				// Cancel restores input and the overlay first, then resumes the phase and
				// sub-phase held in previousPhase and previousSubPhase, which must hold the state
				// to return to.
				this.EndSubPhaseSettingsCommandSelection();
				this.phase = this.previousPhase;
				this.subPhase = this.previousSubPhase;
				this.RestoreCommandHelp();
			}
			
		}

		private void EndSubPhaseSettingsCommandSelection()
		{
			this.settingsCommandWindow.Hide();
			this.settingsCommandWindow.Active = false;
			// Clears DisabledInput on every WindowSelectable in Windows, not only on the settings
			// windows.
			foreach (Window window in this.Windows)
				if (window is WindowSelectable)
					((WindowSelectable)window).DisabledInput = false;
			this.characterCommandSelector.DisabledInput = false;
			this.HideHelpOverlay();
			
		}

		private void UpdateSubPhaseOptions()
		{
			// Confirm and cancel behave the same here: both close the window and call
			// ApplyOptions. Left or scroll down calls Minus, and right or scroll up calls Plus.
			if (Input.Trigger(Command.B) || Input.Trigger(Command.A)
			    || this.optionsWindow.SelectionClick || this.Click(Command.A) || this.Click(Command.B))
			{
				this.EndSubPhaseOptions();
				((Hartacon)this.Game).ApplyOptions();
                this.settingsCommandWindow.Active = true;
				this.settingsCommandWindow.Show();
                this.subPhase = SubPhase.SettingsCommandSelection;
                this.ResetCommandHelp();
			}
			else if (this.Click(Command.Left) || Input.MouseScrollDown())
				this.optionsWindow.Minus();
			else if (this.Click(Command.Right) || Input.MouseScrollUp())
				this.optionsWindow.Plus();
		}

		private void EndSubPhaseOptions()
		{
			this.optionsWindow.Active = false;
			this.optionsWindow.Hide();
		}

		private void UpdateSubPhaseSettingsConfirm()
		{
			if (Input.Trigger(Command.A) || this.settingsConfirmWindow.SelectionClick || this.Click(Command.A))
			{
				this.EndSubPhaseSettingsConfirm();
				// Index 0 is the quit choice. The alliances are ended before the parent is told
				// (with true as second argument), and Exit runs last.
				if (this.settingsConfirmWindow.Index == 0)
				{
					this.BattleEnd();
                    this.parent.BattleEnd(this.singlePlayerCampaignSuccess, true);
					this.Exit();
				}
				else
				{
					this.settingsCommandWindow.Active = true;
					this.settingsCommandWindow.Show();
					this.subPhase = SubPhase.SettingsCommandSelection;
				}
			}
			else if (Input.Trigger(Command.B) || this.Click(Command.B))
			{
				this.EndSubPhaseSettingsConfirm();
				this.settingsCommandWindow.Active = true;
				this.settingsCommandWindow.Show();
				this.subPhase = SubPhase.SettingsCommandSelection;
				this.ResetCommandHelp();
			}
		}

		private void EndSubPhaseSettingsConfirm()
		{
			this.settingsConfirmWindow.Hide();
			this.settingsConfirmWindow.Active = false;
			this.HideOverlay();
		}

		private void UpdateSubPhaseHelp()
		{
			if (Input.Trigger(Command.B) || this.Click(Command.B))
			{
				this.EndSubPhaseHelp();
				this.settingsCommandWindow.Active = true;
				this.settingsCommandWindow.Show();
				this.subPhase = SubPhase.SettingsCommandSelection;
				this.ResetCommandHelp();
			}
			else if (this.Click(Command.Left))
				this.helpWindow.PrevPage();
			else if (this.Click(Command.Right))
				this.helpWindow.NextPage();
		}

		private void EndSubPhaseHelp()
		{
			this.helpWindow.Hide();
			this.helpWindow.active = false;
		}

		private void EndPhaseSettings()
		{
			// Closes the open sub-window before the command window, so leaving settings from any
			// of its four sub-phases re-enables input and hides the help overlay. Any other
			// sub-phase does nothing.
			switch (this.subPhase)
			{
				case SubPhase.SettingsCommandSelection:
					this.EndSubPhaseSettingsCommandSelection();
					break;
				case SubPhase.Options:
					this.EndSubPhaseOptions();
					this.EndSubPhaseSettingsCommandSelection();
					break;
				case SubPhase.SettingsConfirm:
					this.EndSubPhaseSettingsConfirm();
					this.EndSubPhaseSettingsCommandSelection();
					break;
				case SubPhase.Help:
					this.EndSubPhaseHelp();
					this.EndSubPhaseSettingsCommandSelection();
					break;
			}
		}

		private void StartPhaseSessionClosed()
		{
			this.phase = Phase.PhaseSessionClosed;

			List<string> message = new List<string>();
			message.Add("Session closed.");
			// Replaces whatever text the message window held with the single line.
			this.messageWindow.Text = message;
			this.messageWindow.Show();
			this.Overlay(BattleMessagesZ);
		}

		private void UpdatePhaseSessionClosed(GameTime gameTime)
		{
			// Only an A key press dismisses this; there is no click check. It passes false to
			// parent.BattleEnd, where the quit path passes true.
			if (Input.Trigger(Command.A))
			{
				this.messageWindow.Hide();
				this.HideOverlay();
				this.BattleEnd();
				this.parent.BattleEnd(this.singlePlayerCampaignSuccess, false);
				this.Exit();
			}
		}
		#endregion Private methods

		#region Public methods
		public override void Draw(GameTime gameTime)
		{
			// General
			base.Draw(gameTime);

			// Battle phase
			if (this.phase == Phase.Phase3_Command)
			{
				// Each of the four arrows is drawn red while the mouse is inside its rectangle
				// (the half-open test of Utils.IsInside) and white otherwise.
				if (this.subPhase == SubPhase.MoveTargetMovement || this.subPhase == SubPhase.DefensiveStanceSelection)
				{
					float zIndex = 0.2252f;
					for (int i = 0; i < 4; i++)
						if (Utils.IsInside(this.arrowRects[i], Input.MousePosition()))
							this.spriteBatch.Draw(this.arrows[i], this.arrowRects[i], this.arrows[i].Bounds, Color.Red, 0, Vector2.Zero, SpriteEffects.None, zIndex);
						else
						    this.spriteBatch.Draw(this.arrows[i], this.arrowRects[i], this.arrows[i].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, zIndex);
				}
			}
			if (this.phase == Phase.Phase0_Open || this.phase == Phase.Phase1_BattleStart)
			{
				// The banner is drawn in a fixed rectangle in mapNameColor, so changing that
				// color's alpha fades it.
				if (this.subPhase == SubPhase.Wait)
					this.spriteBatch.Draw(this.mapNameTexture, new Rectangle(400, 192, 480, 48), this.mapNameTexture.Bounds, this.mapNameColor, 0, Vector2.Zero, SpriteEffects.None, 0.95f);
			}
		}

		public void BattleEnd()
		{
			// Each alliance receives the same battleOptions.
			foreach (Alliance alliance in this.alliances)
				alliance.BattleEnd(this.battleOptions);
		}

		public override void Exit()
		{
			// base.Exit runs first. Then a save is requested, menu music is selected, playback is
			// stopped and a playing sound effect is stopped, and the phase is set last.
			base.Exit();
			// Save game state
			((Hartacon)this.Game).RequestSave();
			// Visuals
			SceneBase.musicType = MusicType.Menu;
			this.MediaPlayerStop();
			if (this.soundEffectInstance.State == SoundState.Playing)
				this.soundEffectInstance.Stop();
			this.phase = Phase.Phase9_Exit;
		}
		#endregion Public methods
	}
}
