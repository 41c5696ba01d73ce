/*
 * Checks the RobocodeUtils geometry helpers against hand-worked values, each compared to nine
 * decimal places.
 */
using System;
using RobotUtil;
using Xunit;

namespace SimpleRobotNet.Tests
{
    public class RobocodeUtilsTests
    {
        [Fact]
        public void DistIsEuclidean()
        {
            // The points differ by 3 in x and 4 in y, so the distance is sqrt(9 + 16) = 5.
            Assert.Equal(5, RobocodeUtils.dist(1, 1, 4, 5), 9);
        }

        [Fact]
        public void NormalizeWrapsFromBothSides()
        {
            // Headings wrap by whole turns: -0.5π gains 2π to give 1.5π, and 5π loses 4π to give
            // π. Bearings instead land around zero: 1.5π becomes -0.5π, and -3.5π becomes 0.5π.
            Assert.Equal(1.5 * Math.PI, RobocodeUtils.normalizeHeading(-0.5 * Math.PI), 9);
            Assert.Equal(Math.PI, RobocodeUtils.normalizeHeading(5 * Math.PI), 9);
            Assert.Equal(-0.5 * Math.PI, RobocodeUtils.normalizeBearing(1.5 * Math.PI), 9);
            Assert.Equal(0.5 * Math.PI, RobocodeUtils.normalizeBearing(-3.5 * Math.PI), 9);
        }

        [Fact]
        public void GetBearingIsMeasuredFromPlusYTowardPlusX()
        {
            // From (1, 1), a target straight up in +y gives 0, one to the right gives +π/2, and
            // one to the left gives -π/2.
            Assert.Equal(0, RobocodeUtils.getBearing(1, 1, 1, 3), 9);
            Assert.Equal(0.5 * Math.PI, RobocodeUtils.getBearing(1, 1, 3, 1), 9);
            Assert.Equal(-0.5 * Math.PI, RobocodeUtils.getBearing(1, 1, -1, 1), 9);
        }
    }
}
