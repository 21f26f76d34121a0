/*
 * Builds and parses the game's client–server messages on a NetMessage. Each Write method appends
 * an int MessageType tag followed by its fields in a fixed order, and returns the same message so
 * the caller can send it. The read methods read no tag: they expect a message whose tag has
 * already been consumed, and they pull fields in the order the sender wrote them. Fields carry no
 * names and no lengths beyond explicit counts, so writer and reader must agree on every field's
 * order and type, and one misplaced read shifts every later one. Map payloads are handed to
 * MapData.Serialize and Deserialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using System.Security.Cryptography;
using BelveVik;

using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;
using IsoMapEditor.Classes;
using ValsaRel;

namespace BelveVik
{
    /// <summary>
    /// Stateless: every member is static and works only on the message passed in.
    /// </summary>
    public class Protocol
    {
        #region Writers
        /// <summary>
        /// No password is written here; the password only leaves the client hashed, in
        /// WriteChallengeReply.
        /// </summary>
        public static NetMessage WriteLogin(string username, NetMessage message)
        {
            message.Write((int)MessageType.Login);
            message.Write(username);
            return message;
        }
        public static NetMessage WriteRegister(string username, string email, NetMessage message)
        {
            message.Write((int)MessageType.Register);
            message.Write(username);
            message.Write(email);
            return message;
        }

        /// <summary>
        /// Concatenates chapId's bytes, the challenge and the password as UTF-16, in that order,
        /// and hashes them with MD5, so the receiver can only check the reply by rebuilding the
        /// same byte string. Example: a 16-byte challenge and password "abc" give 4 + 16 + 6 = 26
        /// input bytes and a 16-byte hash.
        /// </summary>
        public static NetMessage WriteChallengeReply(int chapId, byte[] challenge, string password, NetMessage message)
        {
            // BitConverter uses the machine's byte order, so both ends must build these four bytes
            // the same way.
            byte[] b1 = BitConverter.GetBytes(chapId);
            byte[] b2 = Encoding.Unicode.GetBytes(password);
            byte[] all = new byte[b1.Length + challenge.Length + b2.Length];
            Buffer.BlockCopy(b1, 0, all, 0, b1.Length);
            Buffer.BlockCopy(challenge, 0, all, b1.Length, challenge.Length);
            Buffer.BlockCopy(b2, 0, all, b1.Length + challenge.Length, b2.Length);
            MD5 md5 =  MD5.Create();
            byte[] hash = md5.ComputeHash(all);

            message.Write((int)MessageType.ChallengeReply);
            message.Write(chapId);
            // The length goes before the hash so the reader knows how many bytes to take.
            message.Write(hash.Length);
            message.Write(hash);
            return message;
        }
        public static NetMessage WriteLeave(NetMessage message)
        {
            message.Write((int)MessageType.Leave);
            return message;
        }
        public static NetMessage WritePoll(int lastReceivedSN, NetMessage message)
        {
            message.Write((int)MessageType.Poll);
            message.Write(lastReceivedSN);
            return message;
        }
        public static NetMessage WriteCreateRoomRequest(int type, NetMessage message)
        {
            message.Write((int)MessageType.CreateRoomRequest);
            message.Write(type);
            return message;
        }
        /// <summary>
        /// Same field order that ReadLeaveRoom reads: roomId, then playerId.
        /// </summary>
        public static NetMessage WriteLeaveRoom(int roomId, UInt64 playerId, NetMessage message)
        {

            message.Write((int)MessageType.LeaveRoom);
            message.Write(roomId);
            message.Write(playerId);
            return message;
        }
        public static NetMessage WriteRankingsRequest(int offset, NetMessage message)
        {
            message.Write((int)MessageType.RankingsRequest);
            message.Write(offset);
            return message;
        }
        /// <summary>
        /// Count first, then each id, so the receiver knows how many ulongs follow; an empty list
        /// writes just a zero count, and a null list throws.
        /// </summary>
        public static NetMessage WriteStatsRequest(List<UInt64> playerIds, NetMessage message)
        {
            message.Write((int)MessageType.StatsRequest);
            message.Write(playerIds.Count);
            for (int i = 0; i < playerIds.Count; i++)
                message.Write(playerIds[i]);
            
            return message;
        }
        /// <summary>
        /// Same layout that ReadJoinRoomRequest reads: roomId, playerId, username.
        /// </summary>
        public static NetMessage WriteJoinRoomRequest(int roomId, UInt64 playerId, string username, NetMessage message)
        {
            message.Write((int)MessageType.JoinRoomRequest);
            message.Write(roomId);
            message.Write(playerId);
            message.Write(username);
            return message;
        }
        /// <summary>
        /// ReadJoinRoomReply reads roomId and playerId only to skip them, so the accepted flag has
        /// to stay last.
        /// </summary>
        public static NetMessage WriteJoinRoomReply(int roomId, UInt64 playerId, bool accepted, NetMessage msg)
        {
            msg.Write((int)MessageType.JoinRoomReply);
            msg.Write(roomId);
            msg.Write(playerId);
            msg.Write(accepted);

            return msg;
        }
        public static NetMessage WriteLobbyUpdateRequest(NetMessage message)
        {
            message.Write((int)MessageType.LobbyUpdateRequest);
            return message;
        }


        public static NetMessage WritePlayerInfo(string version, NetMessage message)
        {
            message.Write((int)MessageType.PlayerInfo);
            message.Write(version);
            return message;
        }
        public static NetMessage WriteEnterLobby(NetMessage message)
        {
            message.Write((int)MessageType.EnterLobby);
            return message;
        }
        public static NetMessage WriteLeaveLobby(NetMessage message)
        {
            message.Write((int)MessageType.LeaveLobby);
            return message;
        }

        /// <summary>
        /// Layout: type, alliance count, then for each alliance its member count and member ids,
        /// then every results entry with no count of its own, so the receiver has to know how many
        /// results to expect. Example: alliances [[1,2],[3]] with results [0,2] write type, 2, 2,
        /// 1, 2, 1, 3, 0, 2.
        /// </summary>
        public static NetMessage WriteBattleResults(int type, List<List<UInt64>> alliances, List<int> results, NetMessage message)
        {
            message.Write((int)MessageType.BattleResults);
            message.Write(type);
            message.Write(alliances.Count);
            for (int i = 0; i < alliances.Count; i++)
            {
                message.Write(alliances[i].Count);
                for (int j = 0; j < alliances[i].Count; j++)
                    message.Write(alliances[i][j]);
            }
            for (int i = 0; i < results.Count; i++)
            {
                message.Write(results[i]);
            }
            return message;
        }


        /// <summary>
        /// Same tag as the overload below, but with no fields after it.
        /// </summary>
        public static NetMessage WriteMapsDataUpdateRequest(NetMessage message)
        {
            message.Write((int)MessageType.MapsDataUpdateRequest);
            return message;
        }
        /// <summary>
        /// Each int flag comes just before the value it goes with; mapName and Username are written
        /// whatever their flag holds.
        /// </summary>
        public static NetMessage WriteMapsDataUpdateRequest(int filterMapName, string mapName, int filterUsername, string Username, int size, int sort, int page, NetMessage message)
        {
            message.Write((int)MessageType.MapsDataUpdateRequest);
            message.Write(filterMapName);
            message.Write(mapName);
            message.Write(filterUsername);
            message.Write(Username);
            message.Write(size);
            message.Write(sort);
            message.Write(page);
            return message;
        }
        /// <summary>
        /// The name goes out before mapSize and again inside map.Serialize, which also writes id,
        /// tilesetId, the dimensions and every tile. mapSize is passed through as the caller gives
        /// it.
        /// </summary>
        public static NetMessage WriteUploadMapRequest(MapData map, int mapSize, NetMessage message)
        {
            message.Write((int)MessageType.UploadMapRequest);
            message.Write(map.name);
            message.Write(mapSize);
            map.Serialize(message);
            return message;
        }
        public static NetMessage WriteDownloadMapNotification(int mapId, NetMessage message)
        {
            message.Write((int)MessageType.DownloadMapNotification);
            message.Write(mapId);
            return message;
        }
        /// <summary>
        /// Tagged DeleteMapRequest, not with a notification type.
        /// </summary>
        public static NetMessage WriteDeleteMapNotification(int mapId, NetMessage message)
        {
            message.Write((int)MessageType.DeleteMapRequest);
            message.Write(mapId);
            return message;
        }




        public static NetMessage WriteErrorMessage(string info, NetMessage message)
        {
            message.Write((int)MessageType.Error);
            message.Write(info);
            return message;
        }

        public static NetMessage WriteSteamLogin(UInt64 id, string username, NetMessage message)
        {
            message.Write((int)MessageType.SteamLogin);
            message.Write(id);
            message.Write(username);
            return message;
        }
        /// <summary>
        /// Same hash as WriteChallengeReply; only the tag differs.
        /// </summary>
        public static NetMessage WriteSteamChallengeReply(int chapId, byte[] challenge, string password, NetMessage message)
        {
            byte[] b1 = BitConverter.GetBytes(chapId);
            byte[] b2 = Encoding.Unicode.GetBytes(password);
            byte[] all = new byte[b1.Length + challenge.Length + b2.Length];
            Buffer.BlockCopy(b1, 0, all, 0, b1.Length);
            Buffer.BlockCopy(challenge, 0, all, b1.Length, challenge.Length);
            Buffer.BlockCopy(b2, 0, all, b1.Length + challenge.Length, b2.Length);
            MD5 md5 =  MD5.Create();
            byte[] hash = md5.ComputeHash(all);

            message.Write((int)MessageType.SteamChallengeReply);
            message.Write(chapId);
            message.Write(hash.Length);
            message.Write(hash);
            return message;
        }


        #endregion


        #region readers

        /// <summary>
        /// Reads sessionId, chapId, then a length-prefixed challenge; chapId and challenge are the
        /// values WriteChallengeReply hashes together with the password.
        /// </summary>
        public static void ReadChallengeLogin(out int sessionId, out int chapId, out byte[] challenge, NetMessage message)
        {
            sessionId = message.ReadInt32();
            chapId = message.ReadInt32();
            int size = message.ReadInt32();
            challenge = message.ReadBytes(size);
        }
        /// <summary>
        /// userId is read even when result is false.
        /// </summary>
        public static void ReadLoginResult(out bool result, out ulong userId, NetMessage message)
        {
            result = message.ReadBoolean();
            userId = message.ReadUInt64();
        }
        public static void ReadRegistrationResult(out bool result, out String info, NetMessage message)
        {
            result = message.ReadBoolean();
            info = message.ReadString();
        }
        /// <summary>
        /// Replaces the contents of both lists rather than appending to them. Players come first
        /// (id, name, state as int), then rooms (id, type, state, host id and name). Each room's
        /// Host is a new Player with only Id and Username set, not an entry from players.
        /// </summary>
        public static void ReadLobbyUpdate(List<Player> players, List<Room> rooms, NetMessage message)
        {
            players.Clear();
            rooms.Clear();
            int size = message.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                Player player = new Player();

                player.Id = message.ReadUInt64();
                player.Username = message.ReadString();
                player.PlayerState = (PlayerState)message.ReadInt32();
                players.Add(player);
            }
            size = message.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                Room room = new Room();

                room.Id = message.ReadInt32();
                room.Type = message.ReadInt32();
                room.State = (RoomState)message.ReadInt32();
                room.Host = new Player();
                room.Host.Id = message.ReadUInt64();
                room.Host.Username = message.ReadString();

                rooms.Add(room);
            }
        }
        public static void ReadCreateRoomReply(out int roomId, NetMessage message)
        {
            roomId = message.ReadInt32();
        }
        public static void ReadJoinRoomRequest(out int roomId, out UInt64 playerId, out string username, NetMessage message)
        {
            roomId = message.ReadInt32();
            playerId = message.ReadUInt64();
            username = message.ReadString();
        }
        public static void ReadJoinRoomReply(out bool result, NetMessage message)
        {
            // roomId and playerId are read only to move past them; without these reads the flag
            // would be taken from the room id's bytes.
            int roomId = message.ReadInt32();
            UInt64 playerId = message.ReadUInt64();
            result = message.ReadBoolean();
        }
        public static void ReadRoomClosed(out int roomId, NetMessage message)
        {
            roomId = message.ReadInt32();
        }
        public static void ReadLeaveRoom(out int roomId, out UInt64 playerId, NetMessage message)
        {
            roomId = message.ReadInt32();
            playerId = message.ReadUInt64();
        }
        /// <summary>
        /// Clears onlineMaps, then reads page and page count, then for each map an outer header
        /// (id, author id, author name, downloads) followed by a full serialized MapData.
        /// </summary>
        public static void ReadMapsDataUpdate2(List<MapData> onlineMaps, out int onlineMapsPage, out int onlineMapsNumPages, NetMessage message)
        {
            onlineMaps.Clear();
            onlineMapsPage = message.ReadInt32();
            onlineMapsNumPages = message.ReadInt32();
            int size = message.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                int mapId = message.ReadInt32();
                ulong mapAuthorId = message.ReadUInt64();
                string mapPlayer = message.ReadString();
                int downloads = message.ReadInt32();

                MapData map = new MapData();
                map.Deserialize(message);
                // Assigned after Deserialize, so the outer header overrides the id stored inside
                // the serialized map.
                map.id = mapId;
                map.authorId = mapAuthorId;
                map.author = mapPlayer;
                map.player = new Player();
                map.player.Id = map.authorId;
                map.player.Username = mapPlayer;
                map.downloads = downloads;
                // Marks the map as coming from the server listing; player is a fresh Player built
                // from the author fields.
                map.network = true;
                onlineMaps.Add(map);
            }
        }

        /// <summary>
        /// Like ReadRankingsUpdate but without paging fields or usernames, so each Player holds
        /// only its Id.
        /// </summary>
        public static void ReadStatsUpdate(List<Ranking> rankings, NetMessage message)
        {
            rankings.Clear();
            int size = message.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                Player player = new Player();
                player.Id = message.ReadUInt64();
                Ranking ranking = new Ranking();
                ranking.player = player;
                ranking.rating = message.ReadInt32();
                ranking.played = message.ReadInt32();
                ranking.won = message.ReadInt32();
                ranking.lost = message.ReadInt32();
                ranking.drawn = message.ReadInt32();
                rankings.Add(ranking);
            }
        }
        /// <summary>
        /// Each entry holds id, username, then rating, played, won, lost and drawn, all as ints
        /// except the id.
        /// </summary>
        public static void ReadRankingsUpdate(List<Ranking> rankings, out int page, out int numPages, NetMessage message)
        {
            rankings.Clear();
            page = message.ReadInt32();
            numPages = message.ReadInt32();
            int size = message.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                Player player = new Player();
                player.Id = message.ReadUInt64();
                player.Username = message.ReadString();
                Ranking ranking = new Ranking();
                ranking.player = player;
                ranking.rating = message.ReadInt32();
                ranking.played = message.ReadInt32();
                ranking.won = message.ReadInt32();
                ranking.lost = message.ReadInt32();
                ranking.drawn = message.ReadInt32();
                rankings.Add(ranking);
            }
        }

        public static void ReadUploadMapReply(NetMessage message)
        {

        }
        public static void ReadErrorMessage(out string info, NetMessage message)
        {
            info = message.ReadString();
        }
        /// <summary>
        /// Reads the same single string as ReadErrorMessage.
        /// </summary>
        public static void ReadServerErrorMessage(out string info, NetMessage message)
        {
            info = message.ReadString();
        }




        #endregion



    }
}
