/*
 * Runs the party headquarters screen, a small state machine driven once per frame by SceneUpdate.
 * The phase field picks which UpdatePhase method reads input, and each StartPhase method sets the
 * phase, activates its window and rebuilds the button help. The command chosen in the party
 * command window stays in partyCommandWindow.Command while character selection runs, so the later
 * phases read it to decide what selecting a character does. Equip, shop, skills, training and
 * recruit commands open child scenes on the highlighted character, and Refresh and Recruit re-read
 * party data when control returns. Leaving the screen refreshes the parent scene and requests a
 * save.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using ValsaRel;

namespace PrineFen
{
    public class ScenePartyManagement : SceneBase
    {
        /// <summary>
        /// Steps of the screen's flow: "Units" and "Dismiss" lead to CharacterSelection, which can
        /// go on to ReleaseCharacterConfirm or InputCharacterName, and "Rename" leads to
        /// InputPartyName.
        /// </summary>
        enum Phase
        {
            PartyCommand,
            CharacterSelection,
            ReleaseCharacterConfirm,
            InputCharacterName,
            InputPartyName
        }

        /// <summary>
        /// Which detail panel is shown beside the status window; LT or RT toggles it in every
        /// phase.
        /// </summary>
        enum StatusViewMode
        {
            Equipment,
            Skills
        }

        Phase phase;

        WindowPartyInfo partyInfoWindow;
        WindowCommand partyCommandWindow;
        WindowCharacterSelect characterSelectWindow;
        WindowCharacterStatus characterStatusWindow;
        WindowEquipment equipmentWindow;
        WindowCharacterSkills skillsWindow;
        WindowConfirm releaseCharacterConfirmWindow;
        WindowKeyboard keyboardWindow;

        Party party;

        /// <summary>
        /// Scene that opened this one; Exit refreshes it so it shows any changes made here.
        /// </summary>
        SceneBase parent;

        StatusViewMode statusViewMode;

        public ScenePartyManagement(Game game, Party party, SceneBase parent) : base(game)
        {
            title = "Party HQ";

            this.party = party;

            this.parent = parent;

            this.statusViewMode = StatusViewMode.Equipment;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Item order matters: RefreshPartyCommandWindow enables and disables items by index,
            // so 0 is "Units", 6 is "Recruit", 7 is "Dismiss" and 8 is "Rename".
            partyCommandWindow = new WindowCommand(Game, 48, 144, 144, 216, 144, 24, 1, 9, new List<string>() { "Units", "Equip Shop", "Equip", "Training", "Skills Shop", "Skills", "Recruit", "Dismiss", "Rename" }, false);
            partyCommandWindow.Initialize();
            // Must run after the window is initialized and before it is shown, so the first frame
            // already greys out commands the party cannot use.
            RefreshPartyCommandWindow();
            Windows.Add(partyCommandWindow);

            partyInfoWindow = new WindowPartyInfo(Game, 48, 430, party);
            partyInfoWindow.Initialize();
            Windows.Add(partyInfoWindow);

            characterSelectWindow = new WindowCharacterSelect(Game, 252, 144, party);
            characterSelectWindow.Initialize();
            Windows.Add(characterSelectWindow);

            characterStatusWindow = new WindowCharacterStatus(Game, 632, 144, false);
            characterStatusWindow.Initialize();
            // Shows the highlighted character at once instead of waiting for the first
            // SceneUpdate.
            characterStatusWindow.RefreshData(characterSelectWindow.Character);
            characterStatusWindow.LoadSideButtonsTriggers();
            Windows.Add(characterStatusWindow);

            // Placed directly right of the status window, so with the status window at 632 it
            // starts at x 872; this is why the status window is created first.
            equipmentWindow = new WindowEquipment(Game, characterStatusWindow.Position.X + 240, characterStatusWindow.Position.Y);
            equipmentWindow.Initialize();
            equipmentWindow.HideCursor();
            equipmentWindow.HideIndicatorWhenNotActive();
            equipmentWindow.Opacity = 0;
            equipmentWindow.Z += 10;
            Windows.Add(equipmentWindow);

            // Shares the equipment window's position and raised Z; only one of the two is shown at
            // a time.
            skillsWindow = new WindowCharacterSkills(Game, characterStatusWindow.Position.X + 240, characterStatusWindow.Position.Y);
            skillsWindow.Initialize();
            skillsWindow.HideCursor();
            skillsWindow.HideIndicatorWhenNotActive();
            skillsWindow.Opacity = 0;
            skillsWindow.Z += 10;
            // Starts hidden because statusViewMode starts as Equipment, keeping the visible panel
            // in step with the mode.
            skillsWindow.Visible = false;
            Windows.Add(skillsWindow);

            // Its text is set each time StartPhaseReleaseCharacterConfirm runs, so the initial
            // single line is replaced before it is ever shown.
            releaseCharacterConfirmWindow = new WindowConfirm(Game, 0, 0, 400, new List<string>() { "" }, new List<string>() { "Yes", "No" });
            releaseCharacterConfirmWindow.Initialize();
            releaseCharacterConfirmWindow.Center();
            Windows.Add(releaseCharacterConfirmWindow);

            keyboardWindow = new WindowKeyboard(Game, 360, 384);
            keyboardWindow.Initialize();
            keyboardWindow.LoadSideButtonsBumpers();
            // Hidden until one of the two name-input phases shows it; both phases share this one
            // keyboard window.
            keyboardWindow.Visible = false;
            keyboardWindow.Center();
            Windows.Add(keyboardWindow);

            StartPhasePartyCommand();
        }

        public override void SceneUpdate(GameTime gameTime)
        {
            base.SceneUpdate(gameTime);

            // Checked before the phase dispatch and in every phase, so the detail panel can be
            // switched even while a dialog or the keyboard is open.
            if (Input.Trigger(Command.LT) || Input.Trigger(Command.RT) || Click(Command.LT) || Click(Command.RT))
            {
                switch (statusViewMode)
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
                }
            }

            // Runs every frame so the status, equipment and skills panels follow the highlighted
            // character as the cursor moves, with no separate change event.
            RefreshCharacterStatus();

            switch (phase)
            {
                case Phase.PartyCommand:
                    UpdatePhasePartyCommand();
                    break;
                case Phase.CharacterSelection:
                    UpdatePhaseCharacterSelection();
                    break;
                case Phase.ReleaseCharacterConfirm:
                    UpdatePhaseReleaseCharacterConfirm();
                    break;
                case Phase.InputCharacterName:
                    UpdatePhaseInputCharacterName(gameTime);
                    break;
                case Phase.InputPartyName:
                    UpdatePhaseInputPartyName(gameTime);
                    break;
            }
        }

        void RefreshCharacterStatus()
        {
            // Both detail windows get the same character even when hidden, so toggling the view
            // never shows stale data.
            characterStatusWindow.RefreshData(characterSelectWindow.Character);
            equipmentWindow.Character = characterSelectWindow.Character;
            skillsWindow.Character = characterSelectWindow.Character;
        }

        /// <summary>
        /// Adds every returned recruit to the party, then moves the selection cursor to the last
        /// character, which is the newest recruit. It refreshes the command window because the new
        /// count can change whether Recruit, Dismiss and the other commands are allowed.
        /// </summary>
        public override void Recruit(List<Character> recruits)
        {
            foreach (Character character in recruits)
            {
                party.AddCharacter(character);
            }
            characterSelectWindow.Refresh();
            characterSelectWindow.Index = party.characters.Count - 1;
            partyInfoWindow.Refresh();
            RefreshPartyCommandWindow();
        }

        /// <summary>
        /// Entry point for the top-level menu, used at start and whenever a sub-phase returns here;
        /// callers deactivate their own window first.
        /// </summary>
        void StartPhasePartyCommand()
        {
            phase = Phase.PartyCommand;

            partyCommandWindow.Active = true;

            ResetCommandHelp();
            CommandHelpListAdd(new CommandHelp(ltrt, "Switch Details", Command.RT, Command.LT));
        }

        void UpdatePhasePartyCommand()
        {
            // Leaving the screen exits first, which also refreshes the parent, and then asks the
            // game to save.
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                Exit();
                ((Hartacon)Game).RequestSave();
            }
            else if (Input.Trigger(Command.A) || partyCommandWindow.SelectionClick || Click(Command.A))
            {
                // Disabled commands do nothing on A or click; RefreshPartyCommandWindow decides
                // which are disabled.
                if (partyCommandWindow.CurrentItemEnabled)
                {
                    switch (partyCommandWindow.Command)
                    {
                        // "Units" and "Dismiss" both go to character selection; the selected
                        // command stays in partyCommandWindow.Command and decides what A and Y do
                        // there.
                        case "Units":
                            partyCommandWindow.Active = false;
                            StartPhaseCharacterSelection();
                            break;
                        case "Equip":
                            // Child scenes get characterSelectWindow.Index so they open on the
                            // character highlighted here.
                            SceneEquip sceneEquip = new SceneEquip(Game, party, characterSelectWindow.Index, this);
                            ((Hartacon)Game).OpenScene(this, sceneEquip);
                            break;
                        case "Equip Shop":
                            SceneShop sceneShop = new SceneShop(Game, party, characterSelectWindow.Index, 99, this);
                            ((Hartacon)Game).OpenScene(this, sceneShop);
                            break;
                        case "Skills":
                            SceneSkills sceneSkills = new SceneSkills(Game, null, party, characterSelectWindow.Index, this);
                            ((Hartacon)Game).OpenScene(this, sceneSkills);
                            break;
                        case "Skills Shop":
                            SceneSkillsShop sceneSkillsShop = new SceneSkillsShop(Game, null, party, characterSelectWindow.Index, this);
                            ((Hartacon)Game).OpenScene(this, sceneSkillsShop);
                            break;
                        case "Recruit":
                            SceneRecruitment sceneRecruitment = new SceneRecruitment(Game, this, party);
                            ((Hartacon)Game).OpenScene(this, sceneRecruitment);
                            break;
                        case "Training":
                            SceneDevelopment scene = new SceneDevelopment(Game, null, party, characterSelectWindow.Index, this);
                            ((Hartacon)Game).OpenScene(this, scene);
                            break;
                        case "Dismiss":
                            partyCommandWindow.Active = false;
                            StartPhaseCharacterSelection();
                            break;
                        case "Rename":
                            partyCommandWindow.Active = false;
                            StartPhaseInputPartyName();
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the help bar from the command that led here: "Units" also offers Y to rename,
        /// "Dismiss" offers only the detail switch.
        /// </summary>
        void StartPhaseCharacterSelection()
        {
            phase = Phase.CharacterSelection;

            characterSelectWindow.Active = true;

            ResetCommandHelp();
            switch (partyCommandWindow.Command)
            {
                case "Units":
                    CommandHelpListAdd(new CommandHelp(ltrt, "Switch Details", Command.RT, Command.LT));
                    CommandHelpListAdd(new CommandHelp(y, "Change Name", Command.Y));
                    break;
                case "Dismiss":
                    CommandHelpListAdd(new CommandHelp(ltrt, "Switch Details", Command.RT, Command.LT));
                    break;
                default:
                    break;
            }
        }

        void UpdatePhaseCharacterSelection()
        {
            // B always returns to the command menu whichever command led here.
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                characterSelectWindow.Active = false;
                StartPhasePartyCommand();
            }
            else if (Input.Trigger(Command.A) || characterSelectWindow.SelectionClick || Click(Command.A))
            {
                switch (partyCommandWindow.Command)
                {
                    // Under "Units", A toggles whether the character is picked for battle and the
                    // screen stays in selection.
                    case "Units":
                        characterSelectWindow.Character.selectedForBattle = !characterSelectWindow.Character.selectedForBattle;
                        break;
                    case "Dismiss":
                        characterSelectWindow.Active = false;
                        StartPhaseReleaseCharacterConfirm();
                        break;
                    default:
                        break;
                }
            }
            else if (Input.Trigger(Command.Y) || Click(Command.Y))
            {
                switch (partyCommandWindow.Command)
                {
                    case "Units":
                        characterSelectWindow.Active = false;
                        StartPhaseInputCharacterName();
                        break;
                }
            }
        }

        void StartPhaseReleaseCharacterConfirm()
        {
            phase = Phase.ReleaseCharacterConfirm;

            ResetCommandHelp();

            // Shows the overlay behind the dialog; every path out of the confirm phase calls
            // HideOverlay to match.
            Overlay(OverlayZ);

            // Rebuilt each time so the prompt names the character highlighted when Dismiss was
            // confirmed, for example "Release Mira?".
            releaseCharacterConfirmWindow.Text = new List<string>() { "Release " + characterSelectWindow.Character.name + "?" };
            releaseCharacterConfirmWindow.Show();
            releaseCharacterConfirmWindow.Active = true;
        }

        void UpdatePhaseReleaseCharacterConfirm()
        {
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                releaseCharacterConfirmWindow.Visible = false;
                releaseCharacterConfirmWindow.Active = false;

                HideOverlay();

                StartPhaseCharacterSelection();
            }
            else if (Input.Trigger(Command.A) || releaseCharacterConfirmWindow.SelectionClick || Click(Command.A))
            {
                // Index 0 is "Yes"; any other choice, like B, returns to selection without
                // changes.
                if (releaseCharacterConfirmWindow.Index == 0)
                {
                    // Removes the character from the party list directly, then refreshes the
                    // windows that show party members and the command window, since an empty party
                    // must disable Dismiss and the others.
                    party.characters.Remove(characterSelectWindow.Character);
                    characterSelectWindow.Refresh();
                    partyInfoWindow.Refresh();

                    releaseCharacterConfirmWindow.Visible = false;
                    releaseCharacterConfirmWindow.Active = false;

                    HideOverlay();

                    RefreshPartyCommandWindow();
                    // After a release the flow returns to the command menu, not to selection.
                    StartPhasePartyCommand();
                }
                else
                {
                    releaseCharacterConfirmWindow.Visible = false;
                    releaseCharacterConfirmWindow.Active = false;

                    HideOverlay();

                    StartPhaseCharacterSelection();
                }
            }
        }

        /// <summary>
        /// Seeds the keyboard with the current name so the player edits it rather than retyping it.
        /// </summary>
        void StartPhaseInputCharacterName()
        {
            phase = Phase.InputCharacterName;

            keyboardWindow.Show();
            keyboardWindow.Active = true;
            keyboardWindow.Text = characterSelectWindow.Character.name;
            keyboardWindow.plainText = true;

            // Clears the help bar rather than resetting it, so only the keyboard controls listed
            // below are shown.
            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(a, "Write/OK", Command.A));
            CommandHelpListAdd(new CommandHelp(b, "Cancel", Command.B));
            CommandHelpListAdd(new CommandHelp(lbrb, "Move Cursor", Command.RB, Command.LB));

            Overlay(OverlayZ);
        }

        void UpdatePhaseInputCharacterName(GameTime gameTime)
        {

            // Cancel clears the keyboard text so the next input phase never starts from this name;
            // the character's name is left unchanged.
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                keyboardWindow.Text = "";
                keyboardWindow.Active = false;
                keyboardWindow.Hide();

                HideOverlay();

                StartPhaseCharacterSelection();
            }
            else if (Input.Trigger(Command.A) || Click(Command.A) || keyboardWindow.OkClick)
            {
                // A or a click only commits when keyboardWindow.OnOk is true; other A presses
                // commit nothing here.
                if (keyboardWindow.OnOk)
                {
                    // The name is written before the keyboard text is cleared, which is why these
                    // two lines must stay in this order.
                    characterSelectWindow.Character.name = keyboardWindow.Text;
                    keyboardWindow.Text = "";
                    keyboardWindow.Active = false;
                    keyboardWindow.Hide();

                    ((Hartacon)Game).RequestSave();

                    HideOverlay();

                    // Both windows redraw so the new name appears in the list and in the status
                    // panel.
                    characterSelectWindow.Refresh();
                    characterStatusWindow.Refresh();
                    StartPhaseCharacterSelection();
                }
            }
            else
            {
                // Only LB and RB clicks are handled here to move the text cursor.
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

        /// <summary>
        /// Same setup as character naming, but seeded with the party name and returning to the
        /// command menu instead of selection.
        /// </summary>
        void StartPhaseInputPartyName()
        {
            phase = Phase.InputPartyName;

            keyboardWindow.Show();
            keyboardWindow.Active = true;
            keyboardWindow.Text = party.name;
            keyboardWindow.plainText = true;

            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(a, "Write/OK", Command.A));
            CommandHelpListAdd(new CommandHelp(b, "Cancel", Command.B));
            CommandHelpListAdd(new CommandHelp(lbrb, "Move Cursor", Command.RB, Command.LB));

            Overlay(OverlayZ);
        }

        void UpdatePhaseInputPartyName(GameTime gameTime)
        {

            // Cancel leaves party.name unchanged and clears the keyboard text for the next use.
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                keyboardWindow.Text = "";
                keyboardWindow.Active = false;
                keyboardWindow.Hide();

                HideOverlay();

                StartPhasePartyCommand();
            }
            else if (Input.Trigger(Command.A) || Click(Command.A) || keyboardWindow.OkClick)
            {
                if (keyboardWindow.OnOk)
                {
                    // The party name is only changed on OK, and the party info window is refreshed
                    // below to show it.
                    party.name = keyboardWindow.Text;
                    keyboardWindow.Text = "";
                    keyboardWindow.Active = false;
                    keyboardWindow.Hide();

                    ((Hartacon)Game).RequestSave();

                    HideOverlay();

                    partyInfoWindow.Refresh();
                    StartPhasePartyCommand();
                }
            }
            else
            {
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

        /// <summary>
        /// Re-reads equipment, status and command availability after data may have changed; Exit
        /// here calls Refresh on its own parent in the same way.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();

            equipmentWindow.RefreshEquipmentSlots();
            characterStatusWindow.Refresh();
            RefreshPartyCommandWindow();
        }

        void RefreshPartyCommandWindow()
        {
            // Dismiss (item 7) is off in Random mode or when nobody is left to dismiss.
            if (party.type == GameMode.Random || party.characters.Count == 0)
            {
                partyCommandWindow.DisableItem(7);
            }
            else
            {
                partyCommandWindow.EnableItem(7);
            }

            // Recruit (item 6) is off in Random mode or once the party holds 8 characters.
            if (party.type == GameMode.Random || party.characters.Count == 8)
            {
                partyCommandWindow.DisableItem(6);
            }
            else
            {
                partyCommandWindow.EnableItem(6);
            }

            // An empty party disables Units, Equip, Training, Skills and Rename; the two shops,
            // items 1 and 4, are never disabled here.
            if (party.characters.Count == 0)
            {
                partyCommandWindow.DisableItem(0);
                partyCommandWindow.DisableItem(2);
                partyCommandWindow.DisableItem(3);
                partyCommandWindow.DisableItem(5);
                partyCommandWindow.DisableItem(8);
            }
            else
            {
                partyCommandWindow.EnableItem(0);
                partyCommandWindow.EnableItem(2);
                partyCommandWindow.EnableItem(3);
                partyCommandWindow.EnableItem(5);
                partyCommandWindow.EnableItem(8);
            }
        }

        /// <summary>
        /// Calls the base Exit first and then refreshes the parent, so the parent shows the party,
        /// names and equipment as changed here.
        /// </summary>
        public override void Exit()
        {
            base.Exit();
            parent.Refresh();
        }
    }
}
