/*
 * Drives one robot with an anti-gravity field. Repelling points sit along the border, around the
 * center, at enemies, along munition paths and where health dropped, and one attracting point is
 * active near the nearest corner. Main parses arguments, connects, buys equipment, enters the
 * simulation, builds the field and loops forever. Each tick, UpdateRobotState sends the throttle
 * cached on the previous tick, reads the sensors, the time and the position, and lets the engine
 * compute forces. Then SearchTarget or PursuitTarget adds points, may fire, and steers along the
 * net force or straight at a lone enemy.
 */
using System;
using System.Collections;

using RobotUtil;
using VecNet;
using GravMaths;
using GravityEngine;
using ControllerNet;
using GraphicsNet;

namespace SimpleRobotNet
{
	class SimpleRobot : Controller
	{
        // characteristic of the field. Indicate if a robot should increase or decrease its distant
        //   from the wall
        private const double NEAR_WALL_TOLERANCE = 3.0;
        private const double TOLERANCE = 0.01;

        // graphic ids for the graphics handler
        private static int GRAPHIC_ID_PLAYING_FIELD = 1;
        private static int GRAPHIC_ID_ROBOT = 2;
        private static int GRAPHIC_ID_SEARCH_TARGET = 3;
        private static int GRAPHIC_ID_ENEMY = 4;

        /// <summary>
        /// Search is the start state. HandleSensedRobots switches to pursuit, and PursuitTarget
        /// switches back.
        /// </summary>
        enum AI_STATE { AI_SEARCH, AI_PURSUIT, };
        private AI_STATE robotstate = AI_STATE.AI_SEARCH;

        /// <summary>
        /// Fixed when the robot object is constructed. Point lifetimes and the 30-second checks all
        /// use elapsedtime, which is counted from here.
        /// </summary>
        private DateTime starttime = DateTime.Now; 

        private long elapsedtime = 0;

        private Vec currentPos = new Vec(0, 0);

        private double fieldwidth = 0;
        private double fieldheight = 0;
        /// <summary>
        /// porient keeps the previous tick's orientation, so the debug heading line is redrawn only
        /// after a change of more than 0.1 rad.
        /// </summary>
        private double orient = 0;
        private double porient = 0;
        /// <summary>
        /// Health samples taken by HandleHealth. Both start at 100, so the first comparison is
        /// against that value.
        /// </summary>
        private double phealth = 100;
        private double chealth = 100;

        /// <summary>
        /// -1 means the charge has not been read this tick. UpdateRobotState resets it, and
        /// CacheGetWeaponCharge fills it at most once per tick.
        /// </summary>
        private double firecharge = 0;

        /// <summary>
        /// Set during seconds divisible by 30 and kept until a blind shot at the field center
        /// actually fires.
        /// </summary>
        private bool tryluck = false;
        /// <summary>
        /// Throttle cache: a value stored in one tick is sent at the start of the next
        /// UpdateRobotState, which then clears the flag.
        /// </summary>
        private bool throttleReady = false;
        private double throttleVal = -1;

        /// <summary>
        /// Starting strengths. InitializeGravity replaces all six with values scaled to the field
        /// size.
        /// </summary>
        public double REPEL_LOW    = -1.0;
        public double REPEL_MEDIUM = -5.0;
        public double REPEL_HIGH   = -10.0;
        public double ATTRACT_LOW  = 1;
        public double ATTRACT_MEDIUM = 5;
        public double ATTRACT_HIGH = 10;

        /// <summary>
        /// Maps a robot ID to that robot's current point, so a new sighting replaces the old point
        /// instead of adding a second one. Entries are dropped when the engine expires their point.
        /// EnemyHistory keeps every enemy point in sighting order for OneOnOne.
        /// </summary>
        Hashtable EnemyLastSensed = new Hashtable();
        ArrayList EnemyHistory = new ArrayList();

        /// <summary>
        /// Keyed "A"+ID after a munition's first sighting and "AA"+ID once its path has been
        /// projected. A munition with an "AA" key is ignored from then on.
        /// </summary>
        Hashtable MunitionsLastSensed = new Hashtable();

