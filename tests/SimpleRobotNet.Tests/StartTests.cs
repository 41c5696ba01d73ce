/*
 * Launches the robot process and checks both a normal start against the server and start failures
 * that print the exception.
 */
using Xunit;

namespace SimpleRobotNet.Tests
{
    public class StartTests
    {
        [Fact]
        public void ConnectsBuysItsEquipmentAndMoves()
        {
            using (RobotRun run = new RobotRun("/s localhost"))
            {
                // The robot must have entered and moved more than 0.5 from (-5, -2), the default
                // start position of RobotRun, within 20 seconds.
                run.WaitFor("a move", 20, s => s.entered && run.DistanceTo(-5, -2) > 0.5);
                // $10000 minus $6800 remaining means the equipment cost $3200.
                Assert.Contains("Robot ID is 1\nRobot has $10000 to spend on equipment\n" +
                    "Robot has $6800 remaining after purchasing equipment", run.Output);
            }
        }

        [Theory]
        [InlineData("/s", "Expected an even number of arguments")]
        [InlineData("/x 1", "Invalid argument /x")]
        [InlineData("/s localhost", "Connection refused")]
        public void BadStartPrintsTheException(string args, string message)
        {
            // With no server, "/s localhost" has nothing to connect to, so the connection is
            // refused.
            using (RobotRun run = new RobotRun(args, withServer: false))
            {
                // Each bad start must end the robot process on its own before the output is
                // checked.
                Assert.True(run.Exited());
                Assert.Contains("An exception occurred: " + message, run.Output);
            }
        }
    }
}
