// Stand-in for the online game server: the HTTP endpoint Server.aspx that BelveVik.Session posts
// to, which cannot be had here. Everything is kept in memory: sessions, the lobby, rooms, rankings
// and uploaded maps. Its rules come from the client's callers (BelveVik Session and Protocol; in
// the game SceneSteamLogin, SceneChannel, RoomHostProtocol, RoomClientProtocol, SceneMapEditor).
// The host of a room decides everything about the room; the server relays the setup and battle
// messages between the host and the guests, in order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using BelveVik;
using ValsaRel;

namespace GameServer
{
	public class Server
	{
		class Client
		{
			public int Sid, ChapId, LastSN = -1, NextSN = 1, SentSN;
			public byte[] Challenge;
			public ulong Pid;
			public string Name, Version;
			public bool LoggedIn;
			public PlayerState State = PlayerState.Connecting;
			public GameRoom Room;
			// Messages for this client with their sequence numbers, kept until a poll acknowledges them.
			public List<KeyValuePair<int, byte[]>> Outbox = new List<KeyValuePair<int, byte[]>>();
		}

		class GameRoom
		{
			public int Id, Type;
			public RoomState State = RoomState.Setup;
			public Client Host;
			public List<Client> Guests = new List<Client>(), Pending = new List<Client>();
		}

		class StoredMap
		{
			public int Id, SizeClass, Downloads;
			public ulong AuthorId;
			public string Author, Name;
			public byte[] Data;
		}

		const int RankingsPageSize = 10, MapsPageSize = 24, StartRating = 1000;
		readonly string secret;
		readonly object gate = new object();
		readonly Dictionary<int, Client> sessions = new Dictionary<int, Client>();
		readonly Dictionary<int, GameRoom> rooms = new Dictionary<int, GameRoom>();
		readonly Dictionary<ulong, Ranking> rankings = new Dictionary<ulong, Ranking>();
		readonly List<StoredMap> maps = new List<StoredMap>();
		int nextSid = 1, nextRoomId = 1, nextMapId = 100000;
		HttpListener listener;

		// secret: the password the game answers the login challenge with.
		public Server(string secret)
		{
			this.secret = secret;
		}

