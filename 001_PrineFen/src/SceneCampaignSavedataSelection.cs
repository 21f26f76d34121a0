/*
 * Lets the player pick a slot in the game's shared campaign savedata list, then writes the current
 * campaign into it, loads from it, or deletes it. Initialize builds the slot window and a Yes/No
 * confirm window and starts the Selection phase. Each SceneUpdate then runs the handler for the
 * current phase. DeleteConfirm always ends by going back through StartPhaseSelection. Saves and
 * deletions change the list held by the Hartacon game object and are followed by RequestSave.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
	class SceneCampaignSavedataSelection : SceneBase
	{
		public enum Mode
		{
			Save,
			Load,
			SaveAndExit
		}
		enum Phase
		{
			Selection = 0,
			DeleteConfirm = 1
		}

		WindowCampaignSavedataSelect campaignSelectionWindow;
		WindowConfirm deleteCampaignConfirmWindow;
		Phase phase = Phase.Selection;
		Mode mode;
		Campaign campaign;

		public SceneCampaignSavedataSelection(Game game, Mode mode, Campaign campaign)
			: base(game)
		{
			// Save and SaveAndExit both get "Save Campaign"; only Load gets "Load Campaign".
			title = (mode == Mode.Load) ? "Load Campaign" : "Save Campaign";

			this.mode = mode;
			this.campaign = campaign;
		}

		public override void Initialize()
		{
			base.Initialize();

			this.campaignSelectionWindow = new WindowCampaignSavedataSelect(this.Game, 320, 120, ((Hartacon)this.Game).campaignsSavedataList);
			this.campaignSelectionWindow.Initialize();
			this.campaignSelectionWindow.HideCursor();
			this.campaignSelectionWindow.HideIndicatorWhenNotActive();
			this.Windows.Add(this.campaignSelectionWindow);

			// Starts with one empty line of text; StartPhaseDeleteConfirm replaces it with the
			// slot's party name before showing it. Item 0 is "Yes", which UpdatePhaseDeleteConfirm
			// checks.
			this.deleteCampaignConfirmWindow = new WindowConfirm(this.Game, 0, 0, 400, new List<string> { "" }, new List<string> { "Yes", "No" });
			this.deleteCampaignConfirmWindow.Initialize();
			this.deleteCampaignConfirmWindow.Center();
			this.Windows.Add(this.deleteCampaignConfirmWindow);

			this.StartPhaseSelection();
		}

		public override void SceneUpdate(GameTime gameTime)
		{
			base.SceneUpdate(gameTime);

			switch (this.phase)
			{
				case Phase.Selection:
					this.UpdatePhaseSelection();
					break;
				case Phase.DeleteConfirm:
					this.UpdatePhaseDeleteConfirm();
					break;
			}
		}

		void StartPhaseSelection()
		{
			this.phase = Phase.Selection;
			ResetCommandHelp();
			// ResetCommandHelp clears the Delete hint, so it is added again each time selection
			// restarts, including after a delete is confirmed or cancelled.
			CommandHelpListAdd(new CommandHelp(x, "Delete", Command.X));
			switch (this.mode)
			{
				case Mode.Save:
				case Mode.SaveAndExit:
					// In the save modes the cursor moves forward from its current Index to the
					// slot whose campaignId matches the campaign being saved. It stops at the list
					// count if none matches. Example: three saves with the match at index 2 take
					// Index 0→1→2. Load mode leaves the cursor where it is.
					while (this.campaignSelectionWindow.Index < ((Hartacon)this.Game).campaignsSavedataList.Count && this.campaignSelectionWindow.CampaignSavedata.campaignId != this.campaign.campaignId)
					{
						this.campaignSelectionWindow.Index++;
					}
					break;
			}
			this.campaignSelectionWindow.Active = true;
		}

		void UpdatePhaseSelection()
		{
			if (Input.Trigger(Command.B) || this.Click(Command.B))
			{
				this.Exit();
				return;
			}

			// X opens the confirm only on a slot with savedata. On an empty slot the press does
			// nothing, and because of the else-if, A is not also checked that frame.
			if (Input.Trigger(Command.X) || this.Click(Command.X))
			{
				if (this.campaignSelectionWindow.CampaignSavedata != null)
				{
					this.campaignSelectionWindow.Active = false;
					this.StartPhaseDeleteConfirm();
					return;
				}
			}
			else if (Input.Trigger(Command.A) || campaignSelectionWindow.SelectionClick || this.Click(Command.A))
			{
				// Both save modes build a new CampaignSavedata from the current campaign and put
				// it in the highlighted slot, replacing what was there. SaveAndExit also closes
				// the parent scene before this one exits.
				switch (this.mode)
				{
					case Mode.Save:
						this.campaignSelectionWindow.CampaignSavedata = new CampaignSavedata(campaign);
						((Hartacon)this.Game).RequestSave();
						this.Exit();
						break;

					case Mode.SaveAndExit:
						this.campaignSelectionWindow.CampaignSavedata = new CampaignSavedata(campaign);
						((Hartacon)this.Game).RequestSave();
						((Hartacon)this.Game).CloseParentScene();
						this.Exit();
						break;

					// A filled slot builds a Campaign from its savedata, loads that campaign's
					// content, and replaces this scene with the campaign scene. An empty slot
					// instead opens campaign setup on top of this scene.
					case Mode.Load:
						if (this.campaignSelectionWindow.CampaignSavedata != null)
						{
							this.campaign = new Campaign(this.Game, this.campaignSelectionWindow.CampaignSavedata);
							this.campaign.LoadContent(this.Game, this.Game.Content);
							SceneCampaign sceneCampaign = new SceneCampaign(this.Game, campaign);
							((Hartacon)this.Game).SwitchScene(this, sceneCampaign);
						}
						else
						{
							SceneCampaignSetup sceneCampaignSetup = new SceneCampaignSetup(this.Game);
							((Hartacon)this.Game).OpenScene(this, sceneCampaignSetup);
						}
						break;
				}
			}
		}

		void StartPhaseDeleteConfirm()
		{
			this.phase = Phase.DeleteConfirm;
			this.Overlay(OverlayZ);
			// Reads party.name from the selected savedata; UpdatePhaseSelection only enters this
			// phase when that savedata is non-null.
			deleteCampaignConfirmWindow.Text = new List<string>(){"Delete " + campaignSelectionWindow.CampaignSavedata.party.name + " campaign?"};
			this.deleteCampaignConfirmWindow.Show();
			this.deleteCampaignConfirmWindow.Active = true;
		}

		void UpdatePhaseDeleteConfirm()
		{
			if (Input.Trigger(Command.B) || this.Click(Command.B))
			{
				this.deleteCampaignConfirmWindow.Visible = false;
				this.deleteCampaignConfirmWindow.Active = false;
				this.HideOverlay();
				this.StartPhaseSelection();
				return;
			}

			if (Input.Trigger(Command.A) || this.deleteCampaignConfirmWindow.SelectionClick || this.Click(Command.A))
			{
				// Index 0 is "Yes"; any other choice just closes the window. The list is handed
				// back to the slot window after the removal.
				if (this.deleteCampaignConfirmWindow.Index == 0)
				{
					((Hartacon)this.Game).campaignsSavedataList.Remove(this.campaignSelectionWindow.CampaignSavedata);
					((Hartacon)this.Game).RequestSave();
					this.campaignSelectionWindow.CampaignsSavedataList = ((Hartacon)this.Game).campaignsSavedataList;
				}
				this.deleteCampaignConfirmWindow.Visible = false;
				this.deleteCampaignConfirmWindow.Active = false;
				this.HideOverlay();
				this.StartPhaseSelection();
				return;
			}
		}
	}

}
