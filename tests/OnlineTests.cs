/*
 * Runs real BelveVik sessions against a GameServer.Server started in the same process, one server
 * per test instance on a loopback port picked at construction. Each test connects sessions, logs
 * them in through Login, then sends Protocol messages and reads the replies it asserts on through
 * Await. Nothing runs a session in the background, so replies only come in while Await is pumping
 * Update on that session and on any others it is given.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BelveVik;
using IsoMapEditor.Classes;
using Microsoft.Xna.Framework;
using ValsaRel;
using Xunit;

namespace PrineFen.Tests
{
	// The real BelveVik Session and Protocol against the stand-in server on a free loopback port.
	public class OnlineTests : IDisposable
	{
		/// <summary>
		/// The server is built with this value, and Login answers the server's challenge with
		/// whatever password it is handed, so logins succeed only when the password passed in
		/// equals it.
		/// </summary>
		const string Secret = "test secret";
		readonly GameServer.Server server = new GameServer.Server(Secret);
		readonly int port;

		public OnlineTests()
		{
			// Port 0 makes the system pick a free port; the listener is stopped before the server
			// starts so the server can bind that same port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			server.Start(port);
		}

		public void Dispose()
		{
			server.Stop();
		}

		Session Connect()
		{
			Session session = new Session(null);
			session.server = "127.0.0.1";
			session.port = port;
			return session;
		}

		// Runs the session (and the others given, so they send) as the game's frames would until a
		// message of the type arrives (others are passed over); it is returned positioned after its type.
		internal static NetMessage Await(Session session, MessageType type, params Session[] others)
		{
			// The deadline is wall-clock time, while each Update gets a fixed 20 ms game time, so
			// a slow machine needs more passes but never a longer wait than ten seconds.
			DateTime deadline = DateTime.Now.AddSeconds(10);
			while (DateTime.Now < deadline)
			{
				session.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(20)));
				foreach (Session other in others)
					other.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(20)));
				// One message is taken per pass, and a message of another type is read and then
				// dropped, so a reply the caller will want later must not arrive first.
				NetMessage msg = session.GetMessage();
				// The length check comes before ReadInt32 so an empty message is passed over
				// rather than read past its end.
				if (msg != null && msg.Length > 0 && msg.ReadInt32() == (int)type)
					return msg;
				Thread.Sleep(10);
			}
			throw new TimeoutException("no " + type);
		}

		// The handshake as SceneSteamLogin does it.
		internal static bool Login(Session session, ulong id, string name, string password)
		{
			// Reset comes first so one Session can log in again after an earlier login, and the
			// HANDSHAKE state is set before the first send.
			session.Reset();
			NetMessage login = Protocol.WriteSteamLogin(id, name, session.NewMessage());
			session.state = SessionState.HANDSHAKE;
			session.SendMessage(login);
			int chapId;
			byte[] challenge;
			// The session's own id is filled from the challenge reply through the out argument.
			Protocol.ReadChallengeLogin(out session.id, out chapId, out challenge, Await(session, MessageType.CHALLENGE));
			session.SendMessage(Protocol.WriteSteamChallengeReply(chapId, challenge, password, session.NewMessage()));
			bool registered;
			ulong userId;
			Protocol.ReadLoginResult(out registered, out userId, Await(session, MessageType.LOGIN_RESULT));
			// A refused login leaves the state at HANDSHAKE, and the caller gets false.
			if (registered)
				session.state = SessionState.LOGGED_IN;
			return registered;
		}

		[Fact]
		public void LoginThenTheLobbyListsThePlayer()
		{
			Session session = Connect();
			Assert.True(Login(session, 11, "Ann", Secret));
			session.SendMessage(Protocol.WriteEnterLobby(session.NewMessage()));
			List<Player> players = new List<Player>();
			List<Room> rooms = new List<Room>();
			Protocol.ReadLobbyUpdate(players, rooms, Await(session, MessageType.LOBBY_UPDATE));
			Assert.Contains(players, p => p.Id == 11 && p.Username == "Ann" && p.PlayerState == PlayerState.InLobby);
		}

		[Fact]
		public void AWrongLoginAnswerIsRefused()
		{
			Assert.False(Login(Connect(), 12, "Bob", "not the secret"));
		}

		[Fact]
		public void JoiningAClosedRoomIsRefused()
		{
			Session host = Connect(), guest = Connect();
			Assert.True(Login(host, 21, "Host", Secret));
			Assert.True(Login(guest, 22, "Guest", Secret));
			host.SendMessage(Protocol.WriteCreateRoomRequest(0, host.NewMessage()));
			int roomId;
			Protocol.ReadCreateRoomReply(out roomId, Await(host, MessageType.ROOM_OPEN));

			// While the room is open the request reaches the host, who lets the guest in.
			guest.SendMessage(Protocol.WriteJoinRoomRequest(roomId, 22, "Guest", guest.NewMessage()));
			int requestRoomId;
			ulong requestPlayerId;
			string requestName;
			// The guest is pumped too, so the join request it queued is actually sent while the
			// host waits.
			Protocol.ReadJoinRoomRequest(out requestRoomId, out requestPlayerId, out requestName, Await(host, MessageType.JoinRoomRequest, guest));
			host.SendMessage(Protocol.WriteJoinRoomReply(requestRoomId, requestPlayerId, true, host.NewMessage()));
			bool joined;
			Protocol.ReadJoinRoomReply(out joined, Await(guest, MessageType.ROOM_JOIN, host));
			Assert.True(joined);

			// The host closes the room: the guest is told, and a later join is refused.
			host.SendMessage(Protocol.WriteLeaveRoom(roomId, 21, host.NewMessage()));
			int closedId;
			Protocol.ReadRoomClosed(out closedId, Await(guest, MessageType.RoomClosed, host));
			Assert.Equal(roomId, closedId);
			guest.SendMessage(Protocol.WriteJoinRoomRequest(roomId, 22, "Guest", guest.NewMessage()));
			// Only the guest is pumped here, so the refusal comes back without the host taking any
			// part.
			Protocol.ReadJoinRoomReply(out joined, Await(guest, MessageType.ROOM_JOIN));
			Assert.False(joined);
		}

		[Fact]
		public void BattleResultsRankTheWinnerFirst()
		{
			Session host = Connect();
			Assert.True(Login(host, 31, "Winner", Secret));
			Assert.True(Login(Connect(), 32, "Loser", Secret));
			// Alliances and results are parallel lists: alliance 0 (player 32) lost and alliance 1
			// (player 31) won, so 31 should rank first.
			List<List<ulong>> alliances = new List<List<ulong>> { new List<ulong> { 32 }, new List<ulong> { 31 } };
			List<int> results = new List<int> { (int)BattleResult.Defeat, (int)BattleResult.Victory };
			host.SendMessage(Protocol.WriteBattleResults(0, alliances, results, host.NewMessage()));
			host.SendMessage(Protocol.WriteRankingsRequest(0, host.NewMessage()));
			List<Ranking> rankings = new List<Ranking>();
			int page, numPages;
			Protocol.ReadRankingsUpdate(rankings, out page, out numPages, Await(host, MessageType.RANKINGS_UPDATE));
			Assert.Equal(new ulong[] { 31, 32 }, rankings.ConvertAll(r => r.player.Id));
			Assert.True(rankings[0].won == 1 && rankings[1].lost == 1 && rankings[0].rating > rankings[1].rating);
		}

		// The map editor's upload, then Search from another player, and Delete, which only the
		// author's request carries out.
		[Fact]
		public void AnUploadedMapIsFoundByAnotherPlayerAndDeletedByItsAuthor()
		{
			Session author = Connect(), other = Connect();
			Assert.True(Login(author, 61, "Maker", Secret));
			Assert.True(Login(other, 62, "Finder", Secret));
			MapData map = new MapData { name = "Twin Peaks", tilesetId = 1, width = 2, height = 1,
				maptiles = new[] { new MapTile(0, 0) { Height = 2 }, new MapTile(1, 0) } };
			author.SendMessage(Protocol.WriteUploadMapRequest(map, 1, author.NewMessage()));
			Await(author, MessageType.UploadMapReply);

			List<MapData> found = new List<MapData>();
			int page, numPages;
			other.SendMessage(Protocol.WriteMapsDataUpdateRequest(1, "peaks", 1, "Maker", 1, 0, 0, other.NewMessage()));
			Protocol.ReadMapsDataUpdate2(found, out page, out numPages, Await(other, MessageType.MapsDataUpdate2));
			MapData listed = Assert.Single(found);
			// The server assigns the id, so the test checks only its range and that the author and
			// tiles came through the upload unchanged.
			Assert.True(listed.id >= 500 && listed.authorId == 61 && listed.name == "Twin Peaks" && listed.maptiles[0].Height == 2);

			// The delete from a player who is not the author is sent first, and the following list
			// still holds the map.
			other.SendMessage(Protocol.WriteDeleteMapNotification(listed.id, other.NewMessage()));
			other.SendMessage(Protocol.WriteMapsDataUpdateRequest(0, "", 0, "", 0, 0, 0, other.NewMessage()));
			Protocol.ReadMapsDataUpdate2(found, out page, out numPages, Await(other, MessageType.MapsDataUpdate2));
			Assert.Single(found);
			author.SendMessage(Protocol.WriteDeleteMapNotification(listed.id, author.NewMessage()));
			author.SendMessage(Protocol.WriteMapsDataUpdateRequest(0, "", 0, "", 0, 0, 0, author.NewMessage()));
			Protocol.ReadMapsDataUpdate2(found, out page, out numPages, Await(author, MessageType.MapsDataUpdate2));
			// With the author's delete carried out the list is empty, yet it still reports one
			// page.
			Assert.True(found.Count == 0 && numPages == 1);
		}
	}
}
