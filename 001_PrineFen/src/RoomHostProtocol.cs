/*
 * Runs the host end of a multiplayer room over the game's session. Each Update pulls at most one
 * message and dispatches on its leading Int32 type. The handler applies the message to the Room,
 * the setup scene or the battle scene, then answers with a reply or ack and, for changes that
 * other players must see, a full room update. Players who leave move from room.Players to a ghost
 * list, so lookups by id still find them until SendPlayersLeftIndication clears it. StartBattle is
 * the only place here that stores the battle scene and sets RoomState.Battle, and BackToRoom
 * returns the room to setup.
 */
namespace PrineFen
{
    using BelveVik;
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Implements room protocol for host side.
    /// </summary>
    internal class RoomHostProtocol : RoomBaseProtocol
    {
        public Room room;
        /// <summary>
        /// Holds players who have left since the last SendPlayersLeftIndication. GetPlayerById
        /// searches this list after room.Players.
        /// </summary>
        private List<Player> ghostPlayers;

        /// <summary>
        /// Stays null until StartBattle. Battle notifications are gated on RoomState.Battle, which
        /// StartBattle sets in the same call.
        /// </summary>
        private SceneBattle battleScene;
        private SceneBattleSetupHost setupScene;
        /// <summary>
        /// The local player. SendBattleCommand writes this player's id into the commands it sends.
        /// </summary>
        private Player player;

        public RoomHostProtocol(Game game, SceneBattleSetupHost setupScene, Room room, Player player)
            : base(game)
        {
            this.setupScene = setupScene;
            this.room = room;
            this.player = player;
            this.ghostPlayers = new List<Player>();
            // The host starts not ready, and BackToRoom resets it the same way.
            room.Host.Ready = false;
        }

        public override void Update(GameTime gameTime)
        {
            // Only one message is taken per call, so a backlog drains at one message per frame.
            this.ReceiveMessages();
        }

        private void ReceiveMessages()
        {
            NetMessage message = ((Hartacon)this.Game).session.GetMessage();
            // Null or empty messages are skipped without reading a type.
            if ((message != null) && (message.Length > 0))
            {
                // Reply, ack, room-update and start-battle types fall through with no action; this
                // class sends those types itself. Handlers that change shared room data are
                // followed by SendRoomUpdate so clients get the new state.
                MessageType type = (MessageType)message.ReadInt32();
                switch (type)
                {
                    case MessageType.JoinRoomRequest:
                        this.ProcessJoinRequest(message);
                        this.SendRoomUpdate();
                        break;

                    case MessageType.LeaveRoom:
                        this.ProcessLeaveRoom(message);
                        this.SendRoomUpdate();
                        break;

                    // Stats updates only refresh the players window and send no room update, since
                    // SendRoomUpdate does not carry rankings.
                    case MessageType.BattleStatsUpdate:
                        this.ProcessStatsUpdate(message);
                        break;

                    case MessageType.ErrorMessage:
                        string msg;
                        // The error text is read off the message. Both scenes are then told the
                        // session closed, the battle scene only while a battle is running.
                        Protocol.ReadErrorMessage(out msg, message);
                        if (this.room.State == RoomState.Battle)
                        {
                            this.battleScene.SessionClosedIndication();
                        }

                        this.setupScene.SessionClosedIndication();
                        break;

                    case MessageType.JoinRoomReply:
                        break;

                    case MessageType.SubmitPartyRequest:
                        this.ProcessSubmitPartyRequest(message);
                        this.SendRoomUpdate();
                        break;

                    case MessageType.SubmitPartyReply:
                        break;

                    case MessageType.RetirePartyIndication:
                        this.ProcessRetirePartyIndication(message);
                        this.SendRoomUpdate();
                        break;

                    case MessageType.RetirePartyAck:
                        break;

                    case MessageType.BattleSelectionChangeIndication:
                        this.ProcessBattleSelectionChange(message);
                        this.SendRoomUpdate();
                        break;

                    case MessageType.BattleSelectionChangeAck:
                        break;

                    case MessageType.ReadyStatusChangeIndication:
                        this.ProcessReadyStatusChange(message);
                        this.SendRoomUpdate();
                        break;

                    case MessageType.ReadyStatusChangeAck:
                        break;

                    case MessageType.RoomUpdate:
                        break;

                    // Battle commands get no room update, because ProcessBattleCommand acks and
                    // relays them itself.
                    case MessageType.BattleCommand:
                        this.ProcessBattleCommand(message);
                        break;

                    case MessageType.BattleCommandAck:
                        break;

                    case MessageType.StartBattleIndication:
                        break;
                }
            }
        }

