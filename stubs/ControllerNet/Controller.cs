// Stand-in for the game's .NET client library (ControllerNet), which is not part of this project.
// It talks to the game server over TCP: each call sends one text line, its name and arguments,
// and reads one line of answer, "OK" followed by any values, or "ERR" followed by the refusal.
// It holds only the members that the robot program calls.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;

using VecNet;

namespace ControllerNet
{
    public class SensedRobot
    {
        public int m_RobotID;
        public Vec m_Position;
        public double m_Orientation;
    }

    public class SensedMunition
    {
        public int m_MunitionID;
        public Vec m_Position;
    }

    public class Controller
    {
        private StreamReader reader;
        private StreamWriter writer;

        public void Connect(string host, int port)
        {
            NetworkStream stream = new TcpClient(host, port).GetStream();
            reader = new StreamReader(stream);
            writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
        }

        /// <summary>
        /// Sends one call and returns the values of its answer; a refusal throws its text.
        /// </summary>
        private double[] Call(string name, params object[] args)
        {
            writer.WriteLine(string.Join(" ", new object[] { name }.Concat(args)
                .Select(a => Convert.ToString(a, CultureInfo.InvariantCulture))));
            string answer = reader.ReadLine();
            if (answer == null)
                throw new Exception("The game server closed the connection");
            string[] words = answer.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0] != "OK")
                throw new Exception(answer.StartsWith("ERR ") ? answer.Substring(4) : answer);
            return words.Skip(1).Select(w => double.Parse(w, CultureInfo.InvariantCulture)).ToArray();
        }

        public int CreateRobot() { return (int)Call("CreateRobot")[0]; }
        public void SetName(string name) { Call("SetName", name); }
        public void SetOwner(string owner) { Call("SetOwner", owner); }
        public int GetMoney() { return (int)Call("GetMoney")[0]; }

        public void PurchaseEngine(int a, int b) { Call("PurchaseEngine", a, b); }
        public void PurchaseSensor(int a, int b, int c) { Call("PurchaseSensor", a, b, c); }
        public void PurchaseBattery(int a) { Call("PurchaseBattery", a); }
        public void PurchaseTurret(int a, int b) { Call("PurchaseTurret", a, b); }
        public void PurchaseWeapon(int a, int b, int c, int d) { Call("PurchaseWeapon", a, b, c, d); }
        public void PurchaseSolarPanel(int a) { Call("PurchaseSolarPanel", a); }

        public void EnterSimulation() { Call("EnterSimulation"); }
        public void SetDesiredSensorOrientation(double angle) { Call("SetDesiredSensorOrientation", angle); }
        public void SetThrottle(double throttle) { Call("SetThrottle", throttle); }
        public void SetDesiredOrientation(double angle) { Call("SetDesiredOrientation", angle); }

        public void GetPlayingFieldSize(out double width, out double height)
        {
            double[] size = Call("GetPlayingFieldSize");
            width = size[0];
            height = size[1];
        }

        public Vec GetPosition()
        {
            double[] p = Call("GetPosition");
            return new Vec(p[0], p[1]);
        }

        public double GetOrientation() { return Call("GetOrientation")[0]; }
        public double GetHealth() { return Call("GetHealth")[0]; }
        public double GetWeaponCharge() { return Call("GetWeaponCharge")[0]; }
        public void FireWeapon() { Call("FireWeapon"); }

        /// <summary>
        /// The answer holds ID, x, y and orientation of each sensed robot.
        /// </summary>
        public ArrayList GetSensedRobots()
        {
            double[] v = Call("GetSensedRobots");
            ArrayList robots = new ArrayList();
            for (int i = 0; i + 3 < v.Length; i += 4)
                robots.Add(new SensedRobot { m_RobotID = (int)v[i], m_Position = new Vec(v[i + 1], v[i + 2]),
                    m_Orientation = v[i + 3] });
            return robots;
        }

        /// <summary>
        /// The answer holds ID, x and y of each sensed munition.
        /// </summary>
        public ArrayList GetSensedMunitions()
        {
            double[] v = Call("GetSensedMunitions");
            ArrayList munitions = new ArrayList();
            for (int i = 0; i + 2 < v.Length; i += 3)
                munitions.Add(new SensedMunition { m_MunitionID = (int)v[i], m_Position = new Vec(v[i + 1], v[i + 2]) });
            return munitions;
        }
    }
}
