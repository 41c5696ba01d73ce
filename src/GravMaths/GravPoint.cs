/*
 * Holds one point of a gravity field: a position, a signed strength, an optional creation time and
 * lifetime, and a flag and ID that tie it to a sensed robot.
 */
namespace GravMaths
{
    public class GravPoint
    {
        public int robotID = -1;
        public bool robot = false;
        public double x = 0;
        public double y = 0;
        public double strength = 0;
        public long ctime = 0;
        public long life = 0;
        
        public GravPoint() {}
        
        public GravPoint(double x, double y, double strength) {
            this.x = x;
            this.y = y;
            this.strength = strength;
        }
        
        public GravPoint(double x, double y, double strength, long ctime, long life) {
            this.x = x;
            this.y = y;
            this.strength = strength;
            this.ctime = ctime;
            this.life = life;
        }
        
        /// <summary>
        /// A life of 0 never expires. Otherwise the point expires once time passes ctime + life:
        /// with ctime 10 and life 20 it expires at time 31, not at 30.
        /// </summary>
        public bool update(long time) {
            if (life != 0 && ctime + life < time)
                return true;
            return false;
        }
    }
}
