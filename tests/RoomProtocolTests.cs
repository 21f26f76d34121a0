using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using BelveVik;
using Microsoft.Xna.Framework;
using ValsaRel;
using Xunit;

namespace PrineFen.Tests
{
	// The game's own Multiplayer path (SceneChannel, SceneSteamLogin, SceneBattleSetupHost and its
	// RoomHostProtocol) against the stand-in server on loopback, with a second player made of
	// BelveVik's Session and Protocol alone.
	[Collection("Game")]
	public class RoomProtocolTests : IDisposable
	{
		readonly GameFixture fixture;
		readonly Hartacon game;
		GameServer.Server server;
		int port;

		public RoomProtocolTests(GameFixture fixture)
		{
			this.fixture = fixture;
			game = fixture.Game;
			fixture.RunUntil(() => StartTests.AtMainMenu(game));
		}

		public void Dispose()
		{
			fixture.Invoke(() => game.session.Close());
			fixture.ReturnToMainMenu();
			server.Stop();
		}

		// Starts the stand-in with the secret and opens Multiplayer from the main menu.
		SceneChannel OpenChannel(string secret)
		{
			server = new GameServer.Server(secret);
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			server.Start(port);
			SceneChannel channel = null;
			fixture.Invoke(() =>
			{
				game.session.server = "127.0.0.1";
				game.session.port = port;
				game.gameOptions.displaySetupHelp = false;
				channel = new SceneChannel(game);
				game.OpenScene(StartTests.TopScene(game), channel);
			});
			return channel;
		}

		static object Field(object owner, string name)
		{
			return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		// Runs the game's frames, and the other player's session beside them, until that player
		// gets a message of the type.
		NetMessage AwaitWhileGameRuns(Session session, MessageType type)
		{
			NetMessage found = null;
			RunWithSessionUntil(session, () =>
			{
				NetMessage msg = session.GetMessage();
				if (msg != null && msg.Length > 0 && msg.ReadInt32() == (int)type)
					found = msg;
				return found != null;
			});
			return found;
		}

		// Runs the game's frames, and the other player's session beside them, until the condition holds.
		void RunWithSessionUntil(Session session, Func<bool> condition, int seconds = 90)
		{
			fixture.RunUntil(() =>
			{
				session.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(20)));
				return condition();
			}, seconds);
		}

