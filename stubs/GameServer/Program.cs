// Stands in for the game's server process: starts the stand-in server and runs until killed.
namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string setting = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
			int port = string.IsNullOrEmpty(setting) ? 8400 : int.Parse(setting);
			Server server = Server.Start(port);
			Console.WriteLine("GameServer listening on 127.0.0.1:" + server.Port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
