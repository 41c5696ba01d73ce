// Plain stand-in for the game server (port 9386) and the game's graphics server (port 9387),
// which are not part of this project. The game's rules are not rebuilt: it keeps just enough of a
// world for the robot program to run and be watched. One robot is driven by a client; the other
// robots, the munitions and our robot's health are set by console commands. Loopback only.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameServer
{
    public class Server : IDisposable
    {
        public const int GamePort = 9386;
        public const int GraphicsPort = 9387;
        public const int StartMoney = 10000;

        public readonly object sync = new object();
        private readonly double width, height, startX, startY;
        private readonly string svgPath;
        private readonly TextWriter log;
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private Timer ticker;
        private double lastStep;
        private long lastReport;

        // our robot
        public int robotId;
        public bool entered;
        public int money;
        public double x, y, orientation, throttle, health = 100, charge;
        // time, x, y and heading of each shot fired
        public readonly List<double[]> shots = new List<double[]>();

        // the world typed at the console: id -> x, y (and orientation for robots)
        public readonly SortedDictionary<int, double[]> robots = new SortedDictionary<int, double[]>();
        public readonly SortedDictionary<int, double[]> munitions = new SortedDictionary<int, double[]>();

        // latest SVG element of each graphics id
        public readonly SortedDictionary<int, string> shapes = new SortedDictionary<int, string>();

        public Server(double width, double height, double startX, double startY, string svgPath, TextWriter log)
        {
            this.width = width;
            this.height = height;
            this.startX = x = startX;
            this.startY = y = startY;
            this.svgPath = svgPath;
            this.log = log;
        }

        public double Time { get { return clock.Elapsed.TotalSeconds; } }

        public void Start()
        {
            Listen(GamePort, ServeGame);
            Listen(GraphicsPort, ServeGraphics);
            ticker = new Timer(_ => Tick(), null, 50, 50);
        }

        private void Listen(int port, Action<TextReader, TextWriter> serve)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            listeners.Add(listener);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        lock (sync)
                            clients.Add(client);
                        new Thread(() => Serve(client, serve)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        private static void Serve(TcpClient client, Action<TextReader, TextWriter> serve)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    serve(new StreamReader(stream), new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" });
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        private void ServeGame(TextReader reader, TextWriter writer)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
                writer.WriteLine(Answer(line));
            lock (sync)
                throttle = 0;  // the robot's program has gone
        }

        private void ServeGraphics(TextReader reader, TextWriter writer)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                try
                {
                    Draw(line);
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) { }
            }
        }

        private static double[] Numbers(string[] words)
        {
            return words.Skip(1).Select(w => double.Parse(w, CultureInfo.InvariantCulture)).ToArray();
        }

        private static string Format(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        // "OK" and the ID and values of each robot or munition
        private static string Sensed(SortedDictionary<int, double[]> things)
        {
            return "OK" + string.Concat(things.Select(t => " " + t.Key + " " + string.Join(" ", t.Value.Select(Format))));
        }

        /// <summary>
        /// Answers one call of the client: "OK" and its values, or "ERR" and the refusal.
        /// </summary>
        public string Answer(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string call = words.Length > 0 ? words[0] : "";
            lock (sync)
            {
                try
                {
                    Step();
                    if (call.StartsWith("Purchase"))
                    {
                        int price = (int)(10 * Numbers(words).Sum());
                        if (price > money)
                            return "ERR Not enough money for " + call + ": it costs " + price + ", " + money + " left";
                        money -= price;
                        return "OK";
                    }
                    switch (call)
                    {
                        case "CreateRobot":
                            robotId++;
                            money = StartMoney;
                            x = startX;
                            y = startY;
                            orientation = throttle = charge = 0;
                            health = 100;
                            entered = false;
                            return "OK " + robotId;
                        case "SetName":
                        case "SetOwner":
                        case "SetDesiredSensorOrientation":
                            return "OK";
                        case "GetMoney":
                            return "OK " + money;
                        case "EnterSimulation":
                            entered = true;
                            return "OK";
                        case "SetThrottle":
                            throttle = Numbers(words)[0];
                            return "OK";
                        case "SetDesiredOrientation":
                            orientation = Numbers(words)[0];
                            return "OK";
                        case "GetPlayingFieldSize":
                            return "OK " + Format(width) + " " + Format(height);
                        case "GetPosition":
                            return "OK " + Format(x) + " " + Format(y);
                        case "GetOrientation":
                            return "OK " + Format(orientation);
                        case "GetHealth":
                            return "OK " + Format(health);
                        case "GetWeaponCharge":
                            return "OK " + Format(charge);
                        case "FireWeapon":
                            shots.Add(new double[] { Time, x, y, orientation });
                            charge = 0;
                            log.WriteLine(FormattableString.Invariant(
                                $"fire t={Time:0.0} at ({x:0.00},{y:0.00}) heading {orientation:0.00}"));
                            return "OK";
                        case "GetSensedRobots":
                            return Sensed(robots);
                        case "GetSensedMunitions":
                            return Sensed(munitions);
                        default:
                            return "ERR Unknown call " + call;
                    }
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
                {
                    return "ERR Bad arguments to " + call;
                }
            }
        }

        /// <summary>
        /// Moves our robot throttle/100 units a second along its orientation, kept inside the field,
        /// and charges the weapon to 100 in two seconds.
        /// </summary>
        private void Step()
        {
            double now = Time;
            double dt = now - lastStep;
            lastStep = now;
            if (!entered)
                return;
            double speed = throttle / 100 * dt;
            x = Math.Clamp(x + speed * Math.Cos(orientation), -width / 2, width / 2);
            y = Math.Clamp(y + speed * Math.Sin(orientation), -height / 2, height / 2);
            charge = Math.Min(100, charge + 50 * dt);
        }

        private void Tick()
        {
            lock (sync)
            {
                Step();
                long second = (long)Time;
                if (second == lastReport)
                    return;
                lastReport = second;
                log.WriteLine(Status());
                WriteSvg();
            }
        }

        public string Status()
        {
            lock (sync)
                return FormattableString.Invariant(
                    $"t={Time:0} pos=({x:0.00},{y:0.00}) orient={orientation:0.00} throttle={throttle:0} health={health:0} charge={charge:0} shots={shots.Count}");
        }

        /// <summary>
        /// A console command: robot ID X Y ORIENTATION, munition ID X Y, remove ID or health H.
        /// </summary>
        public void Command(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            lock (sync)
            {
                try
                {
                    double[] n = Numbers(words);
                    switch (words.Length > 0 ? words[0] : "")
                    {
                        case "robot":
                            robots[(int)n[0]] = new double[] { n[1], n[2], n[3] };
                            return;
                        case "munition":
                            munitions[(int)n[0]] = new double[] { n[1], n[2] };
                            return;
                        case "remove":
                            robots.Remove((int)n[0]);
                            munitions.Remove((int)n[0]);
                            return;
                        case "health":
                            health = n[0];
                            return;
                    }
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) { }
                log.WriteLine("usage: robot ID X Y ORIENTATION | munition ID X Y | remove ID | health H");
            }
        }

        /// <summary>
        /// Keeps the latest shape of each id as an SVG element: "Circle id x y radius lineWidth r g b",
        /// "Rectangle id x y width height rotation lineWidth r g b" or "Line id x1 y1 x2 y2 lineWidth r g b".
        /// </summary>
        private void Draw(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            double[] n = Numbers(words);
            string s = FormattableString.Invariant(
                $"id=\"g{n[0]}\" fill=\"none\" stroke=\"rgb({n[^3]},{n[^2]},{n[^1]})\" stroke-width=\"{n[^4] / 40}\"");
            string shape;
            switch (words[0])
            {
                case "Circle":
                    shape = FormattableString.Invariant($"<circle {s} cx=\"{n[1]}\" cy=\"{n[2]}\" r=\"{n[3]}\"/>");
                    break;
                case "Rectangle":
                    shape = FormattableString.Invariant(
                        $"<rect {s} x=\"{n[1] - n[3] / 2}\" y=\"{n[2] - n[4] / 2}\" width=\"{n[3]}\" height=\"{n[4]}\" transform=\"rotate({n[5] * 180 / Math.PI} {n[1]} {n[2]})\"/>");
                    break;
                case "Line":
                    shape = FormattableString.Invariant($"<line {s} x1=\"{n[1]}\" y1=\"{n[2]}\" x2=\"{n[3]}\" y2=\"{n[4]}\"/>");
                    break;
                default:
                    return;
            }
            lock (sync)
                shapes[(int)n[0]] = shape;
        }

        private void WriteSvg()
        {
            if (shapes.Count == 0)
                return;
            string svg = FormattableString.Invariant(
                $"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"{-width / 2 - 1} {-height / 2 - 1} {width + 2} {height + 2}\" width=\"{40 * (width + 2)}\" height=\"{40 * (height + 2)}\">\n")
                + FormattableString.Invariant($"<rect x=\"{-width / 2 - 1}\" y=\"{-height / 2 - 1}\" width=\"{width + 2}\" height=\"{height + 2}\" fill=\"white\"/>\n")
                + string.Concat(shapes.Values.Select(s => s + "\n")) + "</svg>\n";
            File.WriteAllText(svgPath + ".tmp", svg);
            File.Move(svgPath + ".tmp", svgPath, true);
        }

        public void Dispose()
        {
            ticker?.Dispose();
            lock (sync)
            {
                listeners.ForEach(l => l.Stop());
                clients.ForEach(c => c.Close());
            }
        }
    }
}
