// Stand-in for the online game server (see GameServer.cs): starts it on 127.0.0.1.
// Port: the first argument, or the setting PRINEFEN_PORT, or 8080.
// Login password: the setting PRINEFEN_LOGIN_SECRET (the one the game answers the challenge with).
using System;
using System.Threading;

namespace GameServer
{
	static class Program
	{
		static int Main(string[] args)
		{
			string secret = Environment.GetEnvironmentVariable("PRINEFEN_LOGIN_SECRET");
			string portSetting = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PRINEFEN_PORT");
			int port = 8080;
			if (string.IsNullOrEmpty(secret) || (!string.IsNullOrEmpty(portSetting) && !int.TryParse(portSetting, out port)))
			{
				Console.Error.WriteLine("usage: PRINEFEN_LOGIN_SECRET=<password> GameServer [port]");
				return 2;
			}
			new Server(secret).Start(port);
			Console.WriteLine("Game server stand-in listening on http://127.0.0.1:" + port + "/Server.aspx");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
