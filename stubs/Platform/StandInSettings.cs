// Part of the stand-ins for outside code: where the sign-in and storage stand-ins keep their files.
using System;
using System.IO;

namespace Steamworks
{
	public static class StandInSettings
	{
		// PRINEFEN_SAVE_DIR, or a folder in the user's local application data.
		public static string DataRoot
		{
			get
			{
				string setting = Environment.GetEnvironmentVariable("PRINEFEN_SAVE_DIR");
				if (!string.IsNullOrEmpty(setting))
					return setting;
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "PrineFen", "SavedGames");
			}
		}
	}
}
