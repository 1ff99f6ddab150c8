// Stand-in for the multiplayer game server: a plain server on 127.0.0.1 that speaks the client's framing.
// Start it before the host: dotnet run --project stubs/MultiplayerServer -- <port>
using System;
using System.Threading;

namespace MultiplayerServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 0;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: MultiplayerServer <port>");
                Environment.Exit(2);
            }

            using GameServer server = new GameServer(port);
            Console.WriteLine($"[Server] listening on 127.0.0.1:{server.Port}");
            using ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
        }
    }
}