        private void ProcessJoinRequest(NetMessage inc)
        {
            ulong playerId = 0;
            string username = "";
            int roomId = 0;
            Protocol.ReadJoinRoomRequest(out roomId, out playerId, out username, inc);
            // The setup scene decides whether the room can take another player. Only after it
            // agrees is a Player created, given its avatar and added.
            bool success = this.setupScene.PlayerJoinRequest();
            if (success)
            {
                Player newPlayer = new Player();
                newPlayer.Id = playerId;
                newPlayer.Username = username;
                Steam.SetSteamAvatar(newPlayer, ((Hartacon)Game).GraphicsDevice, Game);
                this.room.Players.Add(newPlayer);
                this.setupScene.RefreshPlayersWindow();
            }

            // A reply is sent whether or not the join succeeded, and stats for the id are
            // requested even on refusal.
            this.SendJoinRoomReply(playerId, roomId, success);
            this.SendStatsRequest(playerId);
        }

        private void ProcessLeaveRoom(NetMessage inc)
        {
            // Skips the Int32 field that comes before the player id.
            inc.ReadInt32();
            ulong playerId = inc.ReadUInt64();
            Player p = this.GetPlayerById(playerId);
            // An unknown id reaches neither scene, but the dispatcher still sends a room update
            // afterwards.
            if (p == null)
            {
                return;
            }

            this.room.Players.Remove(p);
            // The player is kept as a ghost so that GetPlayerById, used for party owners and
            // rankings, still resolves the id until SendPlayersLeftIndication runs.
            this.ghostPlayers.Add(p);
            if (this.room.State == RoomState.Battle)
            {
                this.battleScene.PlayerLeftIndication(playerId);
            }

            this.setupScene.PlayerLeftIndication(playerId);
        }

        private void ProcessSubmitPartyRequest(NetMessage inc)
        {
            inc.ReadInt32();
            ulong playerId = inc.ReadUInt64();

            // The seed is the current millisecond, a value from 0 to 999.
            HTRandom random = new HTRandom(DateTime.Now.Millisecond);
            Party party = new Party(random, this.setupScene.battleOptions.battleType, ((SceneBattleSetupHost)this.setupScene).Game);
            party.partyControl = PartyControl.Remote;
            party.id = inc.ReadInt32();
            party.name = inc.ReadString();
            // Each character record is its savedata followed by its selectedForBattle flag, the
            // same order SendRoomUpdate writes. All characters are built before the owner check
            // below.
            int size = inc.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                CharacterSavedata data = new CharacterSavedata();
                data.Deserialize(inc);
                Character character = new Character(((SceneBattleSetupHost)this.setupScene).Game, data);
                character.selectedForBattle = inc.ReadBoolean();
                character.Initialize();
                party.AddCharacter(character);
            }

            party.player = this.GetPlayerById(playerId);
            // A party from an id that is neither present nor a ghost is refused and never reaches
            // the setup scene.
            if (party.player == null)
            {
                this.SendSubmitPartyReply(playerId, false);
                return;
            }

            bool accepted = this.setupScene.SubmitPartyRequest(party);
            this.SendSubmitPartyReply(playerId, accepted);
        }

        private void ProcessRetirePartyIndication(NetMessage inc)
        {
            inc.ReadInt32();
            ulong playerId = inc.ReadUInt64();
            int partyId = inc.ReadInt32();

            // Only the party id goes to the setup scene. The player id is used just to address the
            // ack.
            this.setupScene.RetirePartyIndication(partyId);

            this.SendRetirePartyAck(playerId);
        }

        private void ProcessBattleCommand(NetMessage inc)
        {
            // The layout matches ForwardBattleCommand: room id (skipped here), sender id, then the
            // action.
            inc.ReadInt32();
            ulong playerId = inc.ReadUInt64();
            BattleAction action = new BattleAction();
            action.Deserialize(inc);
            // The action is applied locally first, then acked, then relayed through the session
            // with the original sender's id instead of the host's.
            this.battleScene.BattleCommandIndication(action);
            this.SendBattleCommandAck(playerId);
            this.ForwardBattleCommand(playerId, action);
        }

        private void ProcessBattleSelectionChange(NetMessage inc)
        {
            inc.ReadInt32();
            ulong playerId = inc.ReadUInt64();
            int allianceId = inc.ReadInt32();
            int val = inc.ReadInt32();

            // The sender id serves only for the ack. The alliance id and value go straight to the
            // setup scene.
            this.setupScene.BattleSelectionChangeIndication(allianceId, val);

            this.SendBattleSelectionChangeAck(playerId);
        }

