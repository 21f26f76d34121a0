/*
 * Lets the player choose a party category, then a party in it to edit, create or release.
 * SceneUpdate dispatches on three phases: choosing a category, choosing a party, and confirming a
 * release. Each Start method sets the phase, the command help and the active window. Editing or
 * creating opens a ScenePartyManagement with this scene as parent. Parties are added to or removed
 * from the game's allParties list, and the window's list is then reloaded through GetParties.
 */
using ValsaRel;
using Microsoft.Xna.Framework;

namespace PrineFen {
    class ScenePartySelection : SceneBase {
        private enum Phase { TypeSelection, PartySelection, ReleasePartyConfirm }
        private Phase phase;
        private WindowPartyTypeSelect typeSelectionWindow;
        private WindowPartySelect partiesWindow;
        private WindowConfirm releasePartyConfirmWindow;
        private WindowMessage messageWindow;
        private GameMode partyType;

        public ScenePartySelection(Game game) : base(game) {
            title = "Parties";
        }

        public override void Initialize() {
            base.Initialize();
            // These four modes are the categories offered; the chosen one filters every later
            // GetParties call.
            typeSelectionWindow = new WindowPartyTypeSelect(Game, 0, 0, new System.Collections.Generic.List<GameMode>() { GameMode.MAIN, GameMode.ARENA, GameMode.OTHER, GameMode.EXTERNAL });
            typeSelectionWindow.Initialize();
            typeSelectionWindow.Center();
            Windows.Add(typeSelectionWindow);

            partiesWindow = new WindowPartySelect(Game, 120, 240, WindowPartySelect.Mode.Edit);
            partiesWindow.Initialize();
            partiesWindow.Visible = false;
            Windows.Add(partiesWindow);

            // Both dialogs are built with blank text; the release dialog gets its question each
            // time it opens, and index 0 of its choices is Yes.
            releasePartyConfirmWindow = new WindowConfirm(Game, 0, 0, 400, new System.Collections.Generic.List<string> { "" }, new System.Collections.Generic.List<string>{"Yes", "No"});
            releasePartyConfirmWindow.Initialize();
            releasePartyConfirmWindow.Center();
            Windows.Add(releasePartyConfirmWindow);

            messageWindow = new WindowMessage(Game, 0, 0, 300, 30, new System.Collections.Generic.List<string> { "" });
            messageWindow.Initialize();
            messageWindow.Center();
            Windows.Add(messageWindow);


            StartPhaseTypeSelection();
        }

        public override void SceneUpdate(GameTime gameTime) {
            base.SceneUpdate(gameTime);
            switch (phase) {
                case Phase.TypeSelection: UpdatePhaseTypeSelection(); break;
                case Phase.PartySelection: UpdatePhasePartySelection(); break;
                case Phase.ReleasePartyConfirm: UpdatePhaseReleasePartyConfirm(); break;
            }
        }

        private void StartPhaseTypeSelection() {
            phase = Phase.TypeSelection;
            ResetCommandHelp();
            typeSelectionWindow.Show();
            typeSelectionWindow.Active = true;
        }

        private void UpdatePhaseTypeSelection() {
            if (Input.Trigger(Command.B)||Click(Command.B)) {
                // Backing out of the category list leaves the scene and then requests a save.
                Exit();
                ((Hartacon)Game).RequestSave();
            } else if (Input.Trigger(Command.A) || typeSelectionWindow.SelectionClick || Click(Command.A)) {
                if (typeSelectionWindow.CurrentItemEnabled) {
                    typeSelectionWindow.Active = false;
                    typeSelectionWindow.Hide();
                    partyType = typeSelectionWindow.GameMode;
                    StartPhasePartySelection();
                }
            }
        }

        private void StartPhasePartySelection() {
            phase = Phase.PartySelection;
            ResetCommandHelp();
            CommandHelpListAdd(new CommandHelp(x, "Delete", Command.X));
            partiesWindow.Active = true;
            // External parties use the dynamic edit mode; every other category uses plain edit.
            partiesWindow.WindowMode = partyType == GameMode.EXTERNAL ? WindowPartySelect.Mode.EditDynamic : WindowPartySelect.Mode.Edit;
            partiesWindow.Parties = ((Hartacon)Game).GetParties(partyType);
            partiesWindow.Show();
        }

        private void UpdatePhasePartySelection() {
            if (Input.Trigger(Command.B)||Click(Command.B)) {
                partiesWindow.Active = false;
                partiesWindow.Hide();
                StartPhaseTypeSelection();
            } else if (Input.Trigger(Command.X) || Click(Command.X)) {
                if (partiesWindow.Party != null) {
                    partiesWindow.Active = false;
                    StartPhaseReleasePartyConfirm();
                }
            }
            else if (Input.Trigger(Command.A) || partiesWindow.SelectionClick || Click(Command.A)) {
                // A selected party opens management for it. With no party selected, a new one is
                // created, except in the external category, where the press does nothing.
                if (partiesWindow.Party != null) {
                    ScenePartyManagement partyManagementScene = new ScenePartyManagement(Game, partiesWindow.Party, this);
                    ((Hartacon)Game).OpenScene(this, partyManagementScene);
                } else {
                    if (partyType != GameMode.EXTERNAL) {
                        // The new party gets a fresh id and a generator seeded from the current
                        // millisecond, and is added to allParties. The list is then reloaded and
                        // the index set to its last entry, so management opens on the party at
                        // that position.
                        int id = ((Hartacon)Game).GetNewPartyId();
                        HTRandom r = new HTRandom(System.DateTime.Now.Millisecond);
                        Party p = new Party(r, partyType, Game);
                        p.id = id;
                        p.LoadContent(Game.Content);
                        ((Hartacon)Game).allParties.Add(p);
                        partiesWindow.Parties = ((Hartacon)Game).GetParties(partyType);
                        partiesWindow.Index = ((Hartacon)Game).GetParties(partyType).Count - 1;
                        ScenePartyManagement partyManagementScene = new ScenePartyManagement(Game, partiesWindow.Party, this);
                        ((Hartacon)Game).OpenScene(this, partyManagementScene);
                    }
                }
            }
        }

        private void StartPhaseReleasePartyConfirm() {
            phase = Phase.ReleasePartyConfirm;
            Overlay(OverlayZ);
            releasePartyConfirmWindow.Text = new System.Collections.Generic.List<string> { "Release party?" };
            releasePartyConfirmWindow.Show();
            releasePartyConfirmWindow.Active = true;
        }

        private void UpdatePhaseReleasePartyConfirm() {
            if (Input.Trigger(Command.B)||Click(Command.B)) {
                releasePartyConfirmWindow.Hide();
                releasePartyConfirmWindow.Active = false;
                HideOverlay();
                StartPhasePartySelection();
            } else if (Input.Trigger(Command.A) || releasePartyConfirmWindow.SelectionClick || Click(Command.A)) {
                // Yes removes the highlighted party from allParties and reloads the list; both
                // answers close the dialog, hide the overlay and return to party selection.
                if (releasePartyConfirmWindow.Index == 0) {
                    ((Hartacon)Game).allParties.Remove(partiesWindow.Party);
                    partiesWindow.Parties = ((Hartacon)Game).GetParties(partyType);
                    releasePartyConfirmWindow.Hide();
                    releasePartyConfirmWindow.Active = false;
                    HideOverlay();
                    StartPhasePartySelection();
                }
                else {
                    releasePartyConfirmWindow.Hide();
                    releasePartyConfirmWindow.Active = false;
                    HideOverlay();
                    StartPhasePartySelection();
                }
            }
        }
    }
}
