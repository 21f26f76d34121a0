/*
 * Runs the multiplayer screen as a phase machine: connect and login, the lobby menu, hosting or
 * joining a room, and paged rankings. Each SceneUpdate counts waitCount down, enables or disables
 * Join Room, reapplies avatars when the global flag is set, runs the current phase's input
 * handler, and then polls one server message. Requests go out when a phase starts. Their replies
 * only advance the scene while the phase still matches, so replies that arrive after a B cancel
 * are dropped. Hosting and joining open battle setup scenes and change phase again only on a
 * server message, a new phase start, or BackFromRoom. The players, rooms and rankings lists are
 * filled by message handling and shown by the windows.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BelveVik;
using ValsaRel;

namespace PrineFen
{
	class SceneChannel : SceneBase
	{
		/// <summary>
		/// The Exit phase is entered only from a failed login. Hosting and InRoom have no update
		/// handler.
		/// </summary>
		enum Phase
		{
			Connect = 0,
			Lobby = 1,
			TypeSelection = 2,
			CreatingRoom = 3,
			RoomSelect = 4,
			JoiningRoom = 5,
			Hosting = 6,
			InRoom = 7,
			Rankings = 8,
			MyStats = 9,
			Exit = 10,
		}

		/// <summary>
		/// Shared by Rankings and MyStats: Waiting while a request is outstanding, Ready once the
		/// reply is shown.
		/// </summary>
		enum SubPhase
		{
			Waiting = 0,
			Ready = 1
		}

		Phase phase = Phase.Connect;
		SubPhase subPhase = SubPhase.Waiting;

		WindowPartyTypeSelect typeSelectionWindow;
		WindowRooms roomsWindow;
		WindowLobby lobbyWindow;
		WindowCommand lobbyCommandWindow;
		WindowMessage messageWindow;
		WindowRankings rankingsWindow;

		Room room;
		List<Room> rooms;
		List<Player> players;
		List<Ranking> rankings;

		/// <summary>
		/// Milliseconds left before Connect or Exit acts. SceneUpdate clamps the countdown at 0, so
		/// the exact "== 0" checks can succeed.
		/// </summary>
		double waitCount = 0;
		/// <summary>
		/// Index of the first ranking requested, always a multiple of 10 worked out from the
		/// current page.
		/// </summary>
		int rankingsOffset = 0;

		public SceneChannel(Game game)
			: base(game)
		{
			title = "Multiplayer";
			players = new List<Player>();
			rooms = new List<Room>();
			// The room being hosted or joined. Its Id, Type, Host and Players are filled in as
			// phases progress, and StartPhaseLobby resets it.
			room = new Room();
			rankings = new List<Ranking>();
		}

		public override void Initialize()
		{
			base.Initialize();

			// The chosen GameMode is stored as an int in room.Type, and the setup scenes cast it
			// back.
			typeSelectionWindow = new WindowPartyTypeSelect(Game, 0, 0, new List<GameMode>() { GameMode.Single, GameMode.Double, GameMode.Triple });
			typeSelectionWindow.Initialize();
			typeSelectionWindow.Z = OverOverlayZ;
			typeSelectionWindow.LoadMidButton(Command.B, b);
			typeSelectionWindow.Visible = false;
			typeSelectionWindow.Center();
			Windows.Add(typeSelectionWindow);

			// Item order matters: "Join Room" is index 1, which RefreshLobbyCommandWindow toggles,
			// and "Leave Lobby" is index 3, which B jumps to.
			List<string> lobbyCommandList = new List<string>() { "Host Room", "Join Room", "Top Players", "Leave Lobby" };
			lobbyCommandWindow = new WindowCommand(Game, 120, 132, 192, lobbyCommandList.Count * 24, 192, 24, 1, lobbyCommandList.Count, lobbyCommandList, false);
			lobbyCommandWindow.Initialize();
			lobbyCommandWindow.Visible = false;
			Windows.Add(lobbyCommandWindow);

			lobbyWindow = new WindowLobby(Game, 372, 132);
			lobbyWindow.Initialize();
			lobbyWindow.Visible = false;
			Windows.Add(lobbyWindow);

			roomsWindow = new WindowRooms(Game, 796, 132);
			roomsWindow.Initialize();
			roomsWindow.LoadSideButtonsBumpers();
			roomsWindow.Visible = false;
			Windows.Add(roomsWindow);

			rankingsWindow = new WindowRankings(Game, 372, 132);
			rankingsWindow.Initialize();
			rankingsWindow.LoadSideButtonsBumpers();
			rankingsWindow.Visible = false;
			Windows.Add(rankingsWindow);

			messageWindow = new WindowMessage(Game, 0, 0, 300, 30, new List<string>() { "" });
			messageWindow.Initialize();
			messageWindow.Center();
			messageWindow.Z = OverOverlayZ;
			Windows.Add(messageWindow);

			((Hartacon)Game).RefreshCampaigns();

			// An already joined session goes straight to the lobby; otherwise the Connect phase
			// opens the login scene after a short wait.
			if (((Hartacon)Game).session.state == SessionState.Joined)
			{
				StartPhaseLobby();
			}
			else
			{
				StartPhaseConnect();
			}
		}

		void CheckServerMessage()
		{
			NetMessage nm = ((Hartacon)Game).session.GetMessage();
			// At most one message is read per update, and a null or empty one is ignored. The
			// leading Int32 picks the message type, and the matching Protocol reader consumes the
			// rest.
			if (nm != null && nm.Length > 0)
			{
				MessageType messageType = (MessageType)nm.ReadInt32();
				switch (messageType)
				{
					case MessageType.LOBBY_UPDATE:
						// The lists are refilled, each player and room host gets an avatar, and
						// the windows get the lists. A stats request for every listed player and
						// host then follows, so their rankings arrive as a STATS_UPDATE.
						Protocol.ReadLobbyUpdate(players, rooms, nm);
						foreach (Player player in players)
						{
							Steam.SetSteamAvatar(player, GraphicsDevice, Game);
						}
						foreach (Room lobbyRoom in rooms)
						{
							Steam.SetSteamAvatar(lobbyRoom.Host, GraphicsDevice, Game);
						}
						lobbyWindow.Players = players;
						roomsWindow.Rooms = rooms;

						List<ulong> playerIds = new List<ulong>();
						foreach (Player player in players)
						{
							playerIds.Add(player.Id);
						}
						foreach (Room lobbyRoom in rooms)
						{
							playerIds.Add(lobbyRoom.Host.Id);
						}
						NetMessage sm = Protocol.WriteStatsRequest(playerIds, ((Hartacon)Game).session.NewMessage());
						((Hartacon)Game).session.SendMessage(sm);
						break;

					case MessageType.STATS_UPDATE:
						List<Ranking> statsRankings = new List<Ranking>();
						Protocol.ReadStatsUpdate(statsRankings, nm);
						// Each returned ranking is copied onto the local player and onto every
						// lobby player and room host with the same Id. A host who is also in the
						// players list gets it twice.
						foreach (Ranking ranking in statsRankings)
						{
							if (((Hartacon)Game).player.Id == ranking.player.Id)
							{
								((Hartacon)Game).player.Ranking = ranking;
							}
							foreach (Player player in players)
							{
								if (player.Id == ranking.player.Id)
								{
									player.Ranking = ranking;
								}
							}
							foreach (Room lobbyRoom in rooms)
							{
								if (lobbyRoom.Host.Id == ranking.player.Id)
								{
									lobbyRoom.Host.Ranking = ranking;
								}
							}
						}
						lobbyWindow.Refresh();
						break;

					case MessageType.ROOM_OPEN:
						// Ignored unless still creating a room, so a reply that comes after
						// cancelling with B opens no setup scene.
						if (phase == Phase.CreatingRoom)
						{
							int newRoomId;
							Protocol.ReadCreateRoomReply(out newRoomId, nm);
							room.Id = newRoomId;
							StartPhaseHosting();
						}
						break;

					case MessageType.ROOM_JOIN:
						if (phase == Phase.JoiningRoom)
						{
							bool join;
							// A refusal returns to the lobby. Either way the "Waiting for host..."
							// window and its overlay are removed.
							Protocol.ReadJoinRoomReply(out join, nm);
							if (join)
							{
								StartPhaseInRoom();
							}
							else
							{
								StartPhaseLobby();
							}
							HideMessageWindow();
						}
						break;

					case MessageType.ROOM_CLOSE:
						// Only a player inside a room reacts to a close, and only when the id is
						// that player's own room.
						if (phase == Phase.InRoom)
						{
							int roomId;
							Protocol.ReadRoomClosed(out roomId, nm);
							if (room.Id == roomId)
							{
								StartPhaseLobby();
							}
						}
						break;

					case MessageType.ROOM_JOIN_REQUEST:
						if (phase == Phase.Hosting)
						{
							int requestRoomId;
							ulong requestPlayerId;
							string requestUsername;
							Protocol.ReadJoinRoomRequest(out requestRoomId, out requestPlayerId, out requestUsername, nm);
							// A join request is accepted only when it names the room being hosted;
							// any other room id gets a refusal addressed to the requester.
							if (room.Id == requestRoomId)
							{
								NetMessage replyYes = Protocol.WriteJoinRoomReply(room.Id, requestPlayerId, true, ((Hartacon)Game).session.NewMessage());
								((Hartacon)Game).session.SendMessage(replyYes);
							}
							else
							{
								NetMessage replyNo = Protocol.WriteJoinRoomReply(room.Id, requestPlayerId, false, ((Hartacon)Game).session.NewMessage());
								((Hartacon)Game).session.SendMessage(replyNo);
							}
						}
						break;

					case MessageType.ROOM_LEAVE:
						int leavingRoomId;
						ulong leavingPlayerId;
						Protocol.ReadLeaveRoom(out leavingRoomId, out leavingPlayerId, nm);
						if (room.Id == leavingRoomId)
						{
							//leaving the room, not necessary for the moment
						}
						break;

					case MessageType.RANKINGS_UPDATE:
						int rankingPage;
						int rankingNumPages = 0;
						// A reply that arrives after the player has left the Rankings phase is
						// dropped.
						if (phase != Phase.Rankings)
							break;
						// Replaces the rankings list with the returned page. The page and page
						// count feed the LB/RB offset math below.
						Protocol.ReadRankingsUpdate(rankings, out rankingPage, out rankingNumPages, nm);
						foreach (Ranking ranking in rankings)
						{
							Steam.SetSteamAvatar(ranking.player, GraphicsDevice, Game);
						}
						rankingsWindow.page = rankingPage;
						rankingsWindow.numPages = rankingNumPages;
						rankingsWindow.Rankings = rankings;
						HideMessageWindow();
						StartSubPhaseRankingsReady();
						break;

					case MessageType.ERROR:
						// Outside Connect, any error hides the message and lobby windows and
						// restarts connection. During Connect, errors are ignored.
						if (phase != Phase.Connect)
						{
							String s;
							Protocol.ReadErrorMessage(out s, nm);
							HideMessageWindow();
							lobbyCommandWindow.Hide();
							lobbyWindow.Hide();
							roomsWindow.Hide();
							StartPhaseConnect();
						}
						break;

					default:
						break;
				}
			}
		}

		public override void SceneUpdate(GameTime gameTime)
		{
			base.SceneUpdate(gameTime);

			// Update the wait count
			float delta = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			waitCount = Math.Max(0, waitCount - delta);

			RefreshLobbyCommandWindow();

			// Avatar check
			if (Program.newAvatarAvailable)
			{
				Program.newAvatarAvailable = false;
				foreach (Player player in players)
				{
					Steam.SetSteamAvatar(player, GraphicsDevice, Game);
				}
				foreach (Room lobbyRoom in rooms)
				{
					Steam.SetSteamAvatar(lobbyRoom.Host, GraphicsDevice, Game);
				}
				foreach (Ranking ranking in rankings)
				{
					Steam.SetSteamAvatar(ranking.player, GraphicsDevice, Game);
				}
			}

			// Hosting and InRoom have no update here, so those phases only change on a server
			// message or a return from a setup scene.
			switch (phase)
			{
				case Phase.Connect:
					UpdatePhaseConnect();
					break;
				case Phase.Lobby:
					UpdatePhaseLobby();
					break;
				case Phase.TypeSelection:
					UpdatePhaseTypeSelection();
					break;
				case Phase.CreatingRoom:
					UpdatePhaseCreatingRoom();
					break;
				case Phase.RoomSelect:
					UpdatePhaseRoomSelect();
					break;
				case Phase.JoiningRoom:
					UpdatePhaseJoiningRoom();
					break;
				case Phase.Rankings:
					UpdatePhaseRankings();
					break;
				case Phase.MyStats:
					UpdatePhaseMyStats();
					break;
				case Phase.Exit:
					UpdatePhaseExit();
					break;
			}

			// Polling comes after input handling, so a request sent by input this frame can have
			// its reply handled in the same update if one is available.
			CheckServerMessage();
		}

		void RefreshLobbyCommandWindow()
		{
			// Join Room can be chosen only while at least one room is listed.
			if (rooms.Count > 0)
			{
				lobbyCommandWindow.EnableItem(1);
			}
			else
			{
				lobbyCommandWindow.DisableItem(1);
			}
		}

		void StartPhaseConnect()
		{
			phase = Phase.Connect;
			ShowMessageWindow(new List<string>() { "Connecting..." });
			// 250 ms before UpdatePhaseConnect opens the login scene.
			waitCount = 250;
		}

		void UpdatePhaseConnect()
		{
			if (waitCount == 0)
			{
				// The login scene is given this scene so it can report back through LoginResult.
				SceneSteamLogin sceneSteamLogin = new SceneSteamLogin(Game, this);
				((Hartacon)Game).OpenScene(this, sceneSteamLogin);
			}
		}

		public override void LoginResult(bool result)
		{
			// Success hides "Connecting..." and enters the lobby; failure goes to the Exit phase,
			// which saves before leaving.
			if (result)
			{
				HideMessageWindow();
				StartPhaseLobby();
			}
			else
			{
				StartPhaseExit();
			}
		}

		/// <summary>
		/// The common landing point for cancels, refusals, closes and BackFromRoom. Each call sends
		/// enter-lobby again, shows the three lobby windows, clears the command help and resets
		/// room.
		/// </summary>
		void StartPhaseLobby()
		{
			phase = Phase.Lobby;
			NetMessage em = Protocol.WriteEnterLobby(((Hartacon)Game).session.NewMessage());
			((Hartacon)Game).session.SendMessage(em);
			lobbyCommandWindow.Show();
			lobbyCommandWindow.Active = true;
			roomsWindow.Show();
			lobbyWindow.Show();
			ResetCommandHelp();
			room.Reset();
		}

		void UpdatePhaseLobby()
		{
			if (Input.Trigger(Command.A) || lobbyCommandWindow.SelectionClick || this.Click(Command.A))
			{
				if (lobbyCommandWindow.CurrentItemEnabled)
				{
					switch (lobbyCommandWindow.Command)
					{
						case "Host Room":
							lobbyCommandWindow.Active = false;
							StartPhaseTypeSelection();
							break;

						case "Join Room":
							lobbyCommandWindow.Active = false;
							StartPhaseRoomSelect();
							break;

						case "Top Players":
							lobbyCommandWindow.Active = false;
							lobbyWindow.Hide();
							roomsWindow.Hide();
							StartPhaseRankings();
							break;

						case "My Stats":
							lobbyCommandWindow.Active = false;
							StartPhaseMyStats();
							break;

						case "Leave Lobby":
							LeaveLobby();
							this.Exit();
							break;

						default:
							break;
					}
				}
			}
			else if (Input.Trigger(Command.B) || this.Click(Command.B))
			{
				// The first B moves the cursor to "Leave Lobby"; a second B there leaves the lobby
				// and exits the scene.
				if (lobbyCommandWindow.Index != 3)
				{
					lobbyCommandWindow.Index = 3;
				}
				else
				{
					LeaveLobby();
					this.Exit();
				}
			}
		}

		void LeaveLobby()
		{
			NetMessage em = Protocol.WriteLeaveLobby(((Hartacon)Game).session.NewMessage());
			((Hartacon)Game).session.SendMessage(em);
		}

		void StartPhaseTypeSelection()
		{
			phase = Phase.TypeSelection;
			ResetCommandHelp();
			typeSelectionWindow.Show();
			typeSelectionWindow.Active = true;
			this.Overlay(OverlayZ);
		}

		void UpdatePhaseTypeSelection()
		{
			if (Input.Trigger(Command.B) || this.Click(Command.B))
			{
				typeSelectionWindow.Hide();
				typeSelectionWindow.Active = false;
				HideOverlay();
				StartPhaseLobby();
			}
			else if (Input.Trigger(Command.A) || typeSelectionWindow.SelectionClick || this.Click(Command.A))
			{
				if (typeSelectionWindow.CurrentItemEnabled)
				{
					typeSelectionWindow.Active = false;
					typeSelectionWindow.Hide();
					HideOverlay();
					room.Type = (int)typeSelectionWindow.GameMode;
					StartPhaseCreatingRoom();
				}
			}
		}

		void StartPhaseRoomSelect()
		{
			roomsWindow.Active = true;
			// The cursor returns to the first room every time room selection starts.
			roomsWindow.Index = 0;
			phase = Phase.RoomSelect;
		}

		void UpdatePhaseRoomSelect()
		{
			if (Input.Trigger(Command.B) || this.Click(Command.B))
			{
				roomsWindow.Active = false;
				StartPhaseLobby();
			}
			else if (Input.Trigger(Command.A) || roomsWindow.SelectionClick || this.Click(Command.A))
			{
				// Null when no room is highlighted, in which case A does nothing.
				if (roomsWindow.Room != null)
				{
					room = roomsWindow.Room;
					StartPhaseJoiningRoom();
				}
			}
		}

		void StartPhaseJoiningRoom()
		{
			roomsWindow.Active = false;
			// Sends the room id with this player's id and username. The ROOM_JOIN reply is only
			// acted on while the phase is JoiningRoom.
			NetMessage em = Protocol.WriteJoinRoomRequest(room.Id, ((Hartacon)Game).player.Id, ((Hartacon)Game).player.Username, ((Hartacon)Game).session.NewMessage());
			((Hartacon)Game).session.SendMessage(em);
			phase = Phase.JoiningRoom;
			ClearCommandHelp();
			CommandHelpListAdd(new CommandHelp(b, "Quit", Command.B));
			ShowMessageWindow(new List<string>() { "Waiting for host..." });
		}

		void UpdatePhaseJoiningRoom()
		{
			if (Input.Trigger(Command.B) || this.Click(Command.B))
			{
				// Cancelling sends a leave for the requested room and returns to the lobby without
				// waiting for the host's answer.
				NetMessage em = Protocol.WriteLeaveRoom(room.Id, ((Hartacon)Game).player.Id, ((Hartacon)Game).session.NewMessage());
				((Hartacon)Game).session.SendMessage(em);
				HideMessageWindow();
				StartPhaseLobby();
			}
		}

		void StartPhaseCreatingRoom()
		{
			NetMessage em = Protocol.WriteCreateRoomRequest(room.Type, ((Hartacon)Game).session.NewMessage());
			((Hartacon)Game).session.SendMessage(em);
			phase = Phase.CreatingRoom;
			ClearCommandHelp();
			CommandHelpListAdd(new CommandHelp(b, "Quit", Command.B));
		}

		void UpdatePhaseCreatingRoom()
		{
			if (Input.Trigger(Command.B) || this.Click(Command.B))
			{
				// No room id has been received while creating, so -1 is sent in the leave message.
				NetMessage em = Protocol.WriteLeaveRoom(-1, ((Hartacon)Game).player.Id, ((Hartacon)Game).session.NewMessage());
				((Hartacon)Game).session.SendMessage(em);
				StartPhaseLobby();
			}
		}

		void StartPhaseHosting()
		{
			phase = Phase.Hosting;
			// This player becomes host and the player list is emptied before the host setup scene
			// opens with this scene and the room.
			room.Host = ((Hartacon)Game).player;
			room.Players.Clear();
			SceneBattleSetupHost sceneSetup = new SceneBattleSetupHost(Game, this, (GameMode)room.Type, room);
			((Hartacon)Game).OpenScene(this, sceneSetup);
		}

		void StartPhaseInRoom()
		{
			phase = Phase.InRoom;
			// The room's players are cleared before the client setup scene opens with the room and
			// this player.
			room.Players.Clear();
			SceneBattleSetupClient sceneSetup = new SceneBattleSetupClient(Game, this, (GameMode)room.Type, room, ((Hartacon)Game).player);
			((Hartacon)Game).OpenScene(this, sceneSetup);
		}

		void StartPhaseRankings()
		{
			phase = Phase.Rankings;
			StartSubPhaseRankingsWaiting();
		}

		void UpdatePhaseRankings()
		{
			switch (subPhase)
			{
				case SubPhase.Waiting:
					UpdateSubPhaseRankingsWaiting();
					break;
				case SubPhase.Ready:
					UpdateSubPhaseRankingsReady();
					break;
			}
		}

		void StartSubPhaseRankingsWaiting()
		{
			subPhase = SubPhase.Waiting;
			// Requests the page starting at rankingsOffset. "Waiting for server..." stays up until
			// RANKINGS_UPDATE arrives or B returns to the lobby.
			NetMessage em = Protocol.WriteRankingsRequest(rankingsOffset, ((Hartacon)Game).session.NewMessage());
			((Hartacon)Game).session.SendMessage(em);
			ClearCommandHelp();
			CommandHelpListAdd(new CommandHelp(b, "Quit", Command.B));
			ShowMessageWindow(new List<string>() { "Waiting for server..." });
		}

		void UpdateSubPhaseRankingsWaiting()
		{
			if (Input.Trigger(Command.B) || this.Click(Command.B))
			{
				HideMessageWindow();
				StartPhaseLobby();
			}
		}

		void StartSubPhaseRankingsReady()
		{
			subPhase = SubPhase.Ready;
			rankingsWindow.Show();
			rankingsWindow.Active = true;
			ClearCommandHelp();
			CommandHelpListAdd(new CommandHelp(b, "Back", Command.B));
		}

		void UpdateSubPhaseRankingsReady()
		{
			if (Input.Trigger(Command.B) || this.Click(Command.B))
			{
				rankingsWindow.Hide();
				StartPhaseLobby();
			}
			else if (Input.Trigger(Command.LB) || this.Click(Command.LB))
			{
				// Offset of the previous page, floored at 0. Example: on page 2 it is 10 × (2 − 1)
				// = 10; on page 0 it is max(0, −10) = 0, so the first page is requested again.
				rankingsOffset = Math.Max(0, 10 * (rankingsWindow.page - 1));
				rankingsWindow.Active = false;
				StartSubPhaseRankingsWaiting();
			}
			else if (Input.Trigger(Command.RB) || this.Click(Command.RB))
			{
				// Offset of the next page, capped at the last page. Example: page 2 of 5 gives
				// min(40, 30) = 30; on page 4 of 5, min(40, 50) = 40 requests the same page again.
				rankingsOffset = Math.Min(10 * (rankingsWindow.numPages - 1), 10 * (rankingsWindow.page + 1));
				rankingsWindow.Active = false;
				StartSubPhaseRankingsWaiting();
			}
		}

		void StartPhaseMyStats()
		{
			phase = Phase.MyStats;
			StartSubPhaseMyStatsWaiting();
		}

		void UpdatePhaseMyStats()
		{
			switch (subPhase)
			{
				case SubPhase.Waiting:
					UpdateSubPhaseMyStatsWaiting();
					break;
				case SubPhase.Ready:
					UpdateSubPhaseMyStatsReady();
					break;
			}
		}

		void StartSubPhaseMyStatsWaiting()
		{
			subPhase = SubPhase.Waiting;
			// Asks for stats of the local player only. The reply comes back as a STATS_UPDATE and
			// sets the local player's Ranking.
			NetMessage em = Protocol.WriteStatsRequest(new List<ulong>() { ((Hartacon)Game).player.Id }, ((Hartacon)Game).session.NewMessage());
			((Hartacon)Game).session.SendMessage(em);
			ClearCommandHelp();
			CommandHelpListAdd(new CommandHelp(b, "Quit", Command.B));
			ShowMessageWindow(new List<string>() { "Waiting for host..." });
		}

		void UpdateSubPhaseMyStatsWaiting()
		{
			if (Input.Trigger(Command.B) || this.Click(Command.B))
			{
				HideMessageWindow();
				StartPhaseLobby();
			}
		}

		void StartSubPhaseMyStatsReady()
		{
			subPhase = SubPhase.Ready;
		}

		void UpdateSubPhaseMyStatsReady()
		{
			if (Input.Trigger(Command.B) || this.Click(Command.B))
			{
				StartPhaseLobby();
			}
		}

		void StartPhaseExit()
		{
			// Campaigns are saved and a save is requested first. The 1000 ms wait keeps
			// "Exiting..." on screen before UpdatePhaseExit calls Exit.
			ShowMessageWindow(new List<string>() { "Exiting..." });
			((Hartacon)Game).SaveCampaigns();
			((Hartacon)Game).RequestSave();
			phase = Phase.Exit;
			waitCount = 1000;
		}

		void UpdatePhaseExit()
		{
			if (waitCount == 0)
			{
				Exit();
			}
		}

		/// <summary>
		/// If the session is still joined, returns to the lobby. Otherwise it hides the lobby
		/// windows and reconnects, the same way the ERROR path does.
		/// </summary>
		public void BackFromRoom()
		{
			if (((Hartacon)Game).session.state == SessionState.Joined)
			{
				StartPhaseLobby();
			}
			else
			{
				HideMessageWindow();
				lobbyCommandWindow.Hide();
				lobbyWindow.Hide();
				roomsWindow.Hide();
				StartPhaseConnect();
			}
		}

		/// <summary>
		/// Shows the message together with the overlay; HideMessageWindow removes both, so the two
		/// are used in pairs.
		/// </summary>
		void ShowMessageWindow(List<string> text)
		{
			messageWindow.Text = text;
			messageWindow.Show();
			this.Overlay(OverlayZ);
		}

		void HideMessageWindow()
		{
			messageWindow.Hide();
			HideOverlay();
		}

		public override void Exit()
		{
			base.Exit();
		}
	}
}
