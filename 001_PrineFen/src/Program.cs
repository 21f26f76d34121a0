using System;
using System.IO;

namespace PrineFen
{
	public static class Program
	{
		// Set when the sign-in service delivers the player's stats (SceneAchievements reads them).
		public static bool userStatsReceived;
		// Set when the sign-in service has a new avatar picture (the lobby and the map editor redraw).
		public static bool newAvatarAvailable;

		[STAThread]
		static void Main(string[] args)
		{
			// Content and the data folders are found relative to the game's own folder.
			Directory.SetCurrentDirectory(AppContext.BaseDirectory);
			Steamworks.SteamUserStats.UserStatsReceived += () => userStatsReceived = true;
			using (Hartacon game = new Hartacon())
			{
				game.Run();
			}
		}
	}
}
