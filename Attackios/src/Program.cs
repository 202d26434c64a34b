/*
 * Picks a mode from the command-line arguments. With "server" it starts a ShareServer on the fixed
 * port, has the game initialize, passes its world to Flush, echoes the server log to the console,
 * then loops forever calling ServerTick with a 10 ms sleep between ticks. With "client NAME" it
 * connects a ShareClient to the same port and runs the matchmaking window with that name. Each
 * tick updates the server before the game.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using ShareLib;

namespace Attackios
{
    /// <summary>
    /// The game's two starts: "server" hosts the world, "client NAME" joins it as a player.
    /// </summary>
    public static class Program
    {
        public const int Port = 6696;

        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "server")
            {
                var game = new AttackiosGame();
                var server = StartServer(game, Port);
                // Prints the messages already in the log; the handler attached next prints the
                // ones added afterwards.
                server.log.messages.ForEach(Console.WriteLine);
                server.log.MessageAdded += (color, text) => Console.WriteLine(text);
                while (true)
                {
                    ServerTick(server, game);
                    Thread.Sleep(10);
                }
            }
            else if (args.Length == 2 && args[0] == "client")
            {
                var client = new ShareClient();
                client.Connect(Port);
                Application.Run(new MatchmakingScreen(client, args[1]));
            }
            else
                Console.WriteLine("Usage: Attackios.exe server | Attackios.exe client NAME");
        }

        /// <summary>
        /// Starts a server that shares the game's world.
        /// </summary>
        public static ShareServer StartServer(AttackiosGame game, int port)
        {
            var server = new ShareServer();
            server.Start(port);
            // Initialize runs after Start and before Flush, so Flush receives the initialized
            // world.
            game.Initialize();
            server.Flush(game.world);
            return server;
        }

        public static void ServerTick(ShareServer server, AttackiosGame game)
        {
            server.Update();
            game.Update();
        }
    }
}