        ArrayList srobots;
        ArrayList smunitions;

        /// <summary>
        /// The four inset corner attractors. They also live in GravEng, and UpdateAttractiveRegions
        /// changes their strengths in place.
        /// </summary>
        ArrayList attractPoints = new ArrayList();
        /// <summary>
        /// Geometry ID mapped to the position of each shape drawn on the previous debug_DrawPoints
        /// call.
        /// </summary>
        Hashtable debugPoints = new Hashtable();

        /// <summary>
        /// Built with the parameterless constructor, so width, height and wall force are 0. The
        /// border is modeled by the repel points from InitializeGravity instead.
        /// </summary>
        GravityEngine.AGravEngine GravEng = new GravityEngine.AGravEngine();
        /// <summary>
        /// Created only when debugGraphics is on, and each drawing call is guarded by that flag.
        /// </summary>
        GraphicsNet.Graphics graphics;

        bool debugGraphics;

        public SimpleRobot()
        {
        }

        /// <summary>
        /// Outputs the cached throttle and whether one was set since the last UpdateRobotState.
        /// </summary>
        private bool GetCacheThrottle(out double val)
        {
            val = throttleVal;
            return throttleReady;
        }

        /// <summary>
        /// A later call in the same tick overwrites an earlier one, so only the last value is sent.
        /// </summary>
        private void SetCacheThrottle(double val)
        {
            throttleReady = true;
            throttleVal = val;
        }

        private void UpdateRobotState()
        {
            // Sent before anything else, so the previous tick's choice applies before new sensing.
            if (throttleReady)
            {
                SetThrottle(throttleVal);
            }
            srobots = GetSensedRobots();
            smunitions = GetSensedMunitions();


            DateTime current = DateTime.Now;
            TimeSpan ctime = current - starttime;

            // Truncated to whole seconds, so every tick within one second sees the same value. The
            // elapsedtime % 30 checks therefore hold for every tick during seconds 30, 60 and so
            // on.
            elapsedtime = (long)ctime.TotalSeconds;

            // update my current location
            currentPos = GetPosition();

            // Points that expire here are also removed from EnemyLastSensed, by their robot-ID key.
            ArrayList points = GravEng.update(currentPos.x, currentPos.y, elapsedtime);

            // clear computed points from our probabilistic pruner
            for (int i = 0; i < points.Count; i++)
                EnemyLastSensed.Remove(((GravPoint)points[i]).robotID);

            if (debugGraphics)
                debug_DrawPoints();

            // retrieve current orientation
            porient = orient;
            orient = GetOrientation();

            // reset firecharge
            firecharge = -1;
            // Cleared after the send above, so a throttle must be cached again this tick to be
            // sent next tick.
            throttleReady = false;
        }

        /// <summary>
        /// Zeroes every corner attractor and then gives ATTRACT_HIGH to the one nearest the current
        /// position, using squared distance. The robot is pulled only toward its closest corner.
        /// </summary>
        private void UpdateAttractiveRegions()
        {
            int index = 0;
            double minDist = 0;
            for (int i = 0; i < attractPoints.Count; i++)
            {
                GravPoint p = ((GravPoint) attractPoints[i]);
                GravEng.removePoint(p);

                double dist = (currentPos.x - p.x) * (currentPos.x - p.x) +
                    (currentPos.y - p.y) * (currentPos.y - p.y);

                if (i == 0 || dist < minDist)
                {
                    minDist = dist;
                    index = i;
                }

                // The strength change is made on the shared object. The remove and add only move
                // it to the end of the engine's list.
                p.strength = 0;
                GravEng.addPoint(p);
            }

            // Ties keep the earliest point because the comparison is strict. attractPoints must be
            // non-empty, which InitializeGravity ensures.
            GravPoint sp = ((GravPoint)attractPoints[index]);
            GravEng.removePoint(sp);
            sp.strength = ATTRACT_HIGH;
            GravEng.addPoint(sp);

        }

