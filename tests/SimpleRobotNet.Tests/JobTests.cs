using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GameServer;
using RobotUtil;
using Xunit;

namespace SimpleRobotNet.Tests
{
    /// <summary>
    /// Each job of the robot run through the program against the stand-in, whose world the test
    /// sets. The robot starts at -5,-2 on a 20 x 10 field; its nearest corner attractor is -7,-2.
    /// </summary>
    public class JobTests
    {
        // a shot (time, x, y, heading) within 45° of x,y and a squared distance under maxSquared
        private static bool Aims(double[] shot, double x, double y, double maxSquared)
        {
            double dx = x - shot[1], dy = y - shot[2];
            return Math.Abs(RobocodeUtils.normalizeBearing(Math.Atan2(dy, dx) - shot[3])) < Math.PI / 4 + 0.02
                && dx * dx + dy * dy < maxSquared;
        }

        private static bool Repeller(Server s, double x, double y)
        {
            return s.shapes.Values.Any(v => v.StartsWith("<circle") && v.Contains("rgb(0,200,0)")
                && v.Contains(FormattableString.Invariant($"cx=\"{x}\" cy=\"{y}\"")));
        }

        [Fact]
        public void SearchHeadsForTheNearestCornerAttractor()
        {
            using (RobotRun run = new RobotRun("/s localhost", startX: 4, startY: 1))
                run.WaitFor("the corner attractor at 7,2", 15, s => run.DistanceTo(7, 2) < 0.05);
        }

        [Fact]
        public void KeepsOffASensedRobotAndFiresAtItWhenAligned()
        {
            using (RobotRun run = new RobotRun("/s localhost"))
            {
                run.server.Command("robot 7 -6.5 -2 0");  // on the straight way to the corner
                double detour = 0;
                run.WaitFor("the corner past the robot", 20, s =>
                {
                    detour = Math.Max(detour, Math.Abs(s.y + 2));
                    return run.DistanceTo(-7, -2) < 0.05 && s.shots.Count > 0;
                });
                Assert.True(detour > 0.5, "went at most " + detour + " round the sensed robot");
                lock (run.server.sync)
                    Assert.All(run.server.shots, shot => Assert.True(Aims(shot, -6.5, -2, 5.2)));
            }
        }

        [Fact]
        public void MunitionsPlaceShortLivedRepellersAlongTheirPath()
        {
            using (RobotRun run = new RobotRun("/s localhost /d 1"))
            {
                run.WaitFor("the simulation", 20, s => s.entered);
                run.server.Command("munition 3 4.5 0.5");
                run.WaitFor("a repeller at the first sighting", 5, s => Repeller(s, 4.5, 0.5));
                run.server.Command("munition 3 5.5 1");
                run.WaitFor("repellers along the path to the edge", 5, s => Repeller(s, 6.5, 1.5)
                    && Repeller(s, 7.5, 2) && Repeller(s, 8.5, 2.5) && Repeller(s, 9.5, 3));
                // the robot erases every point before it draws it again: gone means unseen for 0.5 s
                Stopwatch unseen = Stopwatch.StartNew();
                run.WaitFor("the repellers to expire", 6, s =>
                {
                    if (Repeller(s, 4.5, 0.5) || Repeller(s, 9.5, 3))
                        unseen.Restart();
                    return unseen.Elapsed.TotalSeconds > 0.5;
                });
                run.server.Command("munition 3 3.5 3.5");
                unseen.Restart();
                run.WaitFor("a later sighting to be ignored", 2, s =>
                {
                    Assert.False(Repeller(s, 3.5, 3.5), "a munition seen twice is ignored");
                    return unseen.Elapsed.TotalSeconds > 1;
                });
            }
        }

        [Fact]
        public void HealthLossRepelsAndALoneRobotIsPursued()
        {
            using (RobotRun run = new RobotRun("/s localhost"))
            {
                run.server.Command("robot 7 -9 -4 -1.5708");  // facing away from us
                run.WaitFor("the corner attractor", 15, s => run.DistanceTo(-7, -2) < 0.05);
                run.server.Command("health 80");

                // at 30 s: a speculative shot toward the centre, and the health sample
                run.WaitFor("the speculative shot", 40, s => s.shots.Count > 0);
                lock (run.server.sync)
                    Assert.True(Aims(run.server.shots[0], 0, 0, 100)
                        && RobocodeUtils.dist(run.server.shots[0][1], run.server.shots[0][2], -7, -2) < 0.05);
                run.WaitFor("a move off the spot where health was lost", 15, s => run.DistanceTo(-7, -2) > 1);

                // from 50 s the lone robot faces us across ±180°: heading 225° (in 0..360°), and
                // -135° from it to us. In pursuit, from 60 s, it is not charged but fired at
                // within a squared distance of 10.
                run.WaitFor("50 s", 25, s => s.Time > 50);
                double ex = run.server.x + 2, ey = run.server.y + 2;
                run.server.Command(FormattableString.Invariant($"robot 7 {ex} {ey} {1.25 * Math.PI}"));
                run.WaitFor("66 s", 20, s =>
                {
                    Assert.True(run.DistanceTo(ex, ey) > 1, "charged a robot that faces it");
                    return s.Time > 66;
                });
                lock (run.server.sync)
                    Assert.Contains(run.server.shots, shot => shot[0] > 50 && Aims(shot, ex, ey, 10.2)
                        && !Aims(shot, ex, ey, 5) && !Aims(shot, 0, 0, 1000));

                // turned away, it is charged; with a second robot sensed, back to search
                run.server.Command(FormattableString.Invariant($"robot 7 {ex} {ey} {0.25 * Math.PI}"));
                run.WaitFor("the charge", 10, s => run.DistanceTo(ex, ey) < 0.3);
                run.server.Command("robot 8 8 4 0");
                run.WaitFor("the return to search", 10, s => run.DistanceTo(ex, ey) > 2);
            }
        }

        [Fact]
        public void DebugGraphicsDrawTheFieldInTheSvgFile()
        {
            using (RobotRun run = new RobotRun("/s localhost /d 1"))
            {
                run.server.Command("robot 7 3 4 0");
                string[] shapes =
                {
                    "<rect id=\"g1\" [^>]*rgb\\(0,0,139\\)[^>]* x=\"-10\" y=\"-5\" width=\"20\" height=\"10\"",
                    "<rect [^>]*rgb\\(0,200,0\\)[^>]* x=\"2.5\" y=\"3.5\" width=\"1\" height=\"1\"",  // the robot
                    "<circle id=\"g9999\" [^>]* cx=\"3\" cy=\"4\"",  // the dense point
                    "<line id=\"g9987\"",  // the steering line
                };
                // repellers green, the nearest corner's attractor blue and thick, the others thin
                run.WaitFor("the field in the SVG file", 15, s =>
                {
                    string svg = File.Exists(run.svgPath) ? File.ReadAllText(run.svgPath) : "";
                    return shapes.All(shape => Regex.IsMatch(svg, shape))
                        && Regex.Matches(svg, "<circle [^>]*rgb\\(0,200,0\\)").Count > 80
                        && Regex.Matches(svg, "<circle [^>]*rgb\\(0,0,200\\)\" stroke-width=\"0.05\"").Count == 1
                        && Regex.Matches(svg, "<circle [^>]*rgb\\(0,0,200\\)\" stroke-width=\"0.025\"").Count == 3;
                });
            }
        }
    }
}
