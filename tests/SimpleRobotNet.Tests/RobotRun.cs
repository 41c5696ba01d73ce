/*
 * Each test run builds one RobotRun. The constructor starts the server first and then launches the
 * robot, whose standard output a background thread copies into a shared buffer. Tests poll the
 * server's state through WaitFor and DistanceTo, both under server.sync. Dispose stops the process
 * before it joins the reader, then ends the server and removes the SVG file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using GameServer;
using RobotUtil;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleRobotNet.Tests
{
    /// <summary>
    /// The robot program run as a process, against the stand-in game server started in-process
    /// (field 20 x 10). The ports are fixed, so runs go one at a time; Dispose ends both.
    /// </summary>
    sealed class RobotRun : IDisposable
    {
        public readonly Server server;
        /// <summary>
        /// The Guid gives each run its own temporary SVG file, so runs do not overwrite one
        /// another's drawing.
        /// </summary>
        public readonly string svgPath = Path.Combine(Path.GetTempPath(), "robot-test-" + Guid.NewGuid() + ".svg");
        private readonly Process process;
        /// <summary>
        /// The reader thread and the test thread both use this buffer, so both lock on it.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();
        private readonly Thread reader;

        public RobotRun(string args, bool withServer = true, double startX = -5, double startY = -2)
        {
            // Without a server, server stays null. Only Dispose allows for that, through ?..
            if (withServer)
            {
                // The server is started before the process so it is already listening when the
                // robot connects.
                server = new Server(20, 10, startX, startY, svgPath, TextWriter.Null);
                server.Start();
            }
            ProcessStartInfo info = new ProcessStartInfo("dotnet",
                Path.Combine(AppContext.BaseDirectory, "SimpleRobotNet.dll") + " " + args)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            process = Process.Start(info);
            // The reader thread reads lines until ReadLine returns null at end of stream. This
            // keeps the redirected pipe drained while the robot runs.
            reader = new Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                    lock (output)
                        output.AppendLine(line);
            });
            reader.Start();
        }

        public string Output { get { lock (output) return output.ToString(); } }

        public bool Exited()
        {
            // This is true only if the robot exits within 20 seconds and the reader then finishes
            // within 5 more. Output is then complete.
            return process.WaitForExit(20000) && reader.Join(5000);
        }

        /// <summary>
        /// Polls until the condition holds, under the server's lock, and fails after the timeout.
        /// </summary>
        public void WaitFor(string what, double seconds, Func<Server, bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                // The condition is evaluated under the server's lock so it sees a consistent
                // state. The lock is released before sleeping, so the server can progress.
                lock (server.sync)
                    if (condition(server))
                        return;
                // On timeout, the message includes the server status and everything the robot has
                // printed so far.
                Assert.True(watch.Elapsed.TotalSeconds < seconds,
                    "Timed out waiting for " + what + "; " + server.Status() + "; robot printed: " + Output);
                Thread.Sleep(20);
            }
        }

        public double DistanceTo(double x, double y)
        {
            lock (server.sync)
                return RobocodeUtils.dist(server.x, server.y, x, y);
        }

        public void Dispose()
        {
            // The process is killed only if it is still running. Waiting and joining afterwards
            // ensure the reader is finished before the process and server are disposed.
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
            reader.Join();
            process.Dispose();
            server?.Dispose();
            File.Delete(svgPath);
        }
    }
}
