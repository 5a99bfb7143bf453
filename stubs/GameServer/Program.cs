// Stand-in for the game's own servers: the console start.
// GameServer <port> [--editor-login <login> --editor-password <password>]
// listens on 127.0.0.1:<port> until Ctrl+C; the level editor's login and password are those given here.
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: GameServer <port> [--editor-login <login> --editor-password <password>]");
				return 2;
			}
			string login = null;
			string password = null;
			for (int i = 1; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--editor-login") login = args[i + 1];
				else if (args[i] == "--editor-password") password = args[i + 1];
			}

			Server server = new Server();
			if (login != null && password != null)
			{
				server.AddEditorUser(login, password);
			}
			server.Start(port);
			Console.WriteLine("game server stand-in on http://127.0.0.1:" + server.Port);
			Console.WriteLine("UNITY_HOSTS=" + server.UnityHosts);

			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			stop.WaitOne();
			server.Stop();
			return 0;
		}
	}
}