        private void debug_DrawPoints()
        {
            // Each shape from the previous call is redrawn in the 256,256,256 color and then
            // forgotten, before the current points are drawn.
            foreach (int i in debugPoints.Keys)
            {
                Vec v = (Vec)debugPoints[i];

                graphics.SetToCircle(i, new Vec(v.x, v.y), 1, 1, 256, 256, 256);
            }

            debugPoints.Clear();

            for (int i = 0; i < GravEng.getNumPoints(); i++)
            {
                GravPoint p = (GravPoint)GravEng.gravPoints[i];


                // Points stronger than ATTRACT_MEDIUM get a thicker outline. Robot points are
                // drawn as rectangles, and other points as circles whose color depends on the sign
                // of their strength.
                int lineWidth = Math.Abs(p.strength) > ATTRACT_MEDIUM ? 2 : 1;

                // IDs follow the engine list index, so a point's ID changes when points before it
                // are removed or re-added.
                int geoId = 110 + i;
                // draw current points
                debugPoints.Add(geoId, new Vec(p.x, p.y));

                if (p.robot)
                    graphics.SetToRectangle(geoId, new Vec(p.x, p.y), 1, 1, 0, lineWidth, 0, 200, 0);
                else
                {
                    if (p.strength < 0)
                        graphics.SetToCircle(geoId, new Vec(p.x, p.y), 1, lineWidth, 0, 200, 0);
                    else
                        graphics.SetToCircle(geoId, new Vec(p.x, p.y), 1, lineWidth, 0, 0, 200);
                }
            }

            // The averaged robot position gets a fixed ID of its own on every call.
            int denseGeoId = 9999;
            debugPoints.Add(denseGeoId, GravEng.densePoint);
            graphics.SetToCircle(denseGeoId, GravEng.densePoint, 0.2, 2, 200, 50, 50);
        }

        private double CacheGetWeaponCharge()
        {
            if (firecharge < 0)
                firecharge = GetWeaponCharge();

            return firecharge;
        }

