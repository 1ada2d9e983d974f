// Plain stand-in for the platform scale: the small one streams its weight every 200 ms, the big
// one answers R with its weight and takes Z (zero) and T (tare).
using System;
using System.Globalization;
using System.Threading;

namespace Devices
{
    public class Scale
    {
        /// <summary>
        /// The gross load on the scale, in kg.
        /// </summary>
        public decimal Load;

        /// <summary>
        /// The load that Z or T took off the readings (big scale).
        /// </summary>
        private decimal zero;

        private readonly SerialPair pair;
        private readonly Action<string> print;

        public Scale(SerialPair pair, bool big, Action<string> print)
        {
            this.pair = pair;
            this.print = print;
            if (big)
                pair.StartReading(Command);
            else
                new Thread(Stream) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Small scale: "+   50.00 kg" frames ended by CR LF.
        /// </summary>
        private void Stream()
        {
            pair.Opened.WaitOne();
            while (pair.Port.IsOpen)
            {
                decimal load = Load;
                pair.Write((load < 0 ? "-" : "+") + Math.Abs(load).ToString("0.00", CultureInfo.InvariantCulture).PadLeft(8) + " kg\r\n");
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Big scale: R gives an 11-character line like "WT+050.00kg"; Z and T count the next
        /// readings from the load on it now.
        /// </summary>
        private void Command(byte b)
        {
            switch ((char)b)
            {
                case 'R':
                    decimal weight = Load - zero;
                    pair.Write("WT" + (weight < 0 ? "-" : "+") + Math.Abs(weight).ToString("000.00", CultureInfo.InvariantCulture) + "kg\r\n");
                    break;
                case 'Z':
                case 'T':
                    zero = Load;
                    print("scale: " + (char)b + " at " + Load.ToString(CultureInfo.InvariantCulture) + " kg");
                    break;
            }
        }
    }
}
