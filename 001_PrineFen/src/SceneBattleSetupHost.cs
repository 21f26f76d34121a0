/*
 * Runs the host's side of battle setup as a phase state machine. SceneUpdate calls the handler for
 * the current `phase` every frame, and each Start… method switches the active window and the help
 * bar before handing over to the next phase. The host fills six party slots, picks a map and
 * options, toggles Ready, and starts a SceneBattle. All slot edits go through `partySlots` and the
 * parallel `partyBattleInfoWindows`, with `frameWindow.Index` choosing the current slot. In online
 * modes, changes go out through `roomProtocol`, and the public request and indication methods edit
 * the same slot state the local phases use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ValsaRel;
using BelveVik;


namespace PrineFen
{
    /// <summary>
    /// `partySlots`, `frameWindow`, `battleOptions`, the shared windows and the help-bar helpers
    /// are used here but not declared in this class.
    /// </summary>
    class SceneBattleSetupHost : SceneBattleSetupBase
    {
        /// <summary>
        /// SceneUpdate dispatches on this value. Battle has no case there, so while a battle scene
        /// is open only RefreshCommands and the room protocol keep running.
        /// </summary>
        private enum Phase
        {
            Command,
            PartySlotSelection,
            PartySelection,
            CharacterSelection,
            Battle,
            MapSelection,
            Options,
            Exiting
        }

        /// <summary>
        /// Holds the enum's first member, Command, until StartPhaseCommand sets it explicitly at
        /// the end of Initialize.
        /// </summary>
        private Phase phase;
        /// <summary>
        /// Created in Initialize only when the game has a session, yet every online-gated helper
        /// dereferences it, so online modes depend on a session existing by then.
        /// </summary>
        private RoomHostProtocol roomProtocol;
        private Room room;

        private WindowMapSelect mapSelectWindow;

        /// <summary>
        /// Window i draws slot i, because Initialize builds both lists in the same 0–5 order.
        /// `frameWindow.Index` therefore selects the slot and its card together.
        /// </summary>
        private WindowPartyBattleInfo CurrentPartyBattleInfoWindow
        {
            get { return partyBattleInfoWindows[frameWindow.Index]; }
        }

        private PartyBattleInfo CurrentPartySlot
        {
            get { return partySlots[frameWindow.Index]; }
        }

        /// <summary>
        /// Builds a fresh list on every call, in slot order, skipping empty slots. For example,
        /// slots 0 and 3 filled give a two-item list with slot 0's party first.
        /// </summary>
        public List<Party> SelectedParties
        {
            get
            {
                List<Party> parties = new List<Party>();

                for (int i = 0; i < 6; i++)
                {
                    if (partySlots[i].party != null)
                    {
                        parties.Add(partySlots[i].party);
                    }
                }

                return parties;
            }
        }

        public BattleOptions BattleOptions
        {
            get { return battleOptions; }
            set { battleOptions = value; }
        }

        /// <summary>
        /// The host's Ready flag doubles as the room lock: once the host is ready,
        /// PlayerJoinRequest refuses joins.
        /// </summary>
        private bool Locked
        {
            get
            {
                return room.Host.Ready;
            }
        }

        /// <summary>
        /// `parentScene` is kept for Exit, which casts it to SceneChannel in online modes.
        /// </summary>
        public SceneBattleSetupHost(Game game, SceneBase parentScene, GameMode battleType, Room room) : base(game)
        {  
            this.parentScene = parentScene;
            this.room = room;

            battleOptions = new BattleOptions(Game, battleType);

            partySlots = new PartyBattleInfo[6];

            for (int i = 0; i < 6; i++)
            {
                partySlots[i] = new PartyBattleInfo();
                // The alliance defaults cycle through the four alliance ids: slots 0–5 start in
                // alliances 0, 1, 2, 3, 0, 1.
                partySlots[i].allianceId = i % 4;
            }

            // Game modes not listed here leave `title` as the base class set it.
            switch (battleType)
            {
                case GameMode.Online:
                case GameMode.Local:
                case GameMode.Story:
                    title = "Battle Setup (Host)";
                    break;

                case GameMode.Quick:
                    title = "Quick Battle";
                    break;
            }
        }
        
        public override void Initialize()
        {
            base.Initialize();

            // RefreshCommands and UpdatePhaseCommand refer to Ready, Start and Exit by index (3,
            // 4, 5), so reordering this list would disable or select the wrong entries.
            List<string> list = new List<string>()
            {
                "Parties",
                "Map",
                "Options",
                "Ready",
                "Start",
                "Exit",
            };

            commandWindow = new WindowCommand(Game, 48, 120, 144, 144, 144, 24, 1, list.Count, list, false);
            commandWindow.Initialize();
            Windows.Add(commandWindow);

            playersWindow = new WindowPlayers(Game, 888, 120);
            playersWindow.Initialize();
            playersWindow.Host = room.Host;
            // Quick battles have no other players to show, and RefreshCommands also disables Ready
            // for them.
            if (battleOptions.battleType == GameMode.Quick)
            {
                playersWindow.Visible = false;
            }
            Windows.Add(playersWindow);

            // Only an existing session gets a protocol. Without one, `roomProtocol` stays null.
            if (((Hartacon)Game).session != null)
            {
                roomProtocol = new RoomHostProtocol(Game, this, room, room.Host);
            }

            partyBattleInfoWindows = new List<WindowPartyBattleInfo>();

            // Cards sit 180 pixels apart from x = 48, so slot 5 is at x = 948. Z is raised by 20
            // so they draw over the frame window.
            for (int i = 0; i < 6; i++)
            {
                WindowPartyBattleInfo p = new WindowPartyBattleInfo(Game, 48 + i * 180, 336, partySlots[i]);
                p.Initialize();
                p.Z += 20;
                partyBattleInfoWindows.Add(p);
                Windows.Add(p);
            }

            frameWindow = new WindowBattleSetupFrame(Game, 48, 336);
            frameWindow.Initialize();
            frameWindow.host = true;
            Windows.Add(frameWindow);
                        
            // Z is first set to the over-overlay layer and then raised by 40, so the map picker
            // draws above the dimming overlay that StartPhaseMapSelection shows.
            mapSelectWindow = new WindowMapSelect(Game, 240, 120);
            mapSelectWindow.Initialize();
            mapSelectWindow.LoadSideButtonsBumpers();
            mapSelectWindow.Center();
            mapSelectWindow.Z = OverOverlayZ;
            mapSelectWindow.Visible = false;
            mapSelectWindow.Z += 40;
            Windows.Add(mapSelectWindow);

            // The list starts with a synthetic "<random>" entry with id -1, then the project maps,
            // then the custom maps, so the window's indices follow that order.
            List<IsoMapEditor.Classes.MapData> maps = new List<IsoMapEditor.Classes.MapData>();
            IsoMapEditor.Classes.MapData random = new IsoMapEditor.Classes.MapData();
            random.id = -1;
            random.name = "<random>";
            random.validated = true;
            maps.Add(random);
            maps.AddRange(((Hartacon)Game).db.project.maps);
            maps.AddRange(((Hartacon)Game).db.customMaps);

            mapSelectWindow.Maps = maps;

            // The map id is taken from the window's initial selection, before any map phase runs,
            // so a battle can start without the host ever opening Map.
            battleOptions.mapId = mapSelectWindow.SelectedMap.id;

            partySelectWindow = new WindowPartySelect(Game, 108, 300, WindowPartySelect.Mode.Selection);
            partySelectWindow.Initialize();
            // The list shown here is the same one that StartPhasePartySelection indexes with
            // `GetParties` to enable and disable entries, so the two must stay in the same order.
            partySelectWindow.Parties = ((Hartacon)Game).GetParties(battleOptions.battleType);
            partySelectWindow.Center();
            partySelectWindow.LoadMidButton(Command.B, b);
            partySelectWindow.Visible = false;
            partySelectWindow.Z = OverOverlayZ;
            Windows.Add(partySelectWindow);

            List<string> lstrings = new List<string>();

            foreach (Option option in battleOptions.options)
                lstrings.Add(option.name);

            // Option names are copied into a separate list in the same order as
            // `battleOptions.options`, so each label lines up with its option.
            optionsWindow = new WindowFastOptions(Game, 564, 120, 264, 144, 264, 24, 6, battleOptions.options, lstrings);
            optionsWindow.Initialize();
            optionsWindow.split = 0.5;
            Windows.Add(optionsWindow);
            
            // The preview is built from the map id set above. UpdatePhaseMapSelection replaces it
            // whenever the host confirms a new map.
            mapWindow = new WindowMap(Game, 252, 120, 252, 144, 
                ((Hartacon)Game).db.MapPreview(battleOptions.mapId));
            mapWindow.Initialize();
            Windows.Add(mapWindow);            

            // `helpPages` is filled in LoadContent, so that method must have run before this line.
            helpWindow = new WindowHelp(Game, 104, 120, 1024, 480, helpPages);
            helpWindow.Initialize();
            helpWindow.Z = HelpWindowZ;
            helpWindow.Visible = false;
            helpWindow.LoadSideButtons();

            StartPhaseCommand();

            // The flag is cleared and a save is requested, so the help opens automatically only
            // the first time the setup screen appears.
            if (((Hartacon)Game).gameOptions.displaySetupHelp)
            {
                ((Hartacon)Game).gameOptions.displaySetupHelp = false;

                OpenHelp();

                ((Hartacon)Game).RequestSave();
            }
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            helpPages = new List<Texture2D>();
            helpPages.Add(Game.Content.Load<Texture2D>("Resources/Pictures/Help/Battle Setup Help"));
            helpPages.Add(Game.Content.Load<Texture2D>("Resources/Pictures/Help/Battle Setup Help 2"));
        }

        /// <summary>
        /// RefreshCommands runs before the phase handler every frame, so Ready and Start are
        /// enabled based on the slot state from the previous frame's edits.
        /// </summary>
        public override void SceneUpdate(GameTime gameTime)
        {
            base.SceneUpdate(gameTime);

            RefreshCommands();

            switch (phase)
            {
                case Phase.Command:
#region

                    UpdatePhaseCommand();

                    break;

#endregion

                case Phase.MapSelection:
#region

                    UpdatePhaseMapSelection();

                    break;

#endregion

                case Phase.Options:
#region

                    UpdatePhaseOptions();

                    break;

#endregion

                case Phase.PartySlotSelection:
#region

                    UpdatePhasePartySlotSelection();

                    break;

#endregion

                case Phase.PartySelection:
#region

                    UpdatePhasePartySelection();

                    break;

#endregion

                case Phase.CharacterSelection:
#region

                    UpdatePhaseCharacterSelection();

                    break;

#endregion

                case Phase.Exiting:
#region

                    UpdatePhaseExiting();

                    break;

#endregion
            }

            // Runs after the phase handler on every frame, including during a battle; it does
            // nothing unless the mode is online.
            UpdateRoomProtocol(gameTime);
        }

        public void RefreshPlayersWindow()
        {
            // Re-reads both the player list and the host from the room, so ready flags and leaves
            // show up after each call.
            playersWindow.Players = room.Players;
            playersWindow.Host = room.Host;
        }

        /// <summary>
        /// The command list is refreshed first and then disables entries by index. Ready (3) is
        /// disabled in Quick mode, and Start (4) whenever CanBattleStart fails, re-checked every
        /// frame.
        /// </summary>
        private void RefreshCommands()
        {
            commandWindow.Refresh();
            if (battleOptions.battleType == GameMode.Quick)
            {
                commandWindow.DisableItem(3);
            }
            if (!CanBattleStart())
            {
                commandWindow.DisableItem(4);
            }
        }

        /// <summary>
        /// Join requests are accepted exactly while the host is not marked ready.
        /// </summary>
        public bool PlayerJoinRequest()
        {
            if (!Locked) 
                return true;

            return false;
        }

        /// <summary>
        /// Every slot owned by the leaving player is retired, so a player holding two slots loses
        /// both in this one call.
        /// </summary>
        public void PlayerLeftIndication(ulong playerId)
        {
            RefreshPlayersWindow();

            for (int i = 0; i < 6; i++)
            {
                if (partySlots[i].party != null && partySlots[i].player.Id == playerId)
                {
                    RetirePartyIndication(i);
                }
            }
        }

        /// <summary>
        /// One free slot is kept back while the host is choosing a party, because that choice will
        /// fill the slot at `frameWindow.Index`. For example, with MaxParties 4, two slots filled
        /// and the host in PartySelection, 4 − 2 − 1 = 1 slot is available. The party goes into the
        /// first empty slot that isn't held back. Its first NumCharacters characters are marked
        /// selected; characters beyond that keep their existing flags.
        /// </summary>
        public bool SubmitPartyRequest(Party party)
        {
            int availableSlots = battleOptions.MaxParties - SelectedParties.Count;
            if (phase == Phase.PartySelection) availableSlots--;
            if (availableSlots > 0)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (partySlots[i].party == null && (phase != Phase.PartySelection || i != frameWindow.Index))
                    {
                        partySlots[i].party = party;

                        partySlots[i].player = party.player;

                        partyBattleInfoWindows[i].PartyBattleInfo = partySlots[i];

                        for (int j = 0; j < party.characters.Count && j < battleOptions.NumCharacters; j++)
                        {
                            party.characters[j].selectedForBattle = true;
                        }
                        
                        RefreshFrame();

                        return true;
                    }
                }
                
                RefreshFrame();

                return true;
            }

            RefreshFrame();

            return false;
        }

        /// <summary>
        /// Only the party reference is cleared; the slot keeps its `player` and `allianceId`. If
        /// the host was editing that slot's characters, the phase falls back to slot selection so
        /// the character phase never reads a null party.
        /// </summary>
        public void RetirePartyIndication(int index)
        {
            partySlots[index].party = null;
            partyBattleInfoWindows[index].PartyBattleInfo = partySlots[index];

            RefreshFrame();

            if (phase == Phase.CharacterSelection && frameWindow.Index == index)
            {
                CurrentPartyBattleInfoWindow.Active = false;
                StartPhasePartySlotSelection();
            }
        }

        /// <summary>
        /// Flips one character's selection in the given slot and redraws only that slot's card.
        /// </summary>
        public void BattleSelectionChangeIndication(int slotIndex, int characterIndex)
        {
            partySlots[slotIndex].party.characters[characterIndex].selectedForBattle = !partySlots[slotIndex].party.characters[characterIndex].selectedForBattle;
            partyBattleInfoWindows[slotIndex].Refresh();
        }
        
        public void SessionClosedIndication()
        {
            Exit();
        }

        /// <summary>
        /// The help bar shows only Help in this phase.
        /// </summary>
        private void StartPhaseCommand()
        {
            commandWindow.Active = true;

            phase = Phase.Command;

            ResetCommandHelp();
            CommandHelpListAdd(new CommandHelp(start, "Help", Command.Start));
        }

        /// <summary>
        /// The first B press moves the cursor to Exit (index 5), and a second B press while on Exit
        /// leaves the scene. With A, disabled items do nothing. Start checks CanBattleStart and
        /// AllReady again, so a stale enabled state cannot launch a battle.
        /// </summary>
        private void UpdatePhaseCommand()
        {
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                if (commandWindow.Index == 5)
                {
                    Exit();
                }
                else
                {
                    commandWindow.Index = 5;
                }
            }
            else if (Input.Trigger(Command.A) || commandWindow.SelectionClick || Click(Command.A))
            {
                if (commandWindow.CurrentItemEnabled) switch (commandWindow.Command)
                {
                    case "Parties":
                        commandWindow.Active = false;

                        StartPhasePartySlotSelection();

                        break;

                    case "Map":
                        commandWindow.Active = false;

                        StartPhaseMapSelection();

                        break;
                         
                    case "Options":
                        commandWindow.Active = false;

                        StartPhaseOptions();

                        break;

                    case "Ready":
                        // Toggling Ready also locks or unlocks the room through `Locked`. The
                        // players window is refreshed before the protocol is notified.
                        room.Host.Ready = !room.Host.Ready;
                        RefreshPlayersWindow();
                        ReadyStatusChange();
                        break;

                    case "Start":
                        if (CanBattleStart() && AllReady())
                        {
                            commandWindow.Active = false;
                            
                            StartPhaseBattle();
                        }
                        
                        break;

                    case "Exit":
                        Exit();
                        break;
                }
            }
        }
                
        /// <summary>
        /// The cursor first skips forward past parties with no characters or ones already in a
        /// slot, stopping at the last entry. For example, if entry 0 is empty, entry 1 is taken and
        /// entry 2 is eligible, it lands on 2. Then every taken party is disabled and every other
        /// one enabled, so entries freed since the last visit become selectable again.
        /// </summary>
        private void StartPhasePartySelection()
        {
            partySelectWindow.Show();

            while (partySelectWindow.Index < ((Hartacon)Game).GetParties(battleOptions.battleType).Count - 1 &&
                (partySelectWindow.Party.characters.Count == 0 || SelectedParties.Contains(partySelectWindow.Party)))
            {
                partySelectWindow.Index++;
            }

            for (int i = 0; i < ((Hartacon)Game).GetParties(battleOptions.battleType).Count; i++)
            {
                if (SelectedParties.Contains(((Hartacon)Game).GetParties(battleOptions.battleType)[i]))
                    partySelectWindow.DisableItem(i);
                else
                    partySelectWindow.EnableItem(i);
            }
            
            partySelectWindow.Active = true;

            phase = Phase.PartySelection;
            
            ResetCommandHelp();
            CommandHelpListAdd(new CommandHelp(start, "Help", Command.Start));
            
            Overlay(OverlayZ);
        }

        /// <summary>
        /// Cancelling goes back to slot selection rather than to the command list.
        /// </summary>
        private void UpdatePhasePartySelection()
        {
            if (Input.Trigger(Command.B) || Click(Command.B) || partySelectWindow.Click(Command.B))
            {
                partySelectWindow.Active = false;
                partySelectWindow.Visible = false;

                StartPhasePartySlotSelection();

                HideOverlay();
            }
            else if ((Input.Trigger(Command.A) || partySelectWindow.SelectionClick || Click(Command.A)))
            {
                // These three checks repeat the skip rule from StartPhasePartySelection, since the
                // cursor can still be moved onto an empty or taken party.
                if (partySelectWindow.Party != null &&
                    partySelectWindow.Party.characters.Count > 0 &&
                    !SelectedParties.Contains(partySelectWindow.Party))
                {
                    AddLocalParty(partySelectWindow.Party);

                    partySelectWindow.Active = false;
                    partySelectWindow.Visible = false;
                    
                    //Select Sound
                    SoundEffect s = Game.Content.Load<SoundEffect>("Resources/Sounds/Select");
                    s.Play();

                    HideOverlay();

                    StartPhasePartySlotSelection();
                }
            }
        }

        /// <summary>
        /// LB and RB appear in the help bar for paging through maps.
        /// </summary>
        private void StartPhaseMapSelection()
        {
            mapSelectWindow.Show();

            mapSelectWindow.Active = true;

            phase = Phase.MapSelection;

            ResetCommandHelp();
            CommandHelpListAdd(new CommandHelp(lbrb, "Prev/Next", Command.RB, Command.LB));
            CommandHelpListAdd(new CommandHelp(start, "Help", Command.Start));

            Overlay(OverlayZ);
        }

        /// <summary>
        /// Confirming copies the selected id into `battleOptions`, refreshes the preview and tells
        /// the room. Cancelling with B returns to the command list and leaves the previous map id.
        /// </summary>
        private void UpdatePhaseMapSelection()
        {
            if (Input.Trigger(Command.A) || Click(Command.A) || mapSelectWindow.SelectionClick)
            {
                mapSelectWindow.Active = false;
                mapSelectWindow.Visible = false;

                battleOptions.mapId = mapSelectWindow.SelectedMap.id;

                // Only ids of 500 or more also load full map data into `battleOptions.mapData`.
                // Lower ids, including the -1 random entry, leave `mapData` as it was.
                if (battleOptions.mapId >= 500)
                {
                    battleOptions.mapData = ((Hartacon)Game).db.MapData(mapSelectWindow.SelectedMap.id);
                }
                                
                mapWindow.Map = ((Hartacon)Game).db.MapPreview(mapSelectWindow.SelectedMap.id);

                StartPhaseCommand();

                HideOverlay();

                SendRoomUpdate();
            }
            else if (Input.Trigger(Command.B)|| Click(Command.B))
            {
                mapSelectWindow.Active = false;
                mapSelectWindow.Visible = false;

                StartPhaseCommand();

                HideOverlay();
            }
            else if (Click(Command.LB))
            {
                mapSelectWindow.PrevPage();
            }
            else if (Click(Command.RB))
            {
                mapSelectWindow.NextPage();
            }
        }

        /// <summary>
        /// Reached only from a filled slot, so `CurrentPartySlot.party` is non-null when this phase
        /// is entered.
        /// </summary>
        private void StartPhaseCharacterSelection()
        {
            phase = Phase.CharacterSelection;

            CurrentPartyBattleInfoWindow.Active = true;

            ResetCommandHelp();
            CommandHelpListAdd(new CommandHelp(start, "Help", Command.Start));
        }
        
        /// <summary>
        /// B returns to slot selection. A toggles the highlighted character only for locally
        /// controlled parties, so remote players' selections cannot be changed from here.
        /// </summary>
        private void UpdatePhaseCharacterSelection()
        {
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                CurrentPartyBattleInfoWindow.Active = false;

                StartPhasePartySlotSelection();
            }
            else if (Input.Trigger(Command.A) || CurrentPartyBattleInfoWindow.SelectionClick || Click(Command.A))
            {
                if (Party.IsLocal(CurrentPartySlot.party.partyControl))
                {
                    CurrentPartyBattleInfoWindow.Character.selectedForBattle = !CurrentPartyBattleInfoWindow.Character.selectedForBattle;

                    CurrentPartyBattleInfoWindow.Refresh();

                    SendRoomUpdate();
                }
            }
        }

        /// <summary>
        /// The help bar is cleared rather than reset, so this phase shows only its own five
        /// actions. The cards' buttons are switched on for mouse use until A or B leaves the phase.
        /// </summary>
        private void StartPhasePartySlotSelection()
        {
            phase = Phase.PartySlotSelection;

            frameWindow.Active = true;

            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(b, "Back", Command.B));
            CommandHelpListAdd(new CommandHelp(a, "Add Team/Select Units", Command.A));
            CommandHelpListAdd(new CommandHelp(y, "Change Alliance", Command.Y));
            CommandHelpListAdd(new CommandHelp(dUpDown, "Change GamePad/AI", Command.Up, Command.Down));
            CommandHelpListAdd(new CommandHelp(x, "Remove", Command.X));

            foreach (WindowPartyBattleInfo w in partyBattleInfoWindows)
            {
                w.buttonsOn = true;
            }
        }

        /// <summary>
        /// Remote-controlled parties cannot be switched to another control type here. Online modes
        /// cycle over the first numPartyControls − 2 values, and other modes over numPartyControls
        /// − 1.
        /// </summary>
        private void UpdatePhasePartySlotSelection()
        {
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                frameWindow.Active = false;

                foreach (WindowPartyBattleInfo w in partyBattleInfoWindows)
                {
                    w.buttonsOn = false;
                }

                StartPhaseCommand();
            }
            else if (Input.Trigger(Command.Up) || Click(Command.Up))
            {
                if (CurrentPartySlot.party != null && CurrentPartySlot.party.partyControl != PartyControl.Remote)
                {
                    if (Utils.IsOnline(battleOptions.battleType))
                    {
                        // Adding numPartyControls − 3 is the same as subtracting 1 modulo
                        // numPartyControls − 2, which steps backward. If numPartyControls were 5,
                        // a control of 0 would become (0 + 2) % 3 = 2.
                        CurrentPartySlot.party.partyControl = (PartyControl)(((int)CurrentPartySlot.party.partyControl + Utils.numPartyControls - 3) %
                            (Utils.numPartyControls - 2));

                        SoundEffect s = Game.Content.Load<SoundEffect>("Resources/Sounds/Cursor");
                        s.Play();
                    }
                    else
                    {
                        // Same backward step for offline modes. If numPartyControls were 5, a
                        // control of 0 would become (0 + 3) % 4 = 3.
                        CurrentPartySlot.party.partyControl = (PartyControl)(((int)CurrentPartySlot.party.partyControl + Utils.numPartyControls - 2) %
                        (Utils.numPartyControls - 1));

                        SoundEffect s = Game.Content.Load<SoundEffect>("Resources/Sounds/Cursor");
                        s.Play();
                    }
                    // The card is drawn once into its render target: redraw it with the new control.
                    CurrentPartyBattleInfoWindow.Refresh();
                }
            }
            else  if (Input.Trigger(Command.Down) || Click(Command.Down) || CurrentPartyBattleInfoWindow.ControlClick())
            {
                if (CurrentPartySlot.party != null && CurrentPartySlot.party.partyControl != PartyControl.Remote)
                {
                    if (Utils.IsOnline(battleOptions.battleType))
                    {
                        // Steps forward and wraps. If numPartyControls were 5, the online range is
                        // 0–2, so 2 becomes (2 + 1) % 3 = 0.
                        CurrentPartySlot.party.partyControl = (PartyControl)(((int)CurrentPartySlot.party.partyControl + 1) %
                            (Utils.numPartyControls - 2));

                        SoundEffect s = Game.Content.Load<SoundEffect>("Resources/Sounds/Cursor");
                        s.Play();
                    }
                    else
                    {
                        CurrentPartySlot.party.partyControl = (PartyControl)(((int)CurrentPartySlot.party.partyControl + 1) %
                        (Utils.numPartyControls - 1));

                        SoundEffect s = Game.Content.Load<SoundEffect>("Resources/Sounds/Cursor");
                        s.Play();
                    }
                    CurrentPartyBattleInfoWindow.Refresh();
                }
            }
            else if (Input.Trigger(Command.Y) || Click(Command.Y) || CurrentPartyBattleInfoWindow.AllianceClick())
            {
                if (CurrentPartySlot.party != null)
                {
                    // Alliance ids wrap after 3, for example 3 + 1 becomes 0, keeping them within
                    // the four-entry `needed` arrays in StartPhaseBattle and CanBattleStart.
                    CurrentPartySlot.allianceId = (CurrentPartySlot.allianceId + 1) % 4;

                    CurrentPartyBattleInfoWindow.Refresh();

                    SoundEffect s = Game.Content.Load<SoundEffect>("Resources/Sounds/Cursor");
                    s.Play();

                    SendRoomUpdate();
                }
            }
            else if (Input.Trigger(Command.A) || frameWindow.SelectionClick || Click(Command.A))
            {
                // The card buttons are switched off before either next phase, and
                // StartPhasePartySlotSelection switches them back on on return.
                foreach (WindowPartyBattleInfo w in partyBattleInfoWindows)
                {
                    w.buttonsOn = false;
                }

                // An empty slot leads to picking a party, and a filled slot leads to choosing its
                // characters.
                if (CurrentPartySlot.party == null)
                {
                    frameWindow.Active = false;

                    StartPhasePartySelection();
                }
                else
                {
                    frameWindow.Active = false;

                    StartPhaseCharacterSelection();
                }
            }
            else if (Input.Trigger(Command.X) || Click(Command.X))
            {
                // RemoveParty also runs on an empty slot, and it still sends a room update.
                RemoveParty();
                
                SoundEffect s = Game.Content.Load<SoundEffect>("Resources/Sounds/Cursor");
                s.Play();
            }
        }
        
        /// <summary>
        /// An Alliance is created only for alliance ids that have at least one filled slot, in id
        /// order, with parties added in slot order. For example, filled slots in alliances 2, 0, 2
        /// give two teams: "Alliance 0" with one party, then "Alliance 2" with two.
        /// </summary>
        private void StartPhaseBattle()
        {
            List<Alliance> teams = new List<Alliance>();

            bool[] needed = new bool[4];

            for (int i = 0; i < 6; i++)
            {
                if (partySlots[i].party != null)
                {
                    needed[partySlots[i].allianceId] = true;
                }
            }

            for (int i = 0; i < 4; i++)
            {
                if (needed[i])
                {
                    teams.Add(new Alliance());
                    teams.Last().name = "Alliance " + i;
                    teams.Last().id = i;

                    for (int j = 0; j < 6; j++)
                    {
                        if (partySlots[j].party != null && partySlots[j].allianceId == i)
                        {
                            teams.Last().AddParty(partySlots[j].party);
                        }
                    }
                }
            }

            // Battle reserves are created for every fielded party before prizes are made and the
            // battle scene is constructed.
            foreach (Alliance alliance in teams)
                foreach (Party party in alliance.parties)
                    party.CreateBattleReserves();

            battleOptions.MakePrizes(teams, 0, true, false);

            // `randomSeed` is passed by reference to SceneBattle. Online, whatever the constructor
            // leaves in it is what StartBattle sends, so the scene must be built before that call.
            int randomSeed = 0;

            if (Utils.IsOnline(battleOptions.battleType))
            {
                SceneBattle scene = new SceneBattle(Game, this, teams, battleOptions, roomProtocol, -1, ref randomSeed);
                ((Hartacon)Game).OpenScene(this, scene);
                roomProtocol.StartBattle(scene, randomSeed);
            }
            else
            {
                SceneBattle scene = new SceneBattle(Game, this, teams, battleOptions, null, -1, ref randomSeed);

                ((Hartacon)Game).OpenScene(this, scene); 
            }

            // Setting Battle stops every per-phase handler until BattleEnd returns to Command or
            // Exiting.
            phase = Phase.Battle;
            commandWindow.Active = false;

            MediaPlayerStop();
        }
        
        /// <summary>
        /// The help bar lists both the d-pad and the mouse wheel for changing values.
        /// </summary>
        private void StartPhaseOptions()
        {
            phase = Phase.Options;

            optionsWindow.Active = true;

            ResetCommandHelp();
            CommandHelpListAdd(new CommandHelp(dLeftRight, "Change", Command.Right, Command.Left));
            CommandHelpListAdd(new CommandHelp(scroll, "Change", Command.Right, Command.Left));
            CommandHelpListAdd(new CommandHelp(start, "Help", Command.Start));
        }

        private void UpdatePhaseOptions()
        {
            // A and B both close the options and send the new values to the room.
            if (Input.Trigger(Command.B) || Input.Trigger(Command.A) || optionsWindow.SelectionClick || Click(Command.A) || Click(Command.B))
            {
                optionsWindow.Active = false;

                StartPhaseCommand();

                SendRoomUpdate();
            }
            else if (Click(Command.Left) || Input.MouseScrollDown())
            {
                optionsWindow.Minus();
            }
            else if (Click(Command.Right) || Input.MouseScrollUp())
            {
                optionsWindow.Plus();
            }

            // Runs every frame of this phase and pulls the character count down to the current
            // maximum. For example, a count of 6 with a maximum of 4 becomes 4.
            if (battleOptions.NumCharacters > battleOptions.MaxCharacters)
            {
                battleOptions.NumCharacters = battleOptions.MaxCharacters;
            }
        }


        /// <summary>
        /// Exiting is deferred: the next SceneUpdate calls Exit, so BattleEnd does not leave the
        /// scene from within its own call.
        /// </summary>
        private void StartPhaseExiting()
        {
            phase = Phase.Exiting;
        }

        private void UpdatePhaseExiting()
        {
            Exit();
        }
        
        /// <summary>
        /// Characters with index below NumCharacters are selected and all others cleared. For
        /// example, with NumCharacters 3 and five characters, characters 0–2 start selected and 3–4
        /// do not. The party is assigned to the host before the slot copies its player.
        /// </summary>
        private void AddLocalParty(Party party)
        {
            CurrentPartySlot.party = party;

            for (int i = 0; i < party.characters.Count; i++)
            {
                if (i < battleOptions.NumCharacters)
                    party.characters[i].selectedForBattle = true;
                else
                    party.characters[i].selectedForBattle = false;
            }

            party.player = room.Host;

            CurrentPartySlot.player = party.player;

            CurrentPartyBattleInfoWindow.PartyBattleInfo = CurrentPartySlot;
            
            RefreshFrame();

            SendRoomUpdate();
        }

        /// <summary>
        /// Clears only the party reference; the slot's player and alliance stay. The card is
        /// reassigned so it redraws the empty slot.
        /// </summary>
        private void RemoveParty()
        {
            Party currentParty = CurrentPartySlot.party;

            CurrentPartySlot.party = null;

            CurrentPartyBattleInfoWindow.PartyBattleInfo = CurrentPartySlot;

            RefreshFrame();

            SendRoomUpdate();
        }

        /// <summary>
        /// Three rules must all hold for a battle to start. First, filled slots must span between 2
        /// and MaxAlliances distinct alliances. Second, online, each player's parties must all be
        /// in one alliance. Third, every filled party must have between 1 and NumCharacters
        /// characters selected. For example, two filled slots both in alliance 0 make one alliance
        /// and fail.
        /// </summary>
        private bool CanBattleStart()
        {
            bool ready = true;
            
            int[] needed = new int[4];

            for (int i = 0; i < 6; i++)
            {
                if (partySlots[i].party != null)
                {
                    needed[partySlots[i].allianceId] = 1;
                }
            }
            
            int numAlliances = 0;
            for (int i = 0; i < 4; i++)
            {
                numAlliances += needed[i];
            }

            // enough alliances?
            ready &= numAlliances > 1 && !(numAlliances > battleOptions.MaxAlliances);

            // The host is added to a copy of the room's players, so the host's parties are checked
            // too without changing `room.Players`.
            if(Utils.IsOnline(battleOptions.battleType))
            {
                List<Player> players = new List<Player>(room.Players);
                players.Add(room.Host);
                foreach (Player player in players)
                {
                    int teamId = -1;
                    for (int j = 0; j < 6; j++)
                    {
                        if (partySlots[j].party != null && partySlots[j].party.player == player)
                        {
                            // `teamId` records the alliance of the player's first party, and any
                            // later party in a different alliance clears `ready`.
                            if(teamId >= 0 && partySlots[j].allianceId != teamId)
                            {
                                ready = false;
                            }
                            teamId = partySlots[j].allianceId;
                        }
                    }
                }
            }
                        
            // enough characters for all?
            for (int c = 0; c < 6; c++)
            {
                if (partySlots[c].party != null)
                {
                    int numSelected = 0;
                    foreach (Character character in partySlots[c].party.characters)
                    {
                        if (character.selectedForBattle)
                            numSelected++;
                    }

                    ready &= numSelected > 0 && !(numSelected > battleOptions.NumCharacters);
                }
            }

            return ready;
        }

        /// <summary>
        /// Quick battles skip the ready check. Otherwise, every owner of a filled slot must be
        /// ready; with no filled slots the result is true, and CanBattleStart then fails on the
        /// alliance count.
        /// </summary>
        private bool AllReady()
        {
            if (battleOptions.battleType == GameMode.Quick) return true;

            bool allReady = true;

            for (int i = 0; i < 6; i++)
            {
                if (partySlots[i].party != null)
                {
                    allReady &= partySlots[i].player.Ready;
                }
            }

            return allReady;
        }

        /// <summary>
        /// An online battle quit by the system leaves the setup scene through the Exiting phase.
        /// Every other ending returns to the room, refreshes the players, resends the setup and
        /// reopens the command list.
        /// </summary>
        public override void BattleEnd(bool success, bool systemQuit)
        {
            base.BattleEnd(success, systemQuit);

            if (systemQuit && Utils.IsOnline(battleOptions.battleType))
            {
                StartPhaseExiting();
            }
            else
            {
                BackToRoom();

                RefreshPlayersWindow();

                SendRoomUpdate();

                StartPhaseCommand();
            }
        }
        
        /// <summary>
        /// This and the three helpers below reach the protocol only in online modes, so offline
        /// play never touches `roomProtocol`.
        /// </summary>
        private void SendRoomUpdate()
        {
            if (Utils.IsOnline(battleOptions.battleType))
            {
                roomProtocol.SendRoomUpdate();
            }
        }

        private void UpdateRoomProtocol(GameTime gameTime)
        {
            if (Utils.IsOnline(battleOptions.battleType))
            {
                roomProtocol.Update(gameTime);
            }
        }

        private void ReadyStatusChange()
        {
            if (Utils.IsOnline(battleOptions.battleType))
            {
                roomProtocol.ReadyStatusChange();
            }
        }

        private void BackToRoom()
        {
            if (Utils.IsOnline(battleOptions.battleType))
            {
                roomProtocol.BackToRoom();
            }
        }

        /// <summary>
        /// Converts the results for sending: each alliance becomes a list of its parties' player
        /// ids in party order, and each result and the battle type are cast to int.
        /// </summary>
        public void SendBattleResults(List<Alliance> alliances, List<BattleResult> results)
        {
            List<List<ulong>> allianceIds = new List<List<ulong>>();
            for (int i = 0; i < alliances.Count; i++)
            {
                allianceIds.Add(new List<ulong>());
                for (int j = 0; j < alliances[i].parties.Count; j++)
                {
                    allianceIds[i].Add(alliances[i].parties[j].player.Id);
                }
            }

            List<int> resultsInt = new List<int>();
            for (int i = 0; i < results.Count; i++)
            {
                resultsInt.Add((int)results[i]);
            }
            
            roomProtocol.SendBattleResults((int)battleOptions.battleType, allianceIds, resultsInt);
        }
        
        /// <summary>
        /// The base exit runs first. Online, the room is then closed and `parentScene` is cast to
        /// SceneChannel, so online hosting requires a channel scene as parent.
        /// </summary>
        public override void Exit()
        {
            base.Exit();
            
            if (Utils.IsOnline(battleOptions.battleType))
            {
                roomProtocol.CloseRoom();

                //update channel scene to go back to battle setup hosting options
                ((SceneChannel)parentScene).BackFromRoom();
            }
        }
        
    }
}