		public void Start(int port)
		{
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(Listen) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		void Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		void Answer(HttpListenerContext context)
		{
			try
			{
				MemoryStream body = new MemoryStream();
				context.Request.InputStream.CopyTo(body);
				byte[] reply = body.Length >= 12 ? Handle(body.ToArray()) : null;
				if (reply == null)
					context.Response.StatusCode = 400;
				else
				{
					context.Response.ContentType = "application/octet-stream";
					context.Response.ContentLength64 = reply.Length;
					context.Response.OutputStream.Write(reply, 0, reply.Length);
				}
				context.Response.Close();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				context.Response.Abort();
			}
		}

		// One request: [session id][SN][message]; the answer is [session id][sn][message].
		public byte[] Handle(byte[] request)
		{
			int sid = BitConverter.ToInt32(request, 0);
			int sn = BitConverter.ToInt32(request, 4);
			NetMessage msg = new NetMessage(sid, sn, request.Skip(8).ToArray());
			MessageType type = (MessageType)msg.ReadInt32();
			lock (gate)
			{
				Client c;
				if (type == MessageType.SteamLogin && sid == -1)
				{
					c = new Client { Sid = nextSid++ };
					sessions[c.Sid] = c;
				}
				else if (!sessions.TryGetValue(sid, out c))
					return Frame(sid, 0, New(type == MessageType.Leave ? MessageType.Ack : MessageType.Abort).Bytes);
				else if (!c.LoggedIn && type != MessageType.SteamChallengeReply && type != MessageType.Leave && type != MessageType.Poll)
					return Frame(sid, 0, New(MessageType.Abort).Bytes);

				if (type == MessageType.Poll)
				{
					// Everything up to the client's last received SN has arrived.
					int last = msg.ReadInt32();
					c.Outbox.RemoveAll(m => m.Key <= last);
					c.SentSN = last;
				}
				else if (sn >= 0 && sn <= c.LastSN)
					c.SentSN = c.Outbox.Count > 0 ? c.Outbox[0].Key - 1 : c.SentSN; // a retry: send again what may be lost
				else
				{
					if (sn >= 0)
						c.LastSN = sn;
					Process(c, type, msg);
				}

				foreach (KeyValuePair<int, byte[]> m in c.Outbox)
					if (m.Key > c.SentSN)
					{
						c.SentSN = m.Key;
						return Frame(c.Sid, m.Key, m.Value);
					}
				return Frame(c.Sid, 0, New(MessageType.Ack).Bytes);
			}
		}

		void Process(Client c, MessageType type, NetMessage msg)
		{
			switch (type)
			{
				case MessageType.SteamLogin:
					c.Pid = msg.ReadUInt64();
					c.Name = msg.ReadString();
					foreach (Client old in sessions.Values.Where(s => s != c && s.Pid == c.Pid).ToList())
						Drop(old);
					c.ChapId = RandomNumberGenerator.GetInt32(int.MaxValue);
					c.Challenge = RandomNumberGenerator.GetBytes(16);
					NetMessage challenge = New(MessageType.Challenge);
					challenge.Write(c.Sid);
					challenge.Write(c.ChapId);
					challenge.Write(c.Challenge.Length);
					challenge.Write(c.Challenge);
					Send(c, challenge);
					break;

				case MessageType.SteamChallengeReply:
					// The answer must be the client's own: MD5 of chapId, challenge and password.
					byte[] expected = Protocol.WriteSteamChallengeReply(c.ChapId, c.Challenge, secret, new NetMessage(0, 0)).Bytes;
					c.LoggedIn = msg.Bytes.SequenceEqual(expected);
					c.Outbox.Clear(); // the client answered, so it has the challenge
					NetMessage result = New(MessageType.LoginResult);
					result.Write(c.LoggedIn);
					result.Write(c.LoggedIn ? c.Pid : 0UL);
					Send(c, result);
					if (c.LoggedIn)
					{
						// A new player is registered with a rankings row.
						c.State = PlayerState.LoggedIn;
						Ranking row = Stats(c.Pid);
						row.player.Username = c.Name;
						rankings[c.Pid] = row;
					}
					else
						sessions.Remove(c.Sid);
					PushLobby();
					break;

				case MessageType.PlayerInfo:
					c.Version = msg.ReadString();
					break;

				case MessageType.Leave:
					Drop(c);
					break;

				case MessageType.EnterLobby:
					LeaveRoom(c);
					c.State = PlayerState.InLobby;
					PushLobby();
					break;

				case MessageType.LeaveLobby:
					c.State = PlayerState.LoggedIn;
					PushLobby();
					break;

				case MessageType.CreateRoomRequest:
					LeaveRoom(c);
					GameRoom room = new GameRoom { Id = nextRoomId++, Type = msg.ReadInt32(), Host = c };
					rooms[room.Id] = room;
					c.Room = room;
					c.State = PlayerState.InRoom;
					NetMessage created = New(MessageType.CreateRoomReply);
					created.Write(room.Id);
					Send(c, created);
					PushLobby();
					break;

				case MessageType.JoinRoomRequest:
				{
					int roomId = msg.ReadInt32();
					GameRoom r;
					LeaveRoom(c);
					if (!rooms.TryGetValue(roomId, out r) || r.State != RoomState.Setup)
					{
						Send(c, Protocol.WriteJoinRoomReply(roomId, c.Pid, false, new NetMessage(0, 0)));
						break;
					}
					r.Pending.Add(c);
					c.Room = r;
					c.State = PlayerState.JoiningRoom;
					Send(r.Host, msg);
					PushLobby();
					break;
				}

				case MessageType.JoinRoomReply:
				{
					msg.ReadInt32();
					Client guest = ByPid(msg.ReadUInt64());
					bool accepted = msg.ReadBoolean();
					GameRoom r = c.Room;
					if (guest == null || r == null || r.Host != c || !r.Pending.Remove(guest))
						break;
					if (accepted)
						r.Guests.Add(guest);
					else
						guest.Room = null;
					guest.State = accepted ? PlayerState.InRoom : PlayerState.InLobby;
					Send(guest, msg);
					PushLobby();
					break;
				}

				case MessageType.LeaveRoom:
					LeaveRoom(c);
					break;

				// From the host to every guest.
				case MessageType.RoomUpdate:
				case MessageType.StartBattleIndication:
				case MessageType.HostInSetup:
				case MessageType.PlayersLeftIndication:
					if (c.Room == null || c.Room.Host != c)
						break;
					foreach (Client guest in c.Room.Guests)
						Send(guest, msg);
					if (type == MessageType.StartBattleIndication || type == MessageType.HostInSetup)
					{
						c.Room.State = type == MessageType.StartBattleIndication ? RoomState.InGame : RoomState.Setup;
						PushLobby();
					}
					break;

				// From a guest to the host.
				case MessageType.SubmitPartyRequest:
				case MessageType.RetirePartyIndication:
				case MessageType.BattleSelectionChange:
				case MessageType.ReadyStatusChange:
					if (c.Room != null && c.Room.Guests.Contains(c))
						Send(c.Room.Host, msg);
					break;

				// From the host to the guest named first.
				case MessageType.SubmitPartyReply:
				case MessageType.RetirePartyAck:
				case MessageType.BattleSelectionChangeAck:
				case MessageType.ReadyStatusChangeAck:
				case MessageType.BattleCommandAck:
				{
					Client guest = ByPid(msg.ReadUInt64());
					if (c.Room != null && c.Room.Host == c && c.Room.Guests.Contains(guest))
						Send(guest, msg);
					break;
				}

				// The host's go to the guests; a guest's goes to the host, who sends it on.
				case MessageType.BattleCommand:
					if (c.Room == null)
						break;
					if (c.Room.Host == c)
						foreach (Client guest in c.Room.Guests)
							Send(guest, msg);
					else if (c.Room.Guests.Contains(c))
						Send(c.Room.Host, msg);
					break;

				case MessageType.BattleResults:
					RecordResults(msg);
					break;

				case MessageType.RankingsRequest:
				{
					int page = Math.Max(0, msg.ReadInt32()) / RankingsPageSize;
					List<Ranking> all = rankings.Values.OrderByDescending(r => r.rating).ThenByDescending(r => r.won).ToList();
					NetMessage reply = New(MessageType.RankingsUpdate);
					reply.Write(page);
					reply.Write(Math.Max(1, (all.Count + RankingsPageSize - 1) / RankingsPageSize));
					List<Ranking> rows = all.Skip(page * RankingsPageSize).Take(RankingsPageSize).ToList();
					reply.Write(rows.Count);
					foreach (Ranking r in rows)
					{
						reply.Write(r.player.Id);
						reply.Write(r.player.Username);
						WriteStats(reply, r);
					}
					Send(c, reply);
					break;
				}

				case MessageType.StatsRequest:
				{
					int n = msg.ReadInt32();
					NetMessage reply = New(MessageType.StatsUpdate);
					reply.Write(n);
					for (int i = 0; i < n; i++)
					{
						ulong id = msg.ReadUInt64();
						reply.Write(id);
						WriteStats(reply, Stats(id));
					}
					Send(c, reply);
					break;
				}

				case MessageType.MapsDataUpdateRequest:
					SendMaps(c, msg);
					break;

				case MessageType.UploadMapRequest:
				{
					StoredMap map = new StoredMap { Id = nextMapId++, AuthorId = c.Pid, Author = c.Name };
					map.Name = msg.ReadString();
					map.SizeClass = msg.ReadInt32();
					map.Data = msg.ReadBytes((int)(msg.Length - 8 - 4 - System.Text.Encoding.UTF8.GetByteCount(map.Name)));
					maps.Add(map);
					Send(c, New(MessageType.UploadMapReply));
					break;
				}

				case MessageType.DownloadMapNotification:
				{
					int id = msg.ReadInt32();
					foreach (StoredMap map in maps.Where(m => m.Id == id))
						map.Downloads++;
					break;
				}

				case MessageType.DeleteMapRequest:
				{
					int id = msg.ReadInt32();
					maps.RemoveAll(m => m.Id == id && m.AuthorId == c.Pid);
					break;
				}
			}
		}

		// MapsDataUpdateRequest: filter-name flag, name, filter-user flag, user, size class (0 all),
		// sort (0 newest, 1 most downloaded), page; the bare form asks for the first page of all.
		void SendMaps(Client c, NetMessage msg)
		{
			IEnumerable<StoredMap> found = maps;
			int sort = 0, page = 0;
			if (msg.Length > 4)
			{
				bool byName = msg.ReadInt32() != 0;
				string name = msg.ReadString();
				bool byUser = msg.ReadInt32() != 0;
				string user = msg.ReadString();
				int size = msg.ReadInt32();
				sort = msg.ReadInt32();
				page = Math.Max(0, msg.ReadInt32());
				found = found.Where(m => (!byName || m.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
					&& (!byUser || string.Equals(m.Author, user, StringComparison.OrdinalIgnoreCase))
					&& (size == 0 || m.SizeClass == size));
			}
			List<StoredMap> list = (sort == 1 ? found.OrderByDescending(m => m.Downloads) : found.OrderByDescending(m => m.Id)).ToList();
			int numPages = Math.Max(1, (list.Count + MapsPageSize - 1) / MapsPageSize);
			page = Math.Min(page, numPages - 1);
			NetMessage reply = New(MessageType.MapsDataUpdate2);
			reply.Write(page);
			reply.Write(numPages);
			List<StoredMap> rows = list.Skip(page * MapsPageSize).Take(MapsPageSize).ToList();
			reply.Write(rows.Count);
			foreach (StoredMap m in rows)
			{
				reply.Write(m.Id);
				reply.Write(m.AuthorId);
				reply.Write(m.Author);
				reply.Write(m.Downloads);
				reply.Write(m.Data);
			}
			Send(c, reply);
		}

		// BattleResults: type, alliances (each a list of player ids), then one BattleResult per
		// alliance. Each player's rating moves by 32 times (score - expected score) against the
		// mean rating of the players of the other alliances.
		void RecordResults(NetMessage msg)
		{
			msg.ReadInt32();
			int n = msg.ReadInt32();
			List<List<ulong>> alliances = new List<List<ulong>>();
			for (int i = 0; i < n; i++)
			{
				int k = msg.ReadInt32();
				List<ulong> ids = new List<ulong>();
				for (int j = 0; j < k; j++)
					ids.Add(msg.ReadUInt64());
				alliances.Add(ids.Distinct().ToList());
			}
			List<BattleResult> results = alliances.Select(a => (BattleResult)msg.ReadInt32()).ToList();
			List<int> before = alliances.Select(a => a.Count == 0 ? StartRating : (int)a.Average(id => Stats(id).rating)).ToList();
			for (int i = 0; i < n; i++)
			{
				List<int> others = Enumerable.Range(0, n).Where(j => j != i && alliances[j].Count > 0).Select(j => before[j]).ToList();
				double expected = others.Count == 0 ? 0.5 : 1 / (1 + Math.Pow(10, (others.Average() - before[i]) / 400.0));
				double score = results[i] == BattleResult.Win ? 1 : results[i] == BattleResult.Draw ? 0.5 : 0;
				foreach (ulong id in alliances[i])
				{
					Ranking r = Stats(id);
					rankings[id] = r;
					r.played++;
					if (results[i] == BattleResult.Win) r.won++;
					else if (results[i] == BattleResult.Draw) r.drawn++;
					else r.lost++;
					r.rating += (int)Math.Round(32 * (score - expected));
				}
			}
		}

		// A guest leaves its room (the host is told); a host's leaving closes it.
		void LeaveRoom(Client c)
		{
			GameRoom r = c.Room;
			if (r == null)
				return;
			c.Room = null;
			c.State = PlayerState.LoggedIn;
			if (r.Host == c)
			{
				rooms.Remove(r.Id);
				foreach (Client guest in r.Guests)
				{
					guest.Room = null;
					NetMessage closed = New(MessageType.RoomClosed);
					closed.Write(r.Id);
					Send(guest, closed);
				}
				foreach (Client joiner in r.Pending)
				{
					joiner.Room = null;
					joiner.State = PlayerState.InLobby;
					Send(joiner, Protocol.WriteJoinRoomReply(r.Id, joiner.Pid, false, new NetMessage(0, 0)));
				}
			}
			else if (r.Guests.Remove(c) | r.Pending.Remove(c))
				Send(r.Host, Protocol.WriteLeaveRoom(r.Id, c.Pid, new NetMessage(0, 0)));
			PushLobby();
		}

		void Drop(Client c)
		{
			LeaveRoom(c);
			sessions.Remove(c.Sid);
			PushLobby();
		}

		// The lobby (players signed in, and rooms) goes to every player in the lobby.
		void PushLobby()
		{
			List<Client> players = sessions.Values.Where(s => s.LoggedIn).ToList();
			foreach (Client to in players.Where(s => s.State == PlayerState.InLobby))
			{
				NetMessage lobby = New(MessageType.LobbyUpdate);
				lobby.Write(players.Count);
				foreach (Client p in players)
				{
					lobby.Write(p.Pid);
					lobby.Write(p.Name);
					lobby.Write((int)p.State);
				}
				lobby.Write(rooms.Count);
				foreach (GameRoom r in rooms.Values)
				{
					lobby.Write(r.Id);
					lobby.Write(r.Type);
					lobby.Write((int)r.State);
					lobby.Write(r.Host.Pid);
					lobby.Write(r.Host.Name);
				}
				Send(to, lobby);
			}
		}

		Ranking Stats(ulong id)
		{
			Ranking r;
			if (!rankings.TryGetValue(id, out r))
				r = new Ranking { player = new Player { Id = id, Username = "" }, rating = StartRating };
			return r;
		}

		static void WriteStats(NetMessage m, Ranking r)
		{
			m.Write(r.rating);
			m.Write(r.played);
			m.Write(r.won);
			m.Write(r.lost);
			m.Write(r.drawn);
		}

		Client ByPid(ulong pid)
		{
			return sessions.Values.FirstOrDefault(s => s.LoggedIn && s.Pid == pid);
		}

		static NetMessage New(MessageType type)
		{
			NetMessage m = new NetMessage(0, 0);
			m.Write((int)type);
			return m;
		}

		static void Send(Client to, NetMessage m)
		{
			to.Outbox.Add(new KeyValuePair<int, byte[]>(to.NextSN++, m.Bytes));
		}

		static byte[] Frame(int sid, int sn, byte[] message)
		{
			byte[] frame = new byte[8 + message.Length];
			BitConverter.GetBytes(sid).CopyTo(frame, 0);
			BitConverter.GetBytes(sn).CopyTo(frame, 4);
			message.CopyTo(frame, 8);
			return frame;
		}
	}
}