        private void InitializeGravity()
        {
            // The strength scales with the squared diagonal. On a 20-by-10 field, REPEL_HIGH is
            // -500, so with dropoff 2 a corner repeller seen from the opposite corner (squared
            // distance 500) exerts a force of -1. The medium and low levels halve it again and
            // again, and the attract levels mirror them.
            REPEL_HIGH = -(fieldwidth * fieldwidth + fieldheight * fieldheight);

            REPEL_MEDIUM = REPEL_HIGH / 2;
            REPEL_LOW = REPEL_MEDIUM / 2;

            ATTRACT_HIGH = -REPEL_HIGH;
            ATTRACT_MEDIUM = -REPEL_MEDIUM;
            ATTRACT_LOW = -REPEL_LOW;

            if (debugGraphics)
            {
                // initialize graphics connection
                graphics = new GraphicsNet.Graphics();
                graphics.Connect("localhost", 9387);

                // initialize playing field
                graphics.SetToRectangle(GRAPHIC_ID_PLAYING_FIELD,
                    new Vec(0, 0), fieldwidth, fieldheight, 0, 4, 0, 0, 139);
            }

            // Coordinates run from -width/2 to width/2 and from -height/2 to height/2, so the
            // origin is the field center.
            GravPoint topleft = new GravPoint(-fieldwidth/2, -fieldheight/2, REPEL_HIGH);
            GravPoint topright = new GravPoint(fieldwidth/2, -fieldheight/2, REPEL_HIGH);
            GravPoint botleft = new GravPoint(-fieldwidth/2, fieldheight/2, REPEL_HIGH);
            GravPoint botright = new GravPoint(fieldwidth/2, fieldheight/2, REPEL_HIGH);
            
            GravEng.addPoint(topleft);
            GravEng.addPoint(topright);
            GravEng.addPoint(botleft);
            GravEng.addPoint(botright);
            
            double DISCRETE = 1;

            int it = 1;
            double tempx = topleft.x + it * DISCRETE;
            // Points are spaced one unit apart, from one step past the left end up to fieldwidth/2
            // inclusive. With width 4, the top and bottom edges get points at -1, 0, 1 and 2, and
            // the last shares a corner's position.
            while (tempx <= fieldwidth/2)
            {
                GravPoint ntop = new GravPoint(tempx, topleft.y, REPEL_MEDIUM);
                GravPoint nbottom = new GravPoint(tempx, botleft.y, REPEL_MEDIUM);
                GravEng.addPoint(ntop);
                GravEng.addPoint(nbottom);

                it++;
                tempx = topleft.x + it * DISCRETE;
            }

            int jt = 1;
            double tempy = topleft.y + jt * DISCRETE;
            while (tempy <= fieldheight/2)
            {
                GravPoint nleft = new GravPoint(topleft.x, tempy, REPEL_MEDIUM);
                GravPoint nright = new GravPoint(topright.x, tempy, REPEL_MEDIUM);
                GravEng.addPoint(nleft);
                GravEng.addPoint(nright);

                jt++;
                tempy = topleft.y + jt * DISCRETE;
            }

            // A strong repeller at the field center, ringed by a square of medium repellers from
            // -3 to 3 on each axis.
            GravPoint o = new GravPoint(0.0, 0.0, REPEL_HIGH);
            GravEng.addPoint(o);

            Vec ctl = new Vec(-3, -3);
            Vec cbl = new Vec(-3, 3);
            Vec ctr = new Vec(3, -3);
            
            // it2 starts at 0, so the top and bottom rows include both square corners, 7 points
            // each for x = -3..3. The sides start at 1 and add y = -2..3.
            int it2 = 0;
            double tempx2 = ctl.x + it2 * DISCRETE;
            while (tempx2 <= ctr.x)
            {
                GravPoint ntop = new GravPoint(tempx2, ctl.y, REPEL_MEDIUM);
                GravPoint nbottom = new GravPoint(tempx2, cbl.y, REPEL_MEDIUM);
                GravEng.addPoint(ntop);
                GravEng.addPoint(nbottom);

                it2++;
                tempx2 = ctl.x + it2 * DISCRETE;
            }

            int jt2 = 1;
            double tempy2 = ctl.y + jt2 * DISCRETE;
            while (tempy2 <= cbl.y)
            {
                GravPoint nleft = new GravPoint(ctl.x, tempy2, REPEL_MEDIUM);
                GravPoint nright = new GravPoint(ctr.x, tempy2, REPEL_MEDIUM);
                GravEng.addPoint(nleft);
                GravEng.addPoint(nright);

                jt2++;
                tempy2 = ctl.y + jt2 * DISCRETE;
            }

            // The attractors sit 3 units inside each corner. All start at ATTRACT_HIGH until the
            // first search tick zeroes all but the nearest.
            GravPoint aptopleft = new GravPoint(-fieldwidth/2+3, -fieldheight/2+3, ATTRACT_HIGH);
            GravPoint aptopright = new GravPoint(fieldwidth/2-3, -fieldheight/2+3, ATTRACT_HIGH);
            GravPoint apbotleft = new GravPoint(-fieldwidth/2+3, fieldheight/2-3, ATTRACT_HIGH);
            GravPoint apbotright = new GravPoint(fieldwidth/2-3, fieldheight/2-3, ATTRACT_HIGH);

            GravEng.addPoint(aptopleft);
            GravEng.addPoint(aptopright);
            GravEng.addPoint(apbotleft);
            GravEng.addPoint(apbotright);

            attractPoints.Add(aptopleft);
            attractPoints.Add(aptopright);
            attractPoints.Add(apbotleft);
            attractPoints.Add(apbotright);

        }

        private double GetSignedOrientation(double orientation)
        {
            // Maps (π, 2π] to negative angles: 3π/2 becomes -π/2.
            if (orientation > Math.PI)
                return -(RobocodeUtils.TWO_PI - orientation);

            return orientation;
        }

        private double GetUnsignedOrientation(double orientation)
        {
            // The inverse: -π/2 becomes 3π/2.
            if (orientation < 0)
                return RobocodeUtils.TWO_PI + orientation;

            return orientation;
        }

        private void InitializeEnvironments()
        {
            // The field size is read first, because InitializeGravity places every point relative
            // to it.
            GetPlayingFieldSize(out fieldwidth, out fieldheight);

            InitializeGravity();
        }

