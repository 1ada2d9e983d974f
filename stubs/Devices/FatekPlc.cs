// Plain stand-in for the Fatek PLC, station 1: answers commands 44 (read) and 45 (write) for
// any X or Y points it is asked about.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

namespace Devices
{
    public class FatekPlc
    {
        /// <summary>
        /// Point states by name, "X0000", "Y0001", …; a point never written reads 0.
        /// </summary>
        public readonly ConcurrentDictionary<string, bool> Points = new ConcurrentDictionary<string, bool>();

        private readonly SerialPair pair;
        private readonly Action<string> print;
        private readonly List<byte> frame = new List<byte>();

        public FatekPlc(SerialPair pair, Action<string> print)
        {
            this.pair = pair;
            this.print = print;
            pair.StartReading(Received);
        }

        public bool Point(string name)
        {
            bool on;
            return Points.TryGetValue(name, out on) && on;
        }

        private static string Checksum(string text)
        {
            int sum = 0;
            foreach (byte b in Encoding.ASCII.GetBytes(text)) sum += b;
            return (sum & 0xFF).ToString("X2");
        }

        /// <summary>
        /// "X0000" + 2 gives "X0002".
        /// </summary>
        private static string Offset(string start, int offset)
        {
            return start.Substring(0, 1) + (int.Parse(start.Substring(1)) + offset).ToString().PadLeft(start.Length - 1, '0');
        }

        private void Received(byte b)
        {
            if (b == 0x02) frame.Clear();
            frame.Add(b);
            if (b != 0x03 || frame[0] != 0x02) return;

            // STX, station (2), command (2), data, checksum (2), ETX
            string text = Encoding.ASCII.GetString(frame.ToArray(), 0, frame.Count - 1);
            frame.Clear();
            if (text.Length < 11 || Checksum(text.Substring(0, text.Length - 2)) != text.Substring(text.Length - 2) || text.Substring(1, 2) != "01")
                return;
            string command = text.Substring(3, 2);
            string data = text.Substring(5, text.Length - 7);
            int count = Convert.ToInt32(data.Substring(0, 2), 16);
            string start = data.Substring(2, 5);
            StringBuilder reply = new StringBuilder("0");
            if (command == "44")
            {
                for (int i = 0; i < count; i++) reply.Append(Point(Offset(start, i)) ? '1' : '0');
            }
            else if (command == "45" && data.Length >= 7 + count)
            {
                bool[] values = new bool[count];
                for (int i = 0; i < count; i++)
                {
                    values[i] = data[7 + i] == '1';
                    Points[Offset(start, i)] = values[i];
                }
                print(Station.Lights("PLC " + start, values));
            }
            else
                return;
            string answer = "\u0002" + text.Substring(1, 4) + reply;
            pair.Write(answer + Checksum(answer) + "\u0003");
        }
    }
}
