/*
 * Static geometry helpers: Euclidean distance, angle wrapping and the bearing between two points.
 */
using System;

namespace RobotUtil
{
    public class RobocodeUtils
    {
        public static double TWO_PI = Math.PI * 2;
        public static double HALF_PI = Math.PI / 2;
        
        private RobocodeUtils() {}
        
        public static double dist(double x1, double y1, double x2, double y2) {
        	return Math.Sqrt((x1-x2) * (x1-x2) + (y1-y2) * (y1-y2));
        }
        
        /// <summary>
        /// Wraps the angle into 0..2π with both ends included, so 2π itself stays unchanged.
        /// </summary>
        public static double normalizeHeading(double ang) {
            while (ang < 0)
                ang += TWO_PI;
            while (ang > TWO_PI)
                ang -= TWO_PI;
            
            return ang;
        }
        
        public static double normalizeBearing(double ang) {
            while (ang < -Math.PI)
                ang += TWO_PI;
            while (ang > Math.PI)
                ang -= TWO_PI;
        
            return ang;
        }
        
        /// <summary>
        /// The angle is measured from the +y axis toward +x, so a target straight along +x gives
        /// π/2. Callers take sin for x and cos for y.
        /// </summary>
        public static double getBearing(double x1, double y1, double x2, double y2) {
            double xo = x2-x1;
            double yo = y2-y1;
            return Math.Atan2(xo, yo);
        }
    }
}