        private void ProcessReadyStatusChange(NetMessage inc)
        {
            inc.ReadInt32();
            ulong playerId = inc.ReadUInt64();
            bool ready = inc.ReadBoolean();

            // An unknown id still gets an ack, but no ready flag changes.
            Player p = this.GetPlayerById(playerId);
            if (p != null)
            {
                p.Ready = ready;
                this.setupScene.RefreshPlayersWindow();
            }
            this.SendReadyStatusChangeAck(playerId);
        }

        private void ProcessStatsUpdate(NetMessage inc)
        {
            List<Ranking> playerRankings = new List<Ranking>();
            Protocol.ReadStatsUpdate(playerRankings, inc);
            foreach (Ranking ranking in playerRankings)
            {
                // Rankings for ids that are neither present nor ghosts are dropped.
                Player player = this.GetPlayerById(ranking.player.Id);
                if (player != null)
                {
                    player.Ranking = ranking;
                }
            }

            this.setupScene.RefreshPlayersWindow();
        }

        public void StartBattle(SceneBattle battleScene, int seed)
        {
            // The scene is stored before the state becomes Battle, so handlers that check
            // RoomState.Battle find it set. The seed travels to clients together with the battle
            // options.
            this.battleScene = battleScene;
            this.room.State = RoomState.Battle;
            this.SendStartBattleIndication(seed);
        }

        /// <summary>
        /// The room update carries room.Host.Ready, so a change to the host's flag reaches clients
        /// through this call.
        /// </summary>
        public void ReadyStatusChange()
        {
            this.SendRoomUpdate();
        }

        private void SendJoinRoomReply(ulong playerId, int roomId, bool accepted)
        {
            NetMessage message = Protocol.WriteJoinRoomReply(roomId, playerId, accepted, ((Hartacon)this.Game).session.NewMessage());
            ((Hartacon)this.Game).session.SendMessage(message);
        }

        private void SendLeaveRoom()
        {
            NetMessage message = Protocol.WriteLeaveRoom(this.room.Id, this.room.Host.Id, ((Hartacon)this.Game).session.NewMessage());
            ((Hartacon)this.Game).session.SendMessage(message);
        }

        public void SendBattleResults(int type, List<List<ulong>> alliances, List<int> results)
        {
            NetMessage message = Protocol.WriteBattleResults(type, alliances, results, ((Hartacon)this.Game).session.NewMessage());
            ((Hartacon)this.Game).session.SendMessage(message);
        }

        /// <summary>
        /// Requests stats for the joining player only. Incoming BattleStatsUpdate messages are
        /// handled by ProcessStatsUpdate.
        /// </summary>
        private void SendStatsRequest(ulong joiningPlayerId)
        {
            List<ulong> playerIds = new List<ulong>();
            playerIds.Add(joiningPlayerId);
            NetMessage message = Protocol.WriteStatsRequest(playerIds, ((Hartacon)this.Game).session.NewMessage());
            ((Hartacon)this.Game).session.SendMessage(message);
        }

        private void SendSubmitPartyReply(ulong playerId, bool accepted)
        {
            NetMessage message = ((Hartacon)this.Game).session.NewMessage();
            message.Write((int)MessageType.SubmitPartyReply);
            message.Write(playerId);
            message.Write(accepted);
            ((Hartacon)this.Game).session.SendMessage(message);
        }

        private void SendRetirePartyAck(ulong playerId)
        {
            NetMessage message = ((Hartacon)this.Game).session.NewMessage();
            message.Write((int)MessageType.RetirePartyAck);
            message.Write(playerId);
            ((Hartacon)this.Game).session.SendMessage(message);
        }

        private void SendBattleSelectionChangeAck(ulong playerId)
        {
            NetMessage message = ((Hartacon)this.Game).session.NewMessage();
            message.Write((int)MessageType.BattleSelectionChangeAck);
            message.Write(playerId);
            ((Hartacon)this.Game).session.SendMessage(message);
        }

        private void SendBattleCommandAck(ulong playerId)
        {
            NetMessage message = ((Hartacon)this.Game).session.NewMessage();
            message.Write((int)MessageType.BattleCommandAck);
            message.Write(playerId);
            ((Hartacon)this.Game).session.SendMessage(message);
        }

        private void SendReadyStatusChangeAck(ulong playerId)
        {
            NetMessage message = ((Hartacon)this.Game).session.NewMessage();
            message.Write((int)MessageType.ReadyStatusChangeAck);
            message.Write(playerId);
            ((Hartacon)this.Game).session.SendMessage(message);
        }

