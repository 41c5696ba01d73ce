/*
 * Sums the pull and push of a list of gravity points on one position into an x and a y force, plus
 * wall terms for a width-by-height area. Callers add and remove points, call update once per tick
 * with the current position and time, and then read the result through getXForce and getYForce.
 * update also drops expired points and returns them, so the caller can forget them. It also
 * averages the positions of live robot points into densePoint.
 */
using System;
using System.Collections;

using RobotUtil;
using VecNet;
using GravMaths;

namespace GravityEngine
{
    public class AGravEngine
    {
        /// <summary>
        /// Both are valid only after update. They stay at (0,0) and 0 when no live robot point
        /// exists.
        /// </summary>
        public Vec densePoint = new Vec(0, 0);
        public int denseqty = 0;

        public ArrayList gravPoints = new ArrayList();

        protected double wallForce = 0;
        protected double width = 0, height = 0;
        protected double xForce = 0, yForce = 0;
        protected double pointDropoff = 2;  // higher exponents result 
        protected double wallDropoff = 3;   // in quicker drop off
        
        public AGravEngine() {}
        
        public AGravEngine(double width, double height)
        {
            this.width = width;
            this.height = height;
        }
        
        public void addPoint(GravPoint g) {
            gravPoints.Add(g);
        }
        
        /// <summary>
        /// GravPoint does not override Equals, so the match is by reference, and only the first
        /// occurrence is removed.
        /// </summary>
        public bool removePoint(GravPoint g) {
            bool inEngine = gravPoints.Contains(g);
            if (inEngine)
                gravPoints.Remove(g);
            return inEngine;
        }
        
        public long getNumPoints() { return gravPoints.Count; }
        public double getWallForce() { return wallForce; }
        public void setWallForce(double wf) { wallForce = wf; }
        public double getPointDropoff() { return pointDropoff; }
        
        public void setPointDropoff(double pdf) { pointDropoff = pdf; }
        public double getWallDropoff() { return wallDropoff; }
        
        public void setWallDropoff(double wdf) { wallDropoff = wdf; }
        
        /// <summary>
        /// Replaces only the point list. The forces, densePoint and the wall settings keep their
        /// values.
        /// </summary>
        public void reset() {
            gravPoints = new ArrayList();
        }
        
        public ArrayList update(double curX, double curY, long time) {
            xForce = 0;
            yForce = 0;
            
            ArrayList points = new ArrayList();
    
            // reset our dense cluster point to 0
            densePoint.x = 0;
            densePoint.y = 0;
            denseqty = 0;
            
            
            for (int i = 0; i < gravPoints.Count; i++) {
                GravPoint g = (GravPoint)gravPoints[i];
                // Expired points are collected and removed after the loop, because removing them
                // while indexing forward would skip the next element.
                if (g.update(time)) {
                    points.Add(g);
                    continue;
                }
                
                // Force falls off as strength / dist^pointDropoff. With dropoff 2, strength -100
                // at distance 10 gives -1. A point exactly at the current position has no
                // direction, so it adds no force.
                double force = g.strength / Math.Pow(RobocodeUtils.dist(curX, curY, g.x, g.y),
                                                                        pointDropoff);
                if (g.x == curX && g.y == curY)
                    force = 0;
                                                                        
                // Example: from (0,0), a point at (3,4) with strength 50 and dropoff 2 gives force
                // 2. The bearing has sin 0.6 and cos 0.8, so xForce gains 1.2 and yForce gains
                // 1.6, toward the point. A negative strength pushes away.
                double bearing = RobocodeUtils.getBearing(curX, curY, g.x, g.y);
                                                                 
                xForce += force * Math.Sin(bearing); 
                yForce += force * Math.Cos(bearing);
                
                // calculate center of dense point
                if (g.robot) {
                    densePoint.x += g.x;
                    densePoint.y += g.y;
                    denseqty++;
                }
            }
    
            // calc x force
            xForce += wallForce / Math.Pow(curX, wallDropoff);
            xForce -= wallForce / Math.Pow((width - curX), wallDropoff);
            
            // calc y force
            yForce -= wallForce / Math.Pow((height - curY), wallDropoff);
            yForce += wallForce / Math.Pow(curY, wallDropoff);
    
            // remove all expired points
            for (int i = 0; i < points.Count; i++) {
                gravPoints.Remove(points[i]);
            }
    
            // calc center of dense point
            if (denseqty > 0) {
                densePoint.x = densePoint.x / denseqty;
                densePoint.y = densePoint.y / denseqty;
            }
            
            return points;
        }

        public double getXForce() { return xForce; }
        
        public double getYForce() { return yForce; }
    }
}