		[Fact]
		public void TheGameHostsARoomThatAGuestJoinsTakesABattleCommandAndLeaves()
		{
			SceneChannel channel = OpenChannel("LOGIN_SECRET_PLACEHOLDER");
			fixture.RunUntil(() => Field(channel, "phase").ToString() == "Lobby" && channel.state == SceneState.Active);
			Assert.Equal(SessionState.Authenticated, game.session.state);

			// Top Players, and Host Room as the lobby's command does once the type is chosen, each
			// quit at once: the lobby is back, and the server's reply that follows is dropped (no
			// rankings over the lobby, no hosting scene). Then Host Room again.
			Room room = (Room)Field(channel, "room");
			foreach (string start in new[] { "StartPhaseRankings", "StartPhaseCreatingRoom" })
			{
				room.Type = (int)GameMode.Single;
				fixture.Invoke(() =>
				{
					typeof(SceneChannel).GetMethod(start, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(channel, null);
					KeyPress.Press(Microsoft.Xna.Framework.Input.Keys.Back);
					channel.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));
				});
				DateTime replied = DateTime.Now.AddSeconds(2);
				fixture.RunUntil(() => DateTime.Now > replied);
				Assert.Equal("Lobby", Field(channel, "phase").ToString());
				Assert.Same(channel, StartTests.TopScene(game));
				Assert.False(((WindowSelectable)Field(channel, "rankingsWindow")).Active);
			}
			room.Type = (int)GameMode.Single;
			fixture.Invoke(() => typeof(SceneChannel).GetMethod("StartPhaseCreatingRoom", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(channel, null));
			fixture.RunUntil(() => StartTests.TopScene(game) is SceneBattleSetupHost && StartTests.TopScene(game).state == SceneState.Active);
			Assert.Equal(game.player.Id, room.Host.Id);

			Session guest = new Session(null) { server = "127.0.0.1", port = port };
			Assert.True(OnlineTests.Login(guest, 41, "Guest", "LOGIN_SECRET_PLACEHOLDER"));
			guest.SendMessage(Protocol.WriteJoinRoomRequest(room.Id, 41, "Guest", guest.NewMessage()));
			bool joined;
			Protocol.ReadJoinRoomReply(out joined, AwaitWhileGameRuns(guest, MessageType.JoinRoomReply));
			Assert.True(joined);
			// The host's room update lists the guest after the host's options and ready flag.
			NetMessage update = AwaitWhileGameRuns(guest, MessageType.RoomUpdate);
			fixture.Invoke(() => new BattleOptions(game, GameMode.Single).Deserialize(update));
			update.ReadBoolean();
			Assert.Equal(1, update.ReadInt32());
			Assert.Equal(41UL, update.ReadUInt64());
			Assert.Equal("Guest", update.ReadString());

			// A battle command of the host's reaches the guest through RoomHostProtocol and the
			// server, as the guest's RoomClientProtocol reads it: room, author, action.
			BattleAction action = new BattleAction();
			action.Guard(new List<Point> { new Point(3, 4) }, Direction.North);
			object protocol = Field(StartTests.TopScene(game), "roomProtocol");
			fixture.Invoke(() => ((RoomHostProtocol)protocol).SendBattleCommand(action));
			NetMessage command = AwaitWhileGameRuns(guest, MessageType.BattleCommand);
			Assert.Equal(room.Id, command.ReadInt32());
			Assert.Equal(game.player.Id, command.ReadUInt64());
			BattleAction received = new BattleAction();
			received.Deserialize(command);
			Assert.True(received.Type == BattleActionType.Guard && received.Direction == Direction.North);
			Assert.Equal(new Point(3, 4), Assert.Single(received.preActionPath));

			guest.SendMessage(Protocol.WriteLeaveRoom(room.Id, 41, guest.NewMessage()));
			RunWithSessionUntil(guest, () => room.Players.Count == 0);
		}

