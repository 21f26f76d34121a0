// Stand-in for the Steamworks sign-in service (Steamworks.NET), which cannot be had here.
// It offers only the members the game calls. The signed-in player comes from settings
// (environment variables PRINEFEN_PLAYER_ID and PRINEFEN_PLAYER_NAME), so two copies of the
// game on one machine can be two players. Achievements are kept in a file beside the saves
// (see StandInSettings) and read back. There are no avatar pictures: avatar requests stay
// pending, so the game uses its NoAvatar picture.
using System;
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
	public struct CSteamID
	{
		public ulong m_SteamID;

		public CSteamID(ulong id)
		{
			m_SteamID = id;
		}
	}

	public static class SteamAPI
	{
		// Delivers what the stand-in has pending, as the real service does once a frame.
		public static void RunCallbacks()
		{
			SteamUserStats.DeliverPending();
		}
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID()
		{
			ulong id;
			string setting = Environment.GetEnvironmentVariable("PRINEFEN_PLAYER_ID");
			if (!ulong.TryParse(setting, out id) || id == 0)
				id = 1;
			return new CSteamID(id);
		}
	}

	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			string name = Environment.GetEnvironmentVariable("PRINEFEN_PLAYER_NAME");
			return string.IsNullOrEmpty(name) ? Environment.UserName : name;
		}

		// True means the information is being requested and is not there yet.
		public static bool RequestUserInformation(CSteamID id, bool requireNameOnly)
		{
			return true;
		}

		public static int GetSmallFriendAvatar(CSteamID id)
		{
			return 0;
		}
	}

	public static class SteamUtils
	{
		public static bool GetImageSize(int image, out uint width, out uint height)
		{
			width = 0;
			height = 0;
			return false;
		}

		public static bool GetImageRGBA(int image, byte[] dest, int destBufferSize)
		{
			return false;
		}
	}

	public static class SteamUserStats
	{
		static HashSet<string> achieved;
		static bool statsRequested;

		// Raised from SteamAPI.RunCallbacks after RequestCurrentStats, as the service's
		// "user stats received" callback is.
		public static event Action UserStatsReceived;

		static string StatsFile
		{
			get { return Path.Combine(StandInSettings.DataRoot, "achievements-" + SteamUser.GetSteamID().m_SteamID + ".txt"); }
		}

		static HashSet<string> Achieved
		{
			get
			{
				if (achieved == null)
				{
					achieved = new HashSet<string>();
					if (File.Exists(StatsFile))
						foreach (string line in File.ReadAllLines(StatsFile))
							if (line.Trim().Length > 0)
								achieved.Add(line.Trim());
				}
				return achieved;
			}
		}

		public static bool RequestCurrentStats()
		{
			achieved = null;
			statsRequested = true;
			return true;
		}

		public static bool GetAchievement(string name, out bool isAchieved)
		{
			isAchieved = Achieved.Contains(name);
			return true;
		}

		public static bool SetAchievement(string name)
		{
			Achieved.Add(name);
			return true;
		}

		public static bool StoreStats()
		{
			Directory.CreateDirectory(StandInSettings.DataRoot);
			File.WriteAllLines(StatsFile, Achieved);
			return true;
		}

		internal static void DeliverPending()
		{
			if (!statsRequested)
				return;
			statsRequested = false;
			if (UserStatsReceived != null)
				UserStatsReceived();
		}
	}
}
