// Console of the stand-in game server: starts it with its settings, then reads world commands.
using System;
using System.Globalization;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            double width = 20, height = 10, x = -5, y = -2;
            string svg = "graphics.svg";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--width": width = double.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--height": height = double.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--x": x = double.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--y": y = double.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--svg": svg = value; break;
                    default: throw new ArgumentException("Unknown setting " + args[i]);
                }
            }

            Server server = new Server(width, height, x, y, svg, Console.Out);
            server.Start();
            Console.WriteLine("Game server on 127.0.0.1:{0}, graphics on {1} (written to {2}); field {3} x {4}",
                Server.GamePort, Server.GraphicsPort, svg, width, height);
            Console.WriteLine("Commands: robot ID X Y ORIENTATION | munition ID X Y | remove ID | health H");
            string line;
            while ((line = Console.ReadLine()) != null)
                server.Command(line);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
