/*
 * Tests the gravity engine through its public members by setting up points or walls, calling
 * update with a position and a time, and checking the summed forces, the expired points and the
 * dense point. Each test builds a new engine, so no state carries over from one test to another.
 * The expected forces are exact, compared to nine decimal places.
 */
using System.Collections;
using GravityEngine;
using GravMaths;
using Xunit;

namespace SimpleRobotNet.Tests
{
    public class GravityEngineTests
    {
        [Fact]
        public void UpdateSumsThePullOfRepellersAndAttractors()
        {
            AGravEngine engine = new AGravEngine();
            engine.addPoint(new GravPoint(15, 5, -100));  // 10 to the right, pushes left
            engine.addPoint(new GravPoint(5, 15, 100));   // 10 above, pulls up

            engine.update(5, 5, 0);

            // The expected values fit a pull of strength over squared distance along the line to
            // the point: 100 / 10² = 1, and the repeller's -100 gives -1 in x.
            Assert.Equal(-1, engine.getXForce(), 9);
            Assert.Equal(1, engine.getYForce(), 9);
        }

        [Fact]
        public void PointAtTheCurrentPositionAddsNoForce()
        {
            AGravEngine engine = new AGravEngine();
            engine.addPoint(new GravPoint(1, 1, -100));
            engine.addPoint(new GravPoint(1, 11, 100));

            // The repeller sits on the robot's own position, so only the attractor 10 above
            // counts: x stays 0 and y is 1.
            engine.update(1, 1, 0);

            Assert.Equal(0, engine.getXForce(), 9);
            Assert.Equal(1, engine.getYForce(), 9);
        }

        [Fact]
        public void UpdateReturnsAndRemovesExpiredPointsOnly()
        {
            AGravEngine engine = new AGravEngine();
            // With the extra arguments 10 and 20, the point is still present at time 30 and gone
            // at 31.
            GravPoint shortLived = new GravPoint(15, 5, -100, 10, 20);
            GravPoint permanent = new GravPoint(5, 15, 100);
            engine.addPoint(shortLived);
            engine.addPoint(permanent);

            Assert.Empty(engine.update(5, 5, 30));
            Assert.Equal(2, engine.getNumPoints());

            ArrayList expired = engine.update(5, 5, 31);
            Assert.Equal(new object[] { shortLived }, expired.ToArray());
            Assert.Equal(new object[] { permanent }, engine.gravPoints.ToArray());
            // With the repeller gone, only the attractor straight above is left, so x falls to 0.
            Assert.Equal(0, engine.getXForce(), 9);

            // The expired point was already taken out by update, so removing it again reports
            // false.
            Assert.False(engine.removePoint(shortLived));
            Assert.True(engine.removePoint(permanent));
            Assert.Equal(0, engine.getNumPoints());
        }

        [Fact]
        public void DensePointIsTheMeanOfTheRobotPoints()
        {
            AGravEngine engine = new AGravEngine();
            engine.addPoint(new GravPoint(2, 4, -10) { robot = true });
            engine.addPoint(new GravPoint(4, 8, -10) { robot = true });
            engine.addPoint(new GravPoint(20, 20, -10));

            engine.update(1, 1, 0);

            // Only the two points marked as robots count: the mean of (2, 4) and (4, 8) is (3, 6),
            // and the point at (20, 20) is left out.
            Assert.Equal(2, engine.denseqty);
            Assert.Equal(3, engine.densePoint.x, 9);
            Assert.Equal(6, engine.densePoint.y, 9);
        }

        [Fact]
        public void WallsPushBackTowardTheMiddle()
        {
            AGravEngine engine = new AGravEngine(10, 10);
            engine.setWallForce(1);

            // At x = 1 the robot is near the left wall of a 10 × 10 field, so the push is to the
            // right. It sits at y = 5, midway between the walls, so there is no vertical push.
            engine.update(1, 5, 0);
            Assert.True(engine.getXForce() > 0.9);
            Assert.Equal(0, engine.getYForce(), 9);

            engine.update(5, 9, 0);
            Assert.True(engine.getYForce() < -0.9);
        }
    }
}