        /// <summary>
        /// Sends the full room snapshot: battle options, the host's ready flag, then the player
        /// count followed by each player's id, username and ready flag.
        /// </summary>
        public void SendRoomUpdate()
        {
            NetMessage message = ((Hartacon)this.Game).session.NewMessage();
            message.Write((int)MessageType.RoomUpdate);
            this.setupScene.BattleOptions.Serialize(message);
            message.Write(this.room.Host.Ready);
            message.Write(this.room.Players.Count);
            for (int i = 0; i < this.room.Players.Count; i++)
            {
                message.Write(this.room.Players[i].Id);
                message.Write(this.room.Players[i].Username);
                message.Write(this.room.Players[i].Ready);
            }

            // Exactly six slot records follow, so partySlots needs at least six entries. Each
            // record starts with a presence flag. An occupied slot then adds alliance id, owner
            // id, party name, party id, character count and the character records. Its party must
            // have a non-null player, because p.player.Id is read.
            for (int i = 0; i < 6; i++)
            {
                message.Write(this.setupScene.partySlots[i].party != null);
                if (this.setupScene.partySlots[i].party != null)
                {
                    message.Write(this.setupScene.partySlots[i].allianceId);
                    Party p = this.setupScene.partySlots[i].party;
                    message.Write(p.player.Id);
                    message.Write(p.name);
                    message.Write(p.id);
                    message.Write(p.characters.Count);
                    for (int j = 0; j < p.characters.Count; j++)
                    {
                        Character character = p.characters[j];
                        CharacterSavedata data = new CharacterSavedata(character);
                        data.Serialize(message);
                        message.Write(character.selectedForBattle);
                    }
                }
            }

            ((Hartacon)this.Game).session.SendMessage(message);
        }

        private void SendStartBattleIndication(int seed)
        {
            NetMessage message = ((Hartacon)this.Game).session.NewMessage();
            message.Write((int)MessageType.StartBattleIndication);
            this.setupScene.BattleOptions.Serialize(message);
            message.Write(seed);
            ((Hartacon)this.Game).session.SendMessage(message);
        }

        /// <summary>
        /// Used for the host's own actions, so it carries this.player.Id. ForwardBattleCommand
        /// writes the same layout with the remote sender's id.
        /// </summary>
        public void SendBattleCommand(BattleAction action)
        {
            NetMessage message = ((Hartacon)this.Game).session.NewMessage();
            message.Write((int)MessageType.BattleCommand);
            message.Write(this.room.Id);
            message.Write(this.player.Id);
            action.Serialize(message);
            ((Hartacon)this.Game).session.SendMessage(message);
        }

        private void ForwardBattleCommand(ulong playerId, BattleAction action)
        {
            NetMessage message = ((Hartacon)this.Game).session.NewMessage();
            message.Write((int)MessageType.BattleCommand);
            message.Write(this.room.Id);
            message.Write(playerId);
            action.Serialize(message);
            ((Hartacon)this.Game).session.SendMessage(message);
        }

        /// <summary>
        /// Sends the id of every ghost player and then clears the list, so after this call
        /// GetPlayerById no longer finds them.
        /// </summary>
        public void SendPlayersLeftIndication()
        {
            NetMessage message = ((Hartacon)this.Game).session.NewMessage();
            message.Write((int)MessageType.PlayersLeftIndication);
            message.Write(this.ghostPlayers.Count);
            foreach (Player p in this.ghostPlayers)
            {
                message.Write(p.Id);
            }

            ((Hartacon)this.Game).session.SendMessage(message);

            this.ghostPlayers.Clear();
        }

        private void SendHostInSetupIndication()
        {
            NetMessage message = ((Hartacon)this.Game).session.NewMessage();
            message.Write((int)MessageType.HostInSetupIndication);
            ((Hartacon)this.Game).session.SendMessage(message);
        }

        /// <summary>
        /// Present players are searched first, then ghosts, and null comes back when neither holds
        /// the id. If an id is in both lists, the present player is returned.
        /// </summary>
        public Player GetPlayerById(ulong playerId)
        {
            foreach (Player i in this.room.Players)
            {
                if (i.Id == playerId)
                {
                    return i;
                }
            }

            foreach (Player j in this.ghostPlayers)
            {
                if (j.Id == playerId)
                {
                    return j;
                }
            }

            return null;
        }

        /// <summary>
        /// Every ready flag is cleared and the state returns to PreBattleSetup before clients are
        /// told, so the room update that follows carries the reset flags. battleScene stays
        /// assigned but is no longer reached, since the state is no longer Battle.
        /// </summary>
        public void BackToRoom()
        {
            this.room.Host.Ready = false;
            foreach (Player p in this.room.Players)
            {
                p.Ready = false;
            }

            this.room.State = RoomState.PreBattleSetup;
            this.SendHostInSetupIndication();
            this.setupScene.RefreshPlayersWindow();
            this.SendRoomUpdate();
        }

        /// <summary>
        /// Sends LeaveRoom under the host's id and changes nothing locally.
        /// </summary>
        public void CloseRoom()
        {
            this.SendLeaveRoom();
        }
    }
}
