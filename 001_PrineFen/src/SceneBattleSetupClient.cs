/*
 * Runs the guest side of a networked battle setup screen as a phase state machine. Each StartPhase
 * method sets the phase, window activation and command help, and SceneUpdate calls the matching
 * UpdatePhase method every frame to read input. Requests to the host (submit, retire, selection
 * change) go out through roomProtocol and park the scene in a wait phase behind an overlay until
 * RoomDataUpdateIndication moves it on. Room indications only set flags (roomClosed, hostInSetup)
 * that later updates act on. StartPhaseBattle builds alliances from the six party slots and opens
 * the battle scene, and BattleEnd picks the next phase.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using IsoMapEditor.Classes;
using ValsaRel;
using BelveVik;

namespace PrineFen
{
    class SceneBattleSetupClient : SceneBattleSetupBase
    {
        /// <summary>
        /// The wait phases and Battle have no per-frame handler in SceneUpdate.
        /// RoomDataUpdateIndication ends the wait phases, and BattleEnd ends Battle.
        /// </summary>
        private enum Phase
        {
            InitWaiting = 0,
            Command = 1,
            Ready = 2,
            Battle = 3,
            PartySelection = 4,
            SlotSelection = 5,
            CharacterSelection = 6,
            RemovePartyWait = 7,
            BattleSelectionChangeWait = 8,
            SubmitPartyWait = 9,
            HostWait = 10,
            Exiting = 11
        }

        /// <summary>
        /// Decides which UpdatePhase method SceneUpdate calls; only StartPhase methods assign it.
        /// </summary>
        Phase phase;
        RoomClientProtocol roomProtocol;
        Room room;
        Player player;
        /// <summary>
        /// Set by RoomClosedIndication and never cleared, so once it is true every later
        /// SceneUpdate forces the Exiting phase.
        /// </summary>
        bool roomClosed;
        /// <summary>
        /// Set by HostInSetupIndication and cleared only by UpdatePhaseHostWait or BattleEnd, so a
        /// flag raised in any other phase waits until one of those runs.
        /// </summary>
        bool hostInSetup;
        WindowMessage messageWindow;

        /// <summary>
        /// frameWindow.Index picks one of the six slots, and both this and CurrentPartySlot index
        /// arrays of six, so the index must stay in 0..5.
        /// </summary>
        WindowPartyBattleInfo CurrentPartyWindow
        {
            get { return partyBattleInfoWindows[frameWindow.Index]; }
        }

        public List<Party> SelectedParties
        {
            // A new list is built on each call, in slot order with empty slots skipped. Callers
            // use Contains on it to keep one party from taking two slots.
            get {
                List<Party> list = new List<Party>();
                for (int i = 0; i < 6; i++)
                {
                    if (partySlots[i].party != null)
                    {
                        list.Add(partySlots[i].party);
                    }
                }
                return list;
            }
        }


        PartyBattleInfo CurrentPartySlot
        {
            get { return partySlots[frameWindow.Index]; }
        }

        public BattleOptions BattleOptions
        {
            get { return battleOptions; }
            set { battleOptions = value; }
        }

        public SceneBattleSetupClient(Game game, SceneChannel parentScene, GameMode battleType, Room room, Player player)
            : base(game)
        {
            // The constructor only prepares data: six empty slots and options for the battle type.
            // All windows are created in Initialize.
            this.parentScene = parentScene;
            this.room = room;
            this.player = player;
            this.battleOptions = new BattleOptions(game, battleType);
            partySlots = new PartyBattleInfo[6];
            for (int i = 0; i < 6; i++)
            {
                partySlots[i] = new PartyBattleInfo();
            }
            title = "Battle Setup (Guest)";
        }

        public override void Initialize()
        {
            base.Initialize();
            roomProtocol = new RoomClientProtocol(Game, this, room, player); 
            commandWindow = new WindowCommand(
                Game,
                48, 120, 
                144, 144, 144, 24, 
                1, 4, 
                new List<string>() { "Parties", "Ready", "Add Party", "Quit" },
                false
            );
            commandWindow.Initialize();
            Windows.Add(commandWindow);
            playersWindow = new WindowPlayers(Game, 840, 120);
            playersWindow.Initialize();
            playersWindow.Host = room.Host;
            Windows.Add(playersWindow);
            partyBattleInfoWindows = new List<WindowPartyBattleInfo>();
            // Slot windows sit 180 pixels apart from x 48, so slot 0 is at 48 and slot 5 at 948.
            // Each is bound to the matching partySlots entry and raised 20 in Z.
            for (int i = 0; i < 6; i++)
            {
                WindowPartyBattleInfo window = new WindowPartyBattleInfo(
                    Game,
                    48 + i * 180, 336, partySlots[i]
                );
                window.Initialize();
                window.Z += 20;
                partyBattleInfoWindows.Add(window);
                Windows.Add(window);
            }
            // The frame shares slot 0's origin, and its Index is the slot cursor used by
            // CurrentPartySlot and CurrentPartyWindow.
            frameWindow = new WindowBattleSetupFrame(Game, 48, 336);
            frameWindow.Initialize();
            Windows.Add(frameWindow);
            partySelectWindow = new WindowPartySelect(Game, 108, 300, WindowPartySelect.Mode.Selection);
            partySelectWindow.Initialize();
            // The list index here must match the index used by DisableItem and EnableItem in
            // StartPhasePartySelection, which reads the same GetParties list.
            partySelectWindow.Parties = ((Hartacon)Game).GetParties(this.battleOptions.battleType);
            partySelectWindow.Visible = false;
            partySelectWindow.Z = OverOverlayZ;
            Windows.Add(partySelectWindow);
            List<string> rows = new List<string>();
            foreach (Option option in battleOptions.options)
            {
                rows.Add(option.name);
            }
            optionsWindow = new WindowFastOptions(Game, 564, 120, 264, 144, 264, 24, 6, battleOptions.options, rows);
            optionsWindow.Initialize();
            optionsWindow.split = 0.65;
            Windows.Add(optionsWindow);
            mapWindow = new WindowMap(Game, 252, 120, 252, 144, ((Hartacon)Game).db.MapPreview(battleOptions.mapId));
            mapWindow.Initialize();
            Windows.Add(mapWindow);
            messageWindow = new WindowMessage(Game, 0, 0, 300, 30, new List<string>() { "Waiting for host..." });
            messageWindow.Initialize();
            messageWindow.Center();
            Windows.Add(messageWindow);
            // The scene starts blocked behind the overlay and waiting message until the first
            // RoomDataUpdateIndication arrives.
            StartPhaseInitWaiting();
        }

        public override void SceneUpdate(GameTime gameTime)
        {
            base.SceneUpdate(gameTime);
            // This check runs before the switch, so the phase set here is handled in the same
            // frame: UpdatePhaseExiting calls Exit straight away.
            if (roomClosed)
            {
                foreach (Window window in Windows)
                {
                    if (window is WindowSelectable)
                    {
                        (window as WindowSelectable).Active = false;
                    }
                }
                StartPhaseExiting();
            }
            switch (phase)
            {
                case Phase.Command:
                    UpdatePhaseCommand();
                    break;
                case Phase.Ready:
                    UpdatePhaseReady();
                    break;
                case Phase.SlotSelection:
                    UpdatePhaseSlotSelection();
                    break;
                case Phase.PartySelection:
                    UpdatePhasePartySelection();
                    break;
                case Phase.CharacterSelection:
                    UpdatePhaseCharacterSelection();
                    break;
                case Phase.HostWait:
                    UpdatePhaseHostWait();
                    break;
                case Phase.Exiting:
                    UpdatePhaseExiting();
                    break;
            }
            // The protocol is updated after the phase handler, so any flag it sets during this
            // call is first acted on next frame.
            roomProtocol.Update(gameTime);
        }

        void StartPhaseInitWaiting()
        {
            phase = Phase.InitWaiting;
            Overlay(OverlayZ);
            messageWindow.Show();
            ClearCommandHelp();
        }

        /// <summary>
        /// Sends the party highlighted in the selection window and blocks input until the host's
        /// room data update arrives.
        /// </summary>
        void StartPhaseSubmitParty()
        {
            phase = Phase.SubmitPartyWait;
            roomProtocol.SendSubmitPartyRequest(partySelectWindow.Party);
            Overlay(OverlayZ);
            messageWindow.Show();
            ClearCommandHelp();
        }

        void StartPhaseRemoveParty()
        {
            phase = Phase.RemovePartyWait;
            // The slot cursor index is the slot number sent to the host.
            roomProtocol.SendRetirePartyIndication(frameWindow.Index);
            Overlay(OverlayZ);
            messageWindow.Show();
            ClearCommandHelp();
        }
        
        void StartPhaseBattleSelectionChange()
        {
            phase = Phase.BattleSelectionChangeWait;
            // Sends the slot number and the character cursor inside that slot's window, then waits
            // for the host to answer.
            roomProtocol.SendBattleSelectionChange(frameWindow.Index, CurrentPartyWindow.Index);
            Overlay(OverlayZ);
            messageWindow.Show();
            ClearCommandHelp();
        }

        public SceneBattle StartPhaseBattle(int seed)
        {
            // Groups occupied slots by allianceId, which must be 0..3 to fit allianceSlots.
            // Example: slots 0 and 2 in alliance 1 and slot 1 in alliance 3 give two alliances in
            // id order. "Alliance 1" holds the slot 0 and slot 2 parties, and "Alliance 3" holds
            // the slot 1 party.
            List<Alliance> allianceList = new List<Alliance>();
            bool[] allianceSlots = { false, false, false, false };
            for (int i = 0; i < 6; i++)
            {
                if (partySlots[i].party != null)
                {
                    allianceSlots[partySlots[i].allianceId] = true;
                }
            }
            for (int i = 0; i < 4; i++)
            {
                if (allianceSlots[i])
                {
                    Alliance a = new Alliance();
                    a.name = "Alliance " + i;
                    a.id = i;
                    for (int j = 0; j < 6; j++)
                    {
                        if (partySlots[j].party != null && partySlots[j].allianceId == i)
                        {
                            a.AddParty(partySlots[j].party);
                        }
                    }
                    allianceList.Add(a);
                }
            }
            // Battle reserves are created for every placed party before the battle scene is built.
            foreach (Alliance a in allianceList)
            {
                foreach (Party p in a.parties)
                {
                    p.CreateBattleReserves();
                }
            }
            // The seed comes from the caller and is passed by ref together with the room protocol.
            SceneBattle scene = new SceneBattle(Game, this,
                allianceList, battleOptions, roomProtocol, -1, ref seed);
            ((Hartacon)Game).OpenScene(this, scene);
            // Battle has no update handler, so this scene stays idle until BattleEnd is called.
            phase = Phase.Battle;
            MediaPlayer.Stop();
            return scene;
        }

        // Phases

        void StartPhaseCommand()
        {
            phase = Phase.Command;
            commandWindow.Active = true;
            ResetCommandHelp();
        }

        void UpdatePhaseCommand()
        {
            // Keyboard trigger, mouse selection and click all count as confirm. The chosen string
            // must match one of the four labels given to commandWindow in Initialize.
            if (Input.Trigger(Command.A) || commandWindow.SelectionClick || Click(Command.A))
            {
                switch (commandWindow.Command)
                {
                    case "Parties":
                        commandWindow.Active = false;
                        StartPhaseSlotSelection();
                        break;
                    case "Ready":
                        commandWindow.Active = false;
                        // ReadyStatusChange is a toggle: the same call in UpdatePhaseReady
                        // withdraws the ready status.
                        roomProtocol.ReadyStatusChange();
                        RefreshPlayersWindow();
                        StartPhaseReady();
                        break;
                    case "Add Party":
                        commandWindow.Active = false;
                        StartPhasePartySelection();
                        break;
                    case "Quit":
                        Exit();
                        break;
                }
            }
            else if (Input.Trigger(Command.B) || Click(Command.B))
            {
                // The first cancel only moves the cursor to Quit (index 3). A second cancel while
                // on Quit exits.
                if (commandWindow.Index == 3)
                {
                    Exit();
                }
                else
                {
                    commandWindow.Index = 3;
                }
            }
        }

        void StartPhaseSlotSelection()
        {
            phase = Phase.SlotSelection;
            frameWindow.Active = true;
            ResetCommandHelp();
            // In slot selection X retires a local party, and Up or Down cycles how a non-remote
            // party is controlled.
            CommandHelpListAdd(new CommandHelp(x, "Remove", Command.X));
            CommandHelpListAdd(new CommandHelp(dUpDown, "Change Control", Command.Up, Command.Down));
        }
        
        void UpdatePhaseSlotSelection()
        {
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                frameWindow.Active = false;
                StartPhaseCommand();
            }
            else if (Input.Trigger(Command.A) || frameWindow.SelectionClick || Click(Command.A))
            {
                // Empty slots cannot be entered, so confirm on them does nothing.
                if (CurrentPartySlot.party != null)
                {
                    frameWindow.Active = false;
                    StartPhaseCharacterSelection();
                }
            }
            else if (Input.Trigger(Command.X) || Click(Command.X))
            {
                // Remove Party
                if (CurrentPartySlot.party != null && Party.IsLocal(CurrentPartySlot.party.partyControl))
                {
                    // Only parties with local control can be retired. Others ignore X.
                    StartPhaseRemoveParty();
                }
            }
            else if (Input.Trigger(Command.Up) || Click(Command.Up))
            {
                // Up steps back through integer values 0..L-2, where L is the number of
                // PartyControl values: (c + L - 2) % (L - 1) equals c - 1 wrapped. With L = 4, 0
                // goes to 2 and 2 goes to 1. The change is local only, because no protocol message
                // is sent.
                if (CurrentPartySlot.party != null && CurrentPartySlot.party.partyControl != PartyControl.Remote)
                {
                    CurrentPartySlot.party.partyControl = (PartyControl)(((int)CurrentPartySlot.party.partyControl + Enum.GetValues(typeof(PartyControl)).Length - 2) %
                        (Enum.GetValues(typeof(PartyControl)).Length - 1));
                    // The cursor sound is fetched through the content manager on each press.
                    SoundEffect soundEffect = Game.Content.Load<SoundEffect>("Resources/Sounds/Cursor");
                    soundEffect.Play();
                    CurrentPartyWindow.Refresh();
                }
            }
            else if (Input.Trigger(Command.Down) || Click(Command.Down))
            {
                if (CurrentPartySlot.party != null && CurrentPartySlot.party.partyControl != PartyControl.Remote)
                {
                    // Down is the forward step of the same cycle: with L = 4, 2 wraps to (2 + 1) %
                    // 3 = 0.
                    CurrentPartySlot.party.partyControl = (PartyControl)(((int)CurrentPartySlot.party.partyControl + 1) %
                        (Enum.GetValues(typeof(PartyControl)).Length - 1));
                    SoundEffect soundEffect = Game.Content.Load<SoundEffect>("Resources/Sounds/Cursor");
                    soundEffect.Play();
                    CurrentPartyWindow.Refresh();
                }
            }
        }

        void StartPhasePartySelection()
        {
            partySelectWindow.Show();
            partySelectWindow.Index = 0;
            // Advances the cursor past parties with no characters or already in a slot, stopping
            // at the last index even if that one is invalid. Example: [empty, selected, valid]
            // leaves the cursor on 2.
            while (partySelectWindow.Index < ((Hartacon)Game).GetParties(this.battleOptions.battleType).Count - 1 &&
                (partySelectWindow.Party.characters.Count == 0 || this.SelectedParties.Contains(partySelectWindow.Party)))
            {
                partySelectWindow.Index++;
            }
            partySelectWindow.Active = true;
            // Only parties already in a slot are disabled. Empty parties stay enabled but are
            // rejected on confirm.
            for (int i = 0; i < ((Hartacon)Game).GetParties(this.battleOptions.battleType).Count; i++)
            {
                if (this.SelectedParties.Contains(((Hartacon)Game).GetParties(this.battleOptions.battleType)[i]))
                {
                    partySelectWindow.DisableItem(i);
                }
                else
                {
                    partySelectWindow.EnableItem(i);
                }
            }
            phase = Phase.PartySelection;
            ResetCommandHelp();
            Overlay(OverlayZ);
        }
        
        void UpdatePhasePartySelection()
        {
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                partySelectWindow.Active = false;
                partySelectWindow.Visible = false;
                StartPhaseCommand();
                this.HideOverlay();
            }
            else if (Input.Trigger(Command.A) || partySelectWindow.SelectionClick || Click(Command.A))
            {
                // Confirm is refused for an empty party or one already in a slot. Nothing changes
                // and the selection stays open.
                if (partySelectWindow.Party.characters.Count > 0 && !this.SelectedParties.Contains(partySelectWindow.Party))
                {
                    // Marks the first NumCharacters characters for battle. A party of 5 with
                    // NumCharacters 4 marks indices 0 to 3, and the fifth is left as it was.
                    for (int i = 0; i < partySelectWindow.Party.characters.Count && i < this.battleOptions.NumCharacters; i++)
                    {
                        partySelectWindow.Party.characters[i].selectedForBattle = true;
                    }
                    partySelectWindow.Active = false;
                    partySelectWindow.Visible = false;
                    StartPhaseSubmitParty();
                }
            }
        }
        
        void StartPhaseCharacterSelection()
        {
            phase = Phase.CharacterSelection;
            // Activating the slot's window lets the cursor move over that party's characters.
            CurrentPartyWindow.Active = true;
            ResetCommandHelp();
        }

        void UpdatePhaseCharacterSelection()
        {
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                CurrentPartyWindow.Active = false;
                StartPhaseSlotSelection();
            }
            else if (Input.Trigger(Command.A) || CurrentPartyWindow.SelectionClick || Click(Command.A))
            {
                // Only a locally controlled party may change its battle selection. For other
                // parties confirm is ignored.
                if (CurrentPartySlot.party != null && Party.IsLocal(CurrentPartySlot.party.partyControl))
                {
                    CurrentPartyWindow.Active = false;
                    StartPhaseBattleSelectionChange();
                }
            }
        }

        void StartPhaseReady()
        {
            // While ready, only confirm works: it sends the toggle again and returns to the
            // command menu. Cancel is ignored.
            phase = Phase.Ready;
            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(a, "Back", Command.A));
        }
        
        void UpdatePhaseReady()
        {
            if (Input.Trigger(Command.A) || Click(Command.A))
            {
                roomProtocol.ReadyStatusChange();
                StartPhaseCommand();
            }
        }

        void StartPhaseHostWait()
        {
            // Entered after a battle when the host has not yet returned to setup, with Quit as the
            // only way out.
            phase = Phase.HostWait;
            Overlay(OverlayZ);
            messageWindow.Show();
            ClearCommandHelp();
            CommandHelpListAdd(new CommandHelp(b, "Quit", Command.B));
        }

        void UpdatePhaseHostWait()
        {
            // Consumes the host flag. If the host returns and cancel is pressed in the same frame,
            // the command phase starts and then Exit runs.
            if (hostInSetup)
            {
                hostInSetup = false;
                messageWindow.Hide();
                this.HideOverlay();
                StartPhaseCommand();
            }
            if (Input.Trigger(Command.B) || Click(Command.B))
            {
                // Quit
                messageWindow.Hide();
                this.HideOverlay();
                Exit();
            }
        }

        void StartPhaseExiting()
        {
            // Clears help only. UpdatePhaseExiting then calls Exit on each frame the phase
            // remains.
            phase = Phase.Exiting;
            ClearCommandHelp();
        }

        void UpdatePhaseExiting()
        {
            Exit();
        }

        /// <summary>
        /// Replaces the whole slot array, which must hold six entries, and rebinds each slot window
        /// to its new entry before the frame is redrawn.
        /// </summary>
        public void RefreshPartySlots(PartyBattleInfo[] partySlots)
        {
            this.partySlots = partySlots;
            for (int i = 0; i < 6; i++)
            {
                this.partyBattleInfoWindows[i].PartyBattleInfo = this.partySlots[i];
            }
            RefreshFrame();
        }

        public void RefreshPlayersWindow()
        {
            // Copies the player list and host from the room into the players window.
            playersWindow.Players = room.Players;
            playersWindow.Host = room.Host;
        }

        public void RefreshOptionsWindow()
        {
            optionsWindow.Options = battleOptions.options;
        }

        public void RefreshMapWindow(GameTime gameTime)
        {
            // Ids below 500 take a stored preview from the database. Otherwise the map is built
            // from battleOptions.mapData and rendered into a new 2048 by 1536 target on each call.
            if (battleOptions.mapId < 500)
            {
                mapWindow.Map = ((Hartacon)Game).db.MapPreview(battleOptions.mapId);
            }
            else
            {
                SpriteBatch spriteBatch = (SpriteBatch)Game.Services.GetService(typeof(SpriteBatch));
                GameMap m = new GameMap(Game, battleOptions.mapData, ((Hartacon)Game).db.TilesetData(battleOptions.mapData.tilesetId), spriteBatch);
                m.Initialize();
                m.scene = this;
                RenderTarget2D target = new RenderTarget2D(Hartacon.graphicsDeviceManager.GraphicsDevice, 2048, 1536);
                m.GetMapPreview(gameTime, target);
                mapWindow.Map = target;
            }
        }
        
        /// <summary>
        /// Only sets a flag. SceneUpdate does the exit on its next pass.
        /// </summary>
        public void RoomClosedIndication()
        {
            roomClosed = true;
        }

        /// <summary>
        /// Only sets a flag. UpdatePhaseHostWait or BattleEnd consume it.
        /// </summary>
        public void HostInSetupIndication()
        {
            hostInSetup = true;
        }

        public void RoomDataUpdateIndication()
        {
            // Room data ends the initial and request waits. A battle selection change returns to
            // character selection so the player can keep editing, while the other waits return to
            // the command menu. Other phases ignore this call.
            switch (phase)
            {
                case Phase.InitWaiting:
                    messageWindow.Hide();
                    HideOverlay();
                    StartPhaseCommand();
                    break;
                case Phase.SubmitPartyWait:
                    messageWindow.Hide();
                    HideOverlay();
                    StartPhaseCommand();
                    break;
                case Phase.RemovePartyWait:
                    messageWindow.Hide();
                    HideOverlay();
                    StartPhaseCommand();
                    break;
                case Phase.BattleSelectionChangeWait:
                    messageWindow.Hide();
                    HideOverlay();
                    StartPhaseCharacterSelection();
                    break;
            }
        }

        public void SessionClosedIndication()
        {
            // Unlike a room close, which waits for the next update, a closed session leaves
            // immediately.
            Exit();
        }

        public override void BattleEnd(bool success, bool systemQuit)
        {
            base.BattleEnd(success, systemQuit);
            // On a system quit the scene exits without reporting back to the room.
            if (systemQuit)
            {
                StartPhaseExiting();
                return;
            }
            // BackToRoom runs before the checks below, so the room is told even if the scene then
            // exits.
            this.roomProtocol.BackToRoom(); // After battle end, contact the room
            SceneBase.musicType = MusicType.Menu;
            // A room close takes precedence over the host being back in setup. If neither flag is
            // set, the scene waits for the host.
            if (roomClosed)
            {
                StartPhaseExiting();
                return;
            }
            else if (hostInSetup)
            {
                hostInSetup = false;
                StartPhaseCommand();
                return;
            }
            StartPhaseHostWait();
        }

        public override void Exit()
        {
            // Base exit runs first, then the leave message goes to the room, then the parent
            // channel scene is told to take over.
            base.Exit();
            roomProtocol.SendLeaveRoom();
            ((SceneChannel)parentScene).BackFromRoom();
        }
    }
}
