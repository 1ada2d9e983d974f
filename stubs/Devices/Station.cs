// Plain stand-in for the weighing station's devices together: the scale, the barcode reader and
// the Fatek PLC on socat serial pairs under one folder, and the WH200 IO module on a loopback port.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Devices
{
    public class Station : IDisposable
    {
        public readonly SerialPair ScalePair;
        public readonly SerialPair BarcodePair;
        public readonly SerialPair PlcPair;
        public readonly Scale Scale;
        public readonly FatekPlc Plc;
        public readonly Wh200 IoModule;

        /// <summary>
        /// The library opens dir/scale, dir/barcode and dir/plc, and 127.0.0.1:modbusPort.
        /// </summary>
        public Station(string dir, bool bigScale, int modbusPort, Action<string> print)
        {
            Directory.CreateDirectory(dir);
            ScalePair = new SerialPair(Path.Combine(dir, "scale"));
            BarcodePair = new SerialPair(Path.Combine(dir, "barcode"));
            PlcPair = new SerialPair(Path.Combine(dir, "plc"));
            Scale = new Scale(ScalePair, bigScale, print);
            Plc = new FatekPlc(PlcPair, print);
            IoModule = new Wh200(modbusPort, print);
        }

        /// <summary>
        /// The barcode reader sends the code ended by CR, once the library has its end open.
        /// </summary>
        public void Scan(string code)
        {
            BarcodePair.Opened.WaitOne(2000);
            BarcodePair.Write(code + "\r");
        }

        /// <summary>
        /// Holds the confirm input (X0000 on the PLC, input 0 on the IO module) at 1 for a second.
        /// </summary>
        public void Confirm()
        {
            Plc.Points["X0000"] = IoModule.Inputs[0] = true;
            Task.Delay(1000).ContinueWith(t => Plc.Points["X0000"] = IoModule.Inputs[0] = false);
        }

        /// <summary>
        /// A light write as the controllers send it: red, green, yellow from the first point on.
        /// </summary>
        public static string Lights(string start, bool[] values)
        {
            string[] names = { "red", "green", "yellow" };
            string text = "lights at " + start + ":";
            for (int i = 0; i < values.Length && i < names.Length; i++)
                text += " " + names[i] + (values[i] ? " on" : " off");
            return text;
        }

        public void Dispose()
        {
            IoModule.Dispose();
            ScalePair.Dispose();
            BarcodePair.Dispose();
            PlcPair.Dispose();
        }
    }
}
