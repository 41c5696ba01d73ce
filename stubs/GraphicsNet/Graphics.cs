// Stand-in for the game's .NET graphics client (GraphicsNet), which is not part of this project.
// Each call sends one text line to the graphics server: the shape, its id, where it is, its line
// width and colour. No answer is read. It holds only the members that the robot program calls.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;

using VecNet;

namespace GraphicsNet
{
    public class Graphics
    {
        private StreamWriter writer;

        public void Connect(string host, int port)
        {
            writer = new StreamWriter(new TcpClient(host, port).GetStream()) { AutoFlush = true, NewLine = "\n" };
        }

        private void Send(params object[] parts)
        {
            writer.WriteLine(string.Join(" ", parts.Select(p => Convert.ToString(p, CultureInfo.InvariantCulture))));
        }

        public void SetToCircle(int id, Vec centre, double radius, double lineWidth, int r, int g, int b)
        {
            Send("Circle", id, centre.x, centre.y, radius, lineWidth, r, g, b);
        }

        public void SetToRectangle(int id, Vec centre, double width, double height, double rotation,
            double lineWidth, int r, int g, int b)
        {
            Send("Rectangle", id, centre.x, centre.y, width, height, rotation, lineWidth, r, g, b);
        }

        public void SetToLine(int id, Vec from, Vec to, double lineWidth, int r, int g, int b)
        {
            Send("Line", id, from.x, from.y, to.x, to.y, lineWidth, r, g, b);
        }
    }
}
