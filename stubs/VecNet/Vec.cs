// Stand-in for the game's own 2-D vector library (VecNet), which is not part of this project.
// It holds only what the project's code uses.
using System;

namespace VecNet
{
    public class Vec
    {
        public double x;
        public double y;

        public Vec(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vec operator +(Vec a, Vec b) { return new Vec(a.x + b.x, a.y + b.y); }

        public static Vec operator -(Vec a, Vec b) { return new Vec(a.x - b.x, a.y - b.y); }

        /// <summary>
        /// The vector's angle from +x toward +y, in -π..π.
        /// </summary>
        public double GetAngle() { return Math.Atan2(y, x); }
    }
}