        /// <summary>
        /// Finds the trailing run of EnemyHistory entries with this robotID. It returns true only
        /// when such a run exists, its oldest entry is over 60 seconds old, and the engine counted
        /// at most one live robot point. Example: IDs [3,7,7,7] with index 1 created at 10 and
        /// elapsedtime 75 give 65 &gt; 60, so the result is true if denseqty ≤ 1.
        /// </summary>
        private bool OneOnOne(int robotID)
        {
            // test for fighting "one on one" vs a robot...
            bool onRobot = false;
            int it = EnemyHistory.Count - 1;
            int tolerance = 60;

            for (int i = EnemyHistory.Count - 1; i >= 0; i--)
            {
                if (((GravPoint)EnemyHistory[i]).robotID != robotID)
                    break;
                
                it = i;
                onRobot = true;
            }

            if (!onRobot)
                return false;

            double firstsensed = ((GravPoint)EnemyHistory[it]).ctime;

            // denseqty comes from this tick's engine update, so it counts robot points before this
            // tick's sightings are added.
            return (GravEng.denseqty <= 1 && tolerance < (elapsedtime - firstsensed));
        }

        /// <summary>
        /// Adds a 20-second repeller for each sensed robot, replacing that robot's previous one,
        /// and returns the nearest robot or null.
        /// </summary>
        private SensedRobot HandleSensedRobots()
        {
            // Checked before this tick's points are added. The rest of the tick still runs as a
            // search.
            if (srobots.Count == 1 && OneOnOne(((SensedRobot)srobots[0]).m_RobotID)) 
                SetRobotState(AI_STATE.AI_PURSUIT);
            
            SensedRobot rtarget = null;
            if (srobots.Count > 0)
            {
                double mindist = -1;
                foreach (SensedRobot r in srobots)
                {
                    // determine closest enemy
                    Vec dir = r.m_Position - currentPos;
                    double magnitude = (dir.x * dir.x) + (dir.y * dir.y);

                    if (rtarget == null || magnitude < mindist)
                    {
                        rtarget = r;
                        mindist = magnitude;
                    }

                    // probabilistic pruning...
                    if (EnemyLastSensed.ContainsKey(r.m_RobotID))
                    {
                        GravEng.removePoint(EnemyLastSensed[r.m_RobotID] as GravPoint);
                        EnemyLastSensed.Remove(r.m_RobotID);
                    }

                    // The strength weakens with squared distance: on a 20-by-10 field, an enemy at
                    // squared distance 100 gets -500 + 100 = -400. Beyond the squared diagonal the
                    // strength turns positive.
                    GravPoint p = new GravPoint(r.m_Position.x, r.m_Position.y,
                        REPEL_HIGH + magnitude, elapsedtime, 20);

                    p.robot = true;
                    p.robotID = r.m_RobotID;
                    GravEng.addPoint(p);

                    // Add would throw on an existing key, and the removal above clears it first.
                    EnemyLastSensed.Add(p.robotID, p);

                    // history of points
                    EnemyHistory.Add(p);
                }
            }

            return rtarget;
        }

