// Plain stand-ins for the devices, as a console program: small|big [--dir DIR] [--port PORT].
using System;
using System.Globalization;

namespace Devices
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || (args[0] != "small" && args[0] != "big"))
            {
                Console.WriteLine("usage: small|big [--dir /tmp/pcmanualscale] [--port 5020]");
                return 2;
            }
            string dir = "/tmp/pcmanualscale";
            int port = 5020;
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--dir") dir = args[i + 1];
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
            }
            using (Station station = new Station(dir, args[0] == "big", port, Console.WriteLine))
            {
                Console.CancelKeyPress += (sender, e) => station.Dispose();
                Console.WriteLine("{0} scale at {1}/scale, barcode reader at {1}/barcode, Fatek PLC at {1}/plc, IO module at 127.0.0.1:{2}", args[0], dir, port);
                Console.WriteLine("type: weight <kg> | scan <code> | confirm | quit");
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    string[] words = line.Trim().Split(new[] { ' ' }, 2);
                    decimal kg;
                    if (words[0] == "weight" && words.Length == 2 && decimal.TryParse(words[1], NumberStyles.Number, CultureInfo.InvariantCulture, out kg))
                        station.Scale.Load = kg;
                    else if (words[0] == "scan" && words.Length == 2)
                        station.Scan(words[1]);
                    else if (words[0] == "confirm")
                        station.Confirm();
                    else if (words[0] != "")
                        Console.WriteLine("type: weight <kg> | scan <code> | confirm | quit");
                }
            }
            return 0;
        }
    }
}
