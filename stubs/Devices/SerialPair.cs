// Plain stand-in plumbing for the serial devices: a pseudo-terminal pair made by socat. The
// library opens LibraryEnd as its serial port; the device stand-in opens DeviceEnd. socat's
// wait-slave holds DeviceEnd back until the library has opened its end, so that the device sends
// nothing that a real line would have lost: frames queued in the pty before the library opens it
// would reach it late.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace Devices
{
    public class SerialPair : IDisposable
    {
        public readonly string LibraryEnd;
        public readonly string DeviceEnd;
        public readonly SerialPort Port;
        /// <summary>
        /// Set once the device end is open, or socat has ended.
        /// </summary>
        public readonly ManualResetEvent Opened = new ManualResetEvent(false);
        private readonly Process socat;

        public SerialPair(string libraryEnd)
        {
            LibraryEnd = libraryEnd;
            DeviceEnd = libraryEnd + "-device";
            File.Delete(LibraryEnd);
            File.Delete(DeviceEnd);
            socat = Process.Start(new ProcessStartInfo("socat", string.Format("pty,raw,echo=0,link={0},wait-slave pty,raw,echo=0,link={1}", LibraryEnd, DeviceEnd)) { UseShellExecute = false });
            DateTime deadline = DateTime.Now.AddSeconds(5);
            while (!File.Exists(LibraryEnd))
            {
                if (DateTime.Now > deadline) throw new IOException("socat made no pty at " + LibraryEnd);
                Thread.Sleep(20);
            }
            Port = new SerialPort(DeviceEnd, 9600);
            new Thread(() =>
            {
                while (!File.Exists(DeviceEnd) && !socat.HasExited) Thread.Sleep(20);
                try { Port.Open(); } catch (Exception) { }
                Opened.Set();
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Reads bytes on a thread of its own until the port is closed.
        /// </summary>
        public void StartReading(Action<byte> received)
        {
            new Thread(() =>
            {
                Opened.WaitOne();
                try
                {
                    while (true) received((byte)Port.ReadByte());
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Write(string text)
        {
            try { if (Port.IsOpen) Port.Write(text); } catch (Exception) { }
        }

        /// <summary>
        /// Closing the device end silences the device; the library's end stays open until socat ends.
        /// </summary>
        public void CloseDevice()
        {
            try { Port.Close(); } catch (Exception) { }
        }

        public void Dispose()
        {
            CloseDevice();
            try { socat.Kill(); socat.WaitForExit(); } catch (Exception) { }
            File.Delete(LibraryEnd);
            File.Delete(DeviceEnd);
        }
    }
}