        private bool HandleHealth()
        {
            // The first tick in such a second compares against the sample from the previous such
            // second. Later ticks in the same second compare against the sample just taken.
            if (elapsedtime > 0 && elapsedtime % 30 == 0)
            {
                phealth = chealth;
                chealth = GetHealth();

                // Places a 20-second repeller where the robot stands. It adds no force until the
                // robot moves off that spot.
                if (phealth - chealth > 5.0)
                {
                    // we just got shot...
                    GravPoint repelpoint = new GravPoint(currentPos.x, currentPos.y, REPEL_HIGH, elapsedtime, 20);
                    repelpoint.robot = false;
                    
                    GravEng.addPoint(repelpoint);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// On the first sighting it adds a 2-second repeller at the munition and returns true. Once
        /// the munition has moved, it repeats the munition's displacement since that first sighting
        /// until it leaves the field, placing a 2-second repeller at each step.
        /// </summary>
        private bool HandleSensedMunitions()
        {
            bool avoid = false;
            if (smunitions.Count > 0)
            {
                foreach (SensedMunition m in smunitions)
                {

                    // probabilistic pruning...
                    if (!MunitionsLastSensed.ContainsKey("AA" + m.m_MunitionID))
                    {
                        if (MunitionsLastSensed.ContainsKey("A" + m.m_MunitionID))
                        {
                            GravPoint prevm = (GravPoint)MunitionsLastSensed["A" + m.m_MunitionID];
                            Vec vecDif = new Vec(m.m_Position.x - prevm.x,
                                m.m_Position.y - prevm.y);

                            // A change below 0.0001 on both axes counts as no movement, and the
                            // munition is retried on a later tick. This also keeps the loop below
                            // from stepping by zero forever.
                            if (!(Math.Abs(vecDif.x) < .0001 && Math.Abs(vecDif.y) < .0001))
                            {
                                MunitionsLastSensed.Add("AA" + m.m_MunitionID, new GravPoint(m.m_Position.x,
                                    m.m_Position.y, REPEL_HIGH, elapsedtime, 5));


                                // Example: on a 20-by-10 field, a munition first seen at (0,0) and
                                // now at (1,0.5) gets repellers at (2,1) up to (10,5): 9 points.
                                Vec projection = new Vec(m.m_Position.x, m.m_Position.y);
                                projection += vecDif;
                                while (projection.x <= fieldwidth / 2 && projection.x >= -fieldwidth / 2
                                    && projection.y <= fieldheight / 2 && projection.y >= -fieldheight / 2)
                                {
                                    GravPoint repelpoint = new GravPoint(projection.x, projection.y,
                                        REPEL_HIGH, elapsedtime, 2);

                                    GravEng.addPoint(repelpoint);

                                    projection += vecDif;
                                }
                            }
                        }
                        else
                        {
                            // A first sighting is the only case that sets avoid.
                            MunitionsLastSensed.Add("A" + m.m_MunitionID, new GravPoint(m.m_Position.x,
                                m.m_Position.y, REPEL_HIGH, elapsedtime, 5));

                            GravEng.addPoint(new GravPoint(m.m_Position.x, m.m_Position.y,
                                REPEL_HIGH, elapsedtime, 2));

                            avoid = true;
                        }

                    }
                }
            }

            return avoid;
        }

        private void SearchTarget()
        {
            UpdateAttractiveRegions();
            SensedRobot rtarget = HandleSensedRobots();

            // HandleHealth runs only when no new munition was seen this tick.
            if (!HandleSensedMunitions())
            {
                HandleHealth();
            }


            // shoot suspected spots...
            if (elapsedtime > 0 && elapsedtime % 30 == 0)
            {
                tryluck = true;
            }

            double desiredOrientation;
            // The nearest enemy is fired at only within 45° and at a squared distance under 5,
            // about 2.24 units. Otherwise, once tryluck is set, a blind shot goes at the field
            // center when the robot faces within 45° of it.
            if (rtarget != null && CanFireAt(rtarget.m_Position, out desiredOrientation, 45, 5))
            {
                if (CacheGetWeaponCharge() >= 100)
                {
                    FireWeapon();
                }
            }
            else if (tryluck && CanFireAt(new Vec(0, 0), out desiredOrientation) && (CacheGetWeaponCharge() >= 100))
            {
                FireWeapon();
                // Cleared only after a blind shot fires, so tryluck carries over to later ticks
                // until then.
                tryluck = false;
            }
            
            // set robot orientation/throttle according to gravity points
            AntiGravityMove(100, 0);
        }

        /// <summary>
        /// Steers along the net force. If the turn needed, either way, is over π/2, it uses turnSpeed
        /// as the throttle so it can turn before moving. The throttle is only cached and is sent
        /// next tick.
        /// </summary>
        private void AntiGravityMove(double moveSpeed, double turnSpeed)
        {
            // The force comes from this tick's engine update at the position read in
            // UpdateRobotState. Points added later in the tick affect only the next tick.
            Vec moveVec = new Vec(GravEng.getXForce(), GravEng.getYForce());

            double desirableOrientation = moveVec.GetAngle();

            if (Math.Abs(RobocodeUtils.normalizeBearing(desirableOrientation - orient)) > RobocodeUtils.HALF_PI)
                SetCacheThrottle(turnSpeed);
            else
                SetCacheThrottle(moveSpeed);

            SetDesiredOrientation(desirableOrientation);

            if (debugGraphics)
            {
                // Marks the current position with a fixed ID. The line below is 2 units long along
                // the desired angle.
                graphics.SetToCircle(9988, currentPos, 0.2, 1, 200, 50, 50);

                if (Math.Abs(RobocodeUtils.normalizeBearing(desirableOrientation - porient)) > 0.1)
                {
                    // only draw when orientation is significantly different
                    graphics.SetToLine(9987, currentPos, new Vec(2 * Math.Cos(desirableOrientation) + currentPos.x,
                        2 * Math.Sin(desirableOrientation) + currentPos.y), 1, 200, 50, 50);
                }
            }
        }

        /// <summary>
        /// True when the enemy's heading differs by more than 45° from the direction pointing from
        /// the enemy to us. The difference is wrapped into -π..π.
        /// </summary>
        private bool GoodAngle(SensedRobot enemy)
        {
            Vec dif = currentPos - enemy.m_Position;

            // dif points from the enemy to us, so an enemy heading straight at us gives a
            // difference near 0, which returns false.
            double reflective = dif.GetAngle();
            double threshold = 45;
            return (Math.Abs(RobocodeUtils.normalizeBearing(enemy.m_Orientation - reflective)) > threshold * Math.PI / 180);
        }

        private void SetRobotState(AI_STATE aistate)
        {
            // The new state is used from the next pass of EnterSimulationLoop.
            robotstate = aistate;

            if (debugGraphics)
            {
                switch (aistate)
                {
                    case AI_STATE.AI_SEARCH:
                        break;

                    case AI_STATE.AI_PURSUIT:
                        break;
                }
            }
        }

        /// <summary>
        /// dtolerance is compared with the squared distance, and atolerance is in degrees.
        /// </summary>
        private bool CanFireAt(Vec pos, out double desiredOrientation, double atolerance, double dtolerance)
        {

            // figure out my current direction
            Vec dir = pos - currentPos;

            // check if gun is aligned with target
            desiredOrientation = dir.GetAngle();

            // One ±2π correction is applied. Example: desired 3 rad and orient -3 rad give 6,
            // which is corrected to about -0.28.
            double angleDelta = desiredOrientation - orient;

            // fix gun turning beyond +/- 180 degrees
            if (angleDelta < -Math.PI)
                angleDelta += RobocodeUtils.TWO_PI;
            else if (angleDelta >= Math.PI)
                angleDelta -= RobocodeUtils.TWO_PI;

            // check if robot is aligned
            return ((Math.Abs(angleDelta) < (atolerance * Math.PI / 180)) &&
                ((dir.x * dir.x) + (dir.y * dir.y)) < dtolerance);
        }

        /// <summary>
        /// Angle-only variant with a fixed 45° cone and no distance limit, used for the blind shot.
        /// </summary>
        private bool CanFireAt(Vec pos, out double desiredOrientation)
        {
            // figure out my current direction
            Vec dir = pos - currentPos;

            // check if gun is aligned with target
            desiredOrientation = dir.GetAngle();

            double angleDelta = desiredOrientation - orient;

            // fix gun turning beyond +/- 180 degrees
            if (angleDelta < -Math.PI)
                angleDelta += RobocodeUtils.TWO_PI;

            else if (angleDelta >= Math.PI)
                angleDelta -= RobocodeUtils.TWO_PI;

            // check if robot is aligned
            return (Math.Abs(angleDelta) < (Math.PI / 4));
        }

        private void PursuitTarget()
        {
            // With nobody sensed, the state stays pursuit and the robot only dodges munitions and
            // hits.
            if (srobots.Count <= 0)
            {
                HandleSensedMunitions();
                HandleHealth();

                AntiGravityMove(100, 0);

                return;
            }

            if (srobots.Count > 1)
            {
                SetRobotState(AI_STATE.AI_SEARCH);
                return;
            }

            SensedRobot robot = (SensedRobot)srobots[0];

            // Leaves pursuit once OneOnOne no longer holds for this robot.
            if (!OneOnOne(robot.m_RobotID))
            {
                SetRobotState(AI_STATE.AI_SEARCH);
                return;
            }

            double desiredOrientation;

            // shoot without moving!
            if (CanFireAt(robot.m_Position, out desiredOrientation, 45, 10) && CacheGetWeaponCharge() >= 100)
            {
                FireWeapon();
            }

            // When the enemy is not heading at us, the robot drives straight at it at full
            // throttle along the angle CanFireAt computed.
            if (GoodAngle(robot))
            {
                SetDesiredOrientation(desiredOrientation);
                SetCacheThrottle(100);
            }
            else
            {
                // Otherwise it refreshes the enemy's repeller and munition paths and makes an
                // anti-gravity move, using throttle -50 when the turn exceeds π/2.
                HandleSensedRobots();
                HandleSensedMunitions();

                AntiGravityMove(100, -50);
            }
        }

        private void EnterSimulationLoop()
        {
            // Never returns. Each pass is one tick: state update first, then the handler for the
            // current state.
            while (true)
            {
                UpdateRobotState();

                switch (robotstate)
                {
                    case AI_STATE.AI_SEARCH:
                        SearchTarget();
                        break;

                    case AI_STATE.AI_PURSUIT:
                        PursuitTarget();
                        break;

                    default:
                        SearchTarget();
                        break;
                }
            }
        }

        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                string gameServerName = "localhost";
                // Arguments come in flag and value pairs: /s sets the server name, and /d takes an
                // integer where any nonzero value turns on debug graphics. An odd count or an
                // unknown flag throws.
                if (args.Length % 2 != 0)
                {
                    throw(new Exception("Expected an even number of arguments"));
                }

                bool debugGraphics = false;
                for (int argIndex = 0; argIndex < args.Length; argIndex += 2)
                {
                    if (args[argIndex] == "/s")
                    {
                        gameServerName = args[argIndex + 1];
                    }
                    else if (args[argIndex] == "/d")
                    {
                        // int.Parse throws on a non-numeric value, and the catch below reports it.
                        debugGraphics = int.Parse(args[argIndex + 1]) != 0;
                    }
                    else
                    {
                        throw(new Exception("Invalid argument " + args[argIndex]));
                    }
                }

                SimpleRobot robot = new SimpleRobot();
                robot.Connect(gameServerName,9386);
                // Set before InitializeEnvironments, which opens the graphics connection only when
                // this flag is on.
                robot.debugGraphics = debugGraphics;

                int robotID = robot.CreateRobot();
                Console.WriteLine("Robot ID is {0}",robotID);

                robot.SetName("TheMatrix");
                robot.SetOwner("J.Doe");

                Console.WriteLine("Robot has ${0} to spend on equipment", robot.GetMoney());

                // configuration setups for the robot
                robot.PurchaseEngine(6,70);
                robot.PurchaseSensor(5,174,0);

                robot.PurchaseBattery(50);
                robot.PurchaseTurret(0,0);

                robot.PurchaseWeapon(2,4,5,3);

                robot.PurchaseSolarPanel(1);

                Console.WriteLine("Robot has ${0} remaining after purchasing equipment", robot.GetMoney());

                robot.EnterSimulation();

                robot.SetDesiredSensorOrientation(0);
                robot.SetThrottle(100.0);

                Console.WriteLine("\nUse ctrl+C to stop\n");
                // Builds the field before the first tick, because UpdateAttractiveRegions needs
                // the attract points.
                robot.InitializeEnvironments();
                robot.EnterSimulationLoop();
            }
            catch (Exception ex)
            {
                // Any exception from the argument checks or the calls above ends Main with this
                // message.
                Console.WriteLine("An exception occurred: {0}",ex.Message);
            }
        }
	}
}
