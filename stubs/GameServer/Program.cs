/*
 * Stand-in for the game's server: starts Server on http://localhost:<port>/ with its data folder
 * (command line --port N --data DIR; defaults 18080 and the data folder copied beside the program)
 * and runs until the process is ended.
 */
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = 18080;
			string dataDir = Path.Combine(AppContext.BaseDirectory, "data");
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--port")
					port = int.Parse(args[i + 1]);
				else if (args[i] == "--data")
					dataDir = args[i + 1];
			}
			Server server = new Server(dataDir);
			server.Start(port);
			Console.WriteLine("game server stand-in on http://localhost:" + server.Port + "/, data " + Path.GetFullPath(dataDir));
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