		// Opens Multiplayer and joins, from the lobby, the room that a host made of BelveVik alone
		// (player 51) creates; returns once the game's guest setup is up.
		SceneChannel JoinAsGuest(out Session host, out int roomId)
		{
			SceneChannel channel = OpenChannel("LOGIN_SECRET_PLACEHOLDER");
			host = new Session(null) { server = "127.0.0.1", port = port };
			Assert.True(OnlineTests.Login(host, 51, "Host", "LOGIN_SECRET_PLACEHOLDER"));
			host.SendMessage(Protocol.WriteCreateRoomRequest((int)GameMode.Single, host.NewMessage()));
			int id;
			Protocol.ReadCreateRoomReply(out id, OnlineTests.Await(host, MessageType.CreateRoomReply));
			List<Room> rooms = (List<Room>)Field(channel, "rooms");
			fixture.RunUntil(() => Field(channel, "phase").ToString() == "Lobby" && rooms.Exists(r => r.Id == id));

			// Join Room with the listed room chosen, as the rooms window does.
			fixture.Invoke(() =>
			{
				typeof(SceneChannel).GetField("room", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(channel, rooms.Find(r => r.Id == id));
				typeof(SceneChannel).GetMethod("StartPhaseJoiningRoom", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(channel, null);
			});
			AwaitWhileGameRuns(host, MessageType.JoinRoomRequest);
			host.SendMessage(Protocol.WriteJoinRoomReply(id, game.player.Id, true, host.NewMessage()));
			RunWithSessionUntil(host, () => StartTests.TopScene(game) is SceneBattleSetupClient && StartTests.TopScene(game).state == SceneState.Active);
			roomId = id;
			return channel;
		}

		[Fact]
		public void TheGameJoinsARoomAsGuestUntilTheHostClosesIt()
		{
			Session host;
			int roomId;
			SceneChannel channel = JoinAsGuest(out host, out roomId);
			Room joined = (Room)Field(channel, "room");

			// The host's room update, as RoomHostProtocol writes it: options, its ready flag, the
			// guests, six empty slots.
			NetMessage update = host.NewMessage();
			update.Write((int)MessageType.RoomUpdate);
			fixture.Invoke(() => new BattleOptions(game, GameMode.Single).Serialize(update));
			update.Write(true);
			update.Write(1);
			update.Write(game.player.Id);
			update.Write(game.player.Username);
			update.Write(false);
			for (int i = 0; i < 6; i++)
				update.Write(false);
			host.SendMessage(update);
			RunWithSessionUntil(host, () => joined.Players.Count == 1 && joined.Host.Ready);
			Assert.Equal(game.player.Id, joined.Players[0].Id);

			// The host leaves: the server closes the room, and the game goes back to the lobby.
			host.SendMessage(Protocol.WriteLeaveRoom(roomId, 51, host.NewMessage()));
			RunWithSessionUntil(host, () => StartTests.TopScene(game) == channel && Field(channel, "phase").ToString() == "Lobby");
		}

		/// <summary>
		/// The host's PlayersLeftIndication reaches the guest's battle after the RoomUpdate that
		/// drops the player: the party of the player who left defaults.
		/// </summary>
		[Fact]
		public void TheGuestsBattleIsToldOfAPlayerWhoLeft()
		{
			Session host;
			int roomId;
			JoinAsGuest(out host, out roomId);

			// The host's room update with the game and a second guest (52) in the room, and one
			// unit each for the host's party and that guest's in two alliances; then the start.
			// Once 52 has left, the host sends the update without it and its party, then the
			// indication. Each message is made just before it is sent, as the session numbers them.
			List<Party> parties = game.GetParties(GameMode.Quick);
			Func<int, NetMessage> update = guests =>
			{
				NetMessage msg = host.NewMessage();
				msg.Write((int)MessageType.RoomUpdate);
				fixture.Invoke(() => new BattleOptions(game, GameMode.Single) { mapId = 0, NumCharacters = 1 }.Serialize(msg));
				msg.Write(true);
				msg.Write(guests);
				msg.Write(game.player.Id);
				msg.Write(game.player.Username);
				msg.Write(false);
				if (guests == 2)
				{
					msg.Write(52UL);
					msg.Write("Leaver");
					msg.Write(false);
				}
				for (int i = 0; i < 6; i++)
				{
					msg.Write(i < guests);
					if (i < guests)
					{
						msg.Write(i);
						msg.Write(i == 0 ? 51UL : 52UL);
						msg.Write(parties[i].name);
						msg.Write(parties[i].id);
						msg.Write(1);
						new CharacterSavedata(parties[i].characters[0]).Serialize(msg);
						msg.Write(true);
					}
				}
				return msg;
			};
			host.SendMessage(update(2));
			NetMessage start = host.NewMessage();
			start.Write((int)MessageType.StartBattleIndication);
			fixture.Invoke(() => new BattleOptions(game, GameMode.Single) { mapId = 0, NumCharacters = 1 }.Serialize(start));
			start.Write(7);
			host.SendMessage(start);
			SceneBattle battle = null;
			RunWithSessionUntil(host, () => (battle = StartTests.TopScene(game) as SceneBattle) != null && Field(battle, "subPhase").ToString() == "CommandWaiting");

			host.SendMessage(update(1));
			NetMessage left = host.NewMessage();
			left.Write((int)MessageType.PlayersLeftIndication);
			left.Write(1);
			left.Write(52UL);
			host.SendMessage(left);
			RunWithSessionUntil(host, () => Field(battle, "phase").ToString() == "PhaseGhostParties", 30);
			Assert.Equal(52UL, Assert.Single((List<Party>)Field(battle, "ghostParties")).player.Id);
			// Told once: a later indication must not name 52 again.
			Assert.Empty(((RoomClientProtocol)Field(battle, "protocol")).ghostPlayers);
		}

		[Fact]
		public void AServerThatRefusesTheLoginSendsThePlayerBackToTheMainMenu()
		{
			OpenChannel("another secret");
			fixture.RunUntil(() => StartTests.AtMainMenu(game));
			Assert.NotEqual(SessionState.Authenticated, game.session.state);
		}
	}
}
