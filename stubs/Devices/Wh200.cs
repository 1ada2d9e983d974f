// Plain stand-in for the WH200 IO module: a Modbus TCP server on 127.0.0.1 that answers
// function 02 from its inputs and takes function 15 into its coils.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Devices
{
    public class Wh200 : IDisposable
    {
        public readonly bool[] Inputs = new bool[16];
        public readonly bool[] Coils = new bool[16];

        private readonly TcpListener listener;
        private readonly Action<string> print;

        public Wh200(int port, Action<string> print)
        {
            this.print = print;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    while (true)
                    {
                        byte[] header = new byte[7];
                        stream.ReadExactly(header, 0, 7);
                        byte[] pdu = new byte[((header[4] << 8) | header[5]) - 1];
                        stream.ReadExactly(pdu, 0, pdu.Length);
                        byte[] reply = Answer(pdu);
                        byte[] frame = new byte[7 + reply.Length];
                        Array.Copy(header, frame, 4);
                        frame[4] = (byte)((reply.Length + 1) >> 8);
                        frame[5] = (byte)(reply.Length + 1);
                        frame[6] = header[6];
                        Array.Copy(reply, 0, frame, 7, reply.Length);
                        stream.Write(frame, 0, frame.Length);
                    }
                }
                catch (Exception) { }
            }
        }

        private byte[] Answer(byte[] pdu)
        {
            int start = (pdu[1] << 8) | pdu[2];
            int count = (pdu[3] << 8) | pdu[4];
            // The range is checked before the function code, so an unknown function can answer 02
            // here and a count of 0 passes. Under Modbus the function code is checked first (01),
            // and a zero count answers 03.
            if (start + count > Inputs.Length)
                return new byte[] { (byte)(pdu[0] | 0x80), 0x02 };
            switch (pdu[0])
            {
                case 0x02:
                    byte[] reply = new byte[2 + (count + 7) / 8];
                    reply[0] = 0x02;
                    reply[1] = (byte)(reply.Length - 2);
                    for (int i = 0; i < count; i++)
                        if (Inputs[start + i]) reply[2 + i / 8] |= (byte)(1 << (i % 8));
                    return reply;
                case 0x0F:
                    bool[] values = new bool[count];
                    for (int i = 0; i < count; i++)
                        Coils[start + i] = values[i] = ((pdu[6 + i / 8] >> (i % 8)) & 1) == 1;
                    print(Station.Lights("IO module coil " + start, values));
                    return new byte[] { 0x0F, pdu[1], pdu[2], pdu[3], pdu[4] };
                default:
                    return new byte[] { (byte)(pdu[0] | 0x80), 0x01 };
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
