/*
 * Drives the client side of a multiplayer battle room. Each update reads one session message,
 * decodes it by type, updates the Room and its players, and passes the results to the setup scene
 * or the battle scene. Each Send method that asks for a change sets a waiting state, and the
 * matching ack returns it to WaitingRoomDataUpdate. The next RoomUpdate then moves it to Sync. A
 * StartBattleIndication creates the battle scene and switches to Battle, and BackToRoom resumes
 * reading afterwards. Every RoomUpdate also sends a rankings request for the guests, and
 * StatsUpdate fills in the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BelveVik;
using ValsaRel;

namespace PrineFen
{
    class RoomClientProtocol : RoomBaseProtocol
    {
        enum ProtocolState
        {
            WaitingRoomDataUpdate,
            Sync,
            WaitingSubmitPartyReply,
            WaitingRetirePartyAck,
            WaitingBattleSelectionChangeAck,
            WaitingReadyStatusChangeAck,
            Battle,
            BackFromBattle
        }

        ProtocolState state;

        SceneBattleSetupClient setupScene;
        Room room;
        SceneBattle battleScene;
        Player player;
        int seed;

        /// <summary>
        /// Players named in a PlayersLeftIndication; filled and emptied within
        /// ProcessPlayersLeftIndication.
        /// </summary>
        public List<Player> ghostPlayers;

        public RoomClientProtocol(Game game, SceneBattleSetupClient setupScene, Room room, Player player)
            : base(game)
        {
            this.setupScene = setupScene;
            this.room = room;
            this.player = player;
            ghostPlayers = new List<Player>();

            // Starts waiting for the first RoomUpdate, with the local player not ready.
            state = ProtocolState.WaitingRoomDataUpdate;
            player.Ready = false;
        }

        public override void Update(GameTime gameTime)
        {
            // Battle is the only state in which Update reads no message; every other state handles
            // whatever type arrives, not only the one it waits for.
            switch (state)
            {
                case ProtocolState.WaitingRoomDataUpdate:
                    ReceiveMessages(gameTime);
                    break;

                case ProtocolState.Sync:
                    ReceiveMessages(gameTime);
                    break;

                case ProtocolState.WaitingSubmitPartyReply:
                    ReceiveMessages(gameTime);
                    break;

                case ProtocolState.WaitingRetirePartyAck:
                    ReceiveMessages(gameTime);
                    break;

                case ProtocolState.WaitingBattleSelectionChangeAck:
                    ReceiveMessages(gameTime);
                    break;

                case ProtocolState.WaitingReadyStatusChangeAck:
                    ReceiveMessages(gameTime);
                    break;

                case ProtocolState.BackFromBattle:
                    ReceiveMessages(gameTime);
                    break;

                case ProtocolState.Battle:
                    break;
            }
        }

        public void ReceiveMessages(GameTime gameTime)
        {
            // At most one message is handled per call; a null or empty message is skipped, and a
            // type with no case below is read and dropped.
            NetMessage msg = ((Hartacon)Game).session.GetMessage();

            if (msg != null && msg.Length > 0)
            {
                MessageType type = (MessageType)msg.ReadInt32();

                switch (type)
                {
                    case MessageType.RoomClosed:
                        ProcessRoomClosed(msg);
                        break;

                    case MessageType.RoomUpdate:
                        ProcessRoomUpdate(gameTime, msg);
                        break;

                    case MessageType.SubmitPartyReply:
                        ProcessSubmitPartyReply();
                        break;

                    case MessageType.RetirePartyAck:
                        ProcessRetirePartyAck();
                        break;

                    case MessageType.BattleSelectionChangeAck:
                        ProcessBattleSelectionChangeAck();
                        break;

                    case MessageType.ReadyStatusChangeAck:
                        ProcessReadyStatusChangeAck();
                        break;

                    case MessageType.StartBattleIndication:
                        ProcessStartBattleIndication(msg);
                        break;

                    case MessageType.BattleCommand:
                        ProcessBattleCommand(msg);
                        break;

                    case MessageType.BattleCommandAck:
                        ProcessBattleCommandAck();
                        break;

                    case MessageType.HostInSetupIndication:
                        ProcessHostInSetupIndication();
                        break;

                    case MessageType.StatsUpdate:
                        ProcessStatsUpdate(msg);
                        break;

                    case MessageType.PlayersLeftIndication:
                        ProcessPlayersLeftIndication(msg);
                        break;

                    case MessageType.Error:
                        ProcessError(msg);
                        break;
                }
            }
        }

        private void ProcessRoomClosed(NetMessage inc)
        {
            int roomId;
            Protocol.ReadRoomClosed(out roomId, inc);
            // The battle scene is told only while in Battle; the setup scene is told in every
            // state.
            if (state == ProtocolState.Battle)
            {
                battleScene.RoomClosedIndication();
            }
            setupScene.RoomClosedIndication();
        }

        private void ProcessError(NetMessage msg)
        {
            string error;
            Protocol.ReadErrorMessage(out error, msg);
            // Unlike ProcessRoomClosed, this checks the room's state rather than the protocol
            // state.
            if (room.State == RoomState.Battle)
            {
                battleScene.SessionClosedIndication();
            }
            setupScene.SessionClosedIndication();
        }

        private void ProcessSubmitPartyReply()
        {
            // Each ack only returns to WaitingRoomDataUpdate, so the next RoomUpdate raises
            // RoomDataUpdateIndication again.
            state = ProtocolState.WaitingRoomDataUpdate;
        }

        private void ProcessRetirePartyAck()
        {
            state = ProtocolState.WaitingRoomDataUpdate;
        }

        private void ProcessBattleSelectionChangeAck()
        {
            state = ProtocolState.WaitingRoomDataUpdate;
        }

        private void ProcessReadyStatusChangeAck()
        {
            state = ProtocolState.WaitingRoomDataUpdate;
        }

        private void ProcessBattleCommandAck()
        {
            battleScene.BattleCommandAckIndication();
        }

        private void ProcessStatsUpdate(NetMessage inc)
        {
            List<Ranking> rankings = new List<Ranking>();

            Protocol.ReadStatsUpdate(rankings, inc);
            // Rankings whose player is neither the host nor a current guest are ignored.
            foreach (Ranking ranking in rankings)
            {
                Player player = GetPlayerById(ranking.player.Id);
                if (player != null)
                {
                    player.Ranking = ranking;
                }
            }

            setupScene.RefreshPlayersWindow();
        }

        private void ProcessRoomUpdate(GameTime gameTime, NetMessage inc)
        {
            // Layout: battle options, host ready flag, guest count and guests, then six party
            // slots; the reads must follow the sender's write order exactly.
            setupScene.BattleOptions.Deserialize(inc);
            
            room.Host.Ready = inc.ReadBoolean();
            // The guest list is rebuilt from scratch, so a guest missing from this update drops
            // out of the room.
            room.Players = new List<Player>();

            int guestCount = inc.ReadInt32();
            for (int i = 0; i < guestCount && i < inc.Length; i++)
            {
                // This local hides the player field inside the loop only; the slot reads below
                // compare against the field, the local player.
                Player player = new Player();

                player.Id = inc.ReadUInt64();
                player.Username = inc.ReadString();
                // Set between the name and ready flag reads; this call takes nothing from the
                // message.
                Steam.SetSteamAvatar(player, ((Hartacon)Game).GraphicsDevice, base.Game);
                player.Ready = inc.ReadBoolean();

                room.Players.Add(player);
            }

            // Six slots are always read, each starting with a filled flag; an unfilled slot stays
            // a default PartyBattleInfo.
            PartyBattleInfo[] bothSides = new PartyBattleInfo[6];

            for (int side = 0; side < 6; side++)
            {
                PartyBattleInfo entry = new PartyBattleInfo();

                bool isFilled = inc.ReadBoolean();
                if (isFilled)
                {
                    entry.allianceId = inc.ReadInt32();

                    ulong playerId = inc.ReadUInt64();
                    string partyName = inc.ReadString();
                    int partyId = inc.ReadInt32();
                    // The local player's slot uses the party the game already holds instead of
                    // building one from the message.
                    if (playerId == player.Id)
                    {   // Local
                        entry.party = ((Hartacon)Game).GetParty(partyId);
                        entry.player = player;
                        entry.party.player = entry.player;

                        // Skips the character count and uses the local party's own count below, so
                        // the two must match or every later read falls out of step.
                        inc.ReadInt32();

                        for (int i = 0; i < entry.party.characters.Count; i++)
                        {
                            // Each character's data is read only to move past it; only its
                            // selectedForBattle flag is applied to the local character at the same
                            // index.
                            CharacterSavedata data = new CharacterSavedata();
                            data.Deserialize(inc);
                            entry.party.characters[i].selectedForBattle = inc.ReadBoolean();
                        }
                    }
                    else
                    {   // Remote
                        entry.player = GetPlayerById(playerId);

                        // The party's rng is seeded from the clock's milliseconds; its characters
                        // come from the message.
                        HTRandom rng = new HTRandom(DateTime.Now.Millisecond);
                        Party party = new Party(rng, setupScene.battleOptions.battleType, setupScene.Game);
                        party.id = partyId;
                        party.partyControl = PartyControl.Remote;
                        party.name = partyName;
                        party.player = entry.player;

                        int charactersCount = inc.ReadInt32();
                        // Per character: CharacterSavedata followed by a selectedForBattle flag,
                        // the same layout SendSubmitPartyRequest writes.
                        for (int i = 0; i < charactersCount && i < inc.Length; i++)
                        {
                            CharacterSavedata chsavedata = new CharacterSavedata();
                            chsavedata.Deserialize(inc);
                            Character ch = new Character(setupScene.Game, chsavedata);
                            ch.selectedForBattle = inc.ReadBoolean();
                            ch.Initialize();
                            party.AddCharacter(ch);
                        }

                        entry.party = party;
                    }
                }

                bothSides[side] = entry;
            }

            setupScene.RefreshPlayersWindow();
            setupScene.RefreshPartySlots(bothSides);
            setupScene.RefreshOptionsWindow();
            setupScene.RefreshMapWindow(gameTime);

            // Only the first update after a wait raises RoomDataUpdateIndication and enters Sync;
            // updates in any other state only refresh the windows.
            if (state == ProtocolState.WaitingRoomDataUpdate)
            {
                state = ProtocolState.Sync;
                setupScene.RoomDataUpdateIndication();
            }

            // Request rankings next
            List<ulong> ids = new List<ulong>();
            // Ids are taken from the guest list just rebuilt above.
            foreach (Player p in room.Players)
            {
                ids.Add(p.Id);
            }
            SendStatsRequest(ids);
        }

        private void ProcessStartBattleIndication(NetMessage inc)
        {
            setupScene.BattleOptions.Deserialize(inc);
            // The seed passed to StartPhaseBattle is read after the battle options.
            seed = inc.ReadInt32();

            battleScene = setupScene.StartPhaseBattle(seed);
            state = ProtocolState.Battle;
        }

        private void ProcessHostInSetupIndication()
        {
            setupScene.HostInSetupIndication();
            // Returns to Sync from any current state, Battle included.
            state = ProtocolState.Sync;
        }

        private void ProcessBattleCommand(NetMessage inc)
        {
            // Skips the int that sits where SendBattleCommand writes the room Id.
            inc.ReadInt32();
            ulong playerId = inc.ReadUInt64();

            // Commands carrying the local player's Id are dropped; only other players' actions
            // reach the battle scene.
            if (playerId != player.Id)
            {
                BattleAction action = new BattleAction();

                action.Deserialize(inc);

                battleScene.BattleCommandIndication(action);
            }
        }

        private void ProcessPlayersLeftIndication(NetMessage inc)
        {
            int playerCount = inc.ReadInt32();
            for (int i = 0; i < playerCount && i < inc.Length; i++)
            {
                ulong playerId = inc.ReadUInt64();
                // The host's RoomUpdate without the player comes first, so one no longer in the
                // room is named by its Id alone, which is all the battle matches its parties by.
                ghostPlayers.Add(GetPlayerById(playerId) ?? new Player { Id = playerId });
            }

            battleScene.PlayersLeftIndication(ghostPlayers);
            // Emptied once told, as the host's is once sent, so a later indication names only
            // the players it holds.
            ghostPlayers.Clear();
        }

        #region Client Messages

        /// <summary>
        /// Sends the whole party; the waiting state is set after sending, and SubmitPartyReply
        /// returns it to WaitingRoomDataUpdate.
        /// </summary>
        public void SendSubmitPartyRequest(Party party)
        {
            NetMessage msg = ((Hartacon)Game).session.NewMessage();

            msg.Write((int)MessageType.SubmitPartyRequest);
            msg.Write(room.Id);
            msg.Write(player.Id);
            msg.Write(party.id);
            msg.Write(party.name);

            // Per character: savedata then selectedForBattle, matching what ProcessRoomUpdate
            // reads for a remote slot.
            msg.Write(party.characters.Count);
            for (int i = 0; i < party.characters.Count; i++)
            {
                Character character = party.characters[i];
                CharacterSavedata data = new CharacterSavedata(character);
                data.Serialize(msg);
                msg.Write(character.selectedForBattle);
            }

            ((Hartacon)Game).session.SendMessage(msg);

            state = ProtocolState.WaitingSubmitPartyReply;
        }

        public void SendRetirePartyIndication(int index)
        {
            NetMessage msg = ((Hartacon)Game).session.NewMessage();

            msg.Write((int)MessageType.RetirePartyIndication);
            msg.Write(room.Id);
            msg.Write(player.Id);
            // The index is written as given, with no range check here.
            msg.Write(index);

            ((Hartacon)Game).session.SendMessage(msg);

            state = ProtocolState.WaitingRetirePartyAck;
        }

        public void SendBattleSelectionChange(int slotIndex, int characterIndex)
        {
            NetMessage msg = ((Hartacon)Game).session.NewMessage();

            msg.Write((int)MessageType.BattleSelectionChange);
            msg.Write(room.Id);
            msg.Write(player.Id);
            msg.Write(slotIndex);
            // Nothing local changes here; only the state moves to waiting for the ack.
            msg.Write(characterIndex);

            ((Hartacon)Game).session.SendMessage(msg);

            state = ProtocolState.WaitingBattleSelectionChangeAck;
        }

        private void SendReadyStatusChange(bool ready)
        {
            NetMessage msg = ((Hartacon)Game).session.NewMessage();

            msg.Write((int)MessageType.ReadyStatusChange);
            msg.Write(room.Id);
            msg.Write(player.Id);
            msg.Write(ready);

            ((Hartacon)Game).session.SendMessage(msg);

            state = ProtocolState.WaitingReadyStatusChangeAck;
        }

        /// <summary>
        /// Unlike the setup requests, this leaves the protocol state alone, and its ack goes
        /// straight to the battle scene.
        /// </summary>
        public void SendBattleCommand(BattleAction action)
        {
            NetMessage msg = ((Hartacon)Game).session.NewMessage();

            msg.Write((int)MessageType.BattleCommand);
            msg.Write(room.Id);
            msg.Write(player.Id);
            action.Serialize(msg);

            ((Hartacon)Game).session.SendMessage(msg);
        }

        private void SendStatsRequest(List<ulong> playerIds)
        {
            // Protocol builds the request on a fresh session message.
            NetMessage msg = Protocol.WriteStatsRequest(playerIds, ((Hartacon)Game).session.NewMessage());
            ((Hartacon)Game).session.SendMessage(msg);
        }

        public void SendLeaveRoom()
        {
            NetMessage write = Protocol.WriteLeaveRoom(room.Id, player.Id, ((Hartacon)Game).session.NewMessage());
            ((Hartacon)Game).session.SendMessage(write);
        }

        #endregion Client Messages

        public void ReadyStatusChange()
        {
            // The local flag flips before sending, so player.Ready already holds the new value
            // while waiting for ReadyStatusChangeAck.
            player.Ready = !player.Ready;
            SendReadyStatusChange(player.Ready);
        }

        /// <summary>
        /// Checks the host first, then the guests, and returns null for an unknown id, which
        /// callers must handle.
        /// </summary>
        private Player GetPlayerById(ulong playerId)
        {
            if (room.Host.Id == playerId)
            {
                return room.Host;
            }

            foreach (Player p in room.Players)
            {
                if (p.Id == playerId)
                {
                    return p;
                }
            }

            return null;
        }

        /// <summary>
        /// Clears Ready and moves to BackFromBattle so Update reads messages again.
        /// </summary>
        public void BackToRoom()
        {
            player.Ready = false;
            state = ProtocolState.BackFromBattle;
        }
    }
}
