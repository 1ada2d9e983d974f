// Replacement for the maker's Fatek library (not to be had): a Fatek FBs serial client for
// command 44 (read continuous discrete status) and 45 (write continuous discrete status), as
// PLCManualScale calls it. Only the members that the callers use are here.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using MBDeviceService.Operation;

namespace FatekRS232DeviceService
{
    /// <summary>
    /// Fatek 命令码
    /// </summary>
    public enum CommandCode
    {
        /// <summary>
        /// 44 读连续点状态
        /// </summary>
        ReadContactCode = 0x44,
        /// <summary>
        /// 45 写连续点状态
        /// </summary>
        ForceMultipleCoilCode = 0x45
    }

    /// <summary>
    /// Keeps the serial port that the NetServer names open between calls and sends one request at
    /// a time, since the polling task and the light writes call it from different threads. Each
    /// reply is raised as an event on the caller's thread; no reply or a broken frame raises
    /// nothing.
    /// </summary>
    public class FatekRS232Protocol
    {
        public event NetWork.ReceiveEvent.PLCRespondHandler ReadSeriesDataComplete;
        public event NetWork.ReceiveEvent.PLCRespondHandler WriteSeriesDataComplete;

        private const byte STX = 0x02;
        private const byte ETX = 0x03;

        /// <summary>
        /// 等待回复的时间(毫秒)
        /// </summary>
        private const int ReplyTimeout = 500;

        private SerialPort port;
        private object lockPort = new object();

        #region 读数据
        /// <summary>
        /// Reads length points from address ("X0000"); the reply is keyed "X0000", "X0001", ….
        /// A reply whose error code is not 0 raises nothing.
        /// </summary>
        public void ReadSeriesData(NetServer server, CommandCode code, string address, int length)
        {
            string data = Request(server, code, length.ToString("X2") + address);
            if (data == null || data.Length < 1 + length || data[0] != '0')
                return;

            Dictionary<string, string> pointValue = new Dictionary<string, string>();
            for (int i = 0; i < length; i++)
            {
                pointValue.Add(PointAddress(address, i), data[1 + i] == '1' ? "1" : "0");
            }
            if (ReadSeriesDataComplete != null) ReadSeriesDataComplete(this, pointValue);
        }
        #endregion

        #region 写数据
        /// <summary>
        /// Writes values ("1" on, anything else off) from address on; the reply is keyed by address
        /// and valued by the PLC's error code ("0" = done).
        /// </summary>
        public void WriteSeriesData(NetServer server, CommandCode code, string address, string[] values)
        {
            StringBuilder data = new StringBuilder(values.Length.ToString("X2") + address);
            foreach (string value in values)
            {
                data.Append(value == "1" ? '1' : '0');
            }
            string reply = Request(server, code, data.ToString());
            if (reply == null || reply.Length < 1)
                return;

            Dictionary<string, string> pointValue = new Dictionary<string, string>();
            pointValue.Add(address, reply.Substring(0, 1));
            if (WriteSeriesDataComplete != null) WriteSeriesDataComplete(this, pointValue);
        }
        #endregion

        #region 收发
        /// <summary>
        /// The address of the point offset places after start: "X0000" + 2 gives "X0002".
        /// </summary>
        private static string PointAddress(string start, int offset)
        {
            int digits = start.Length;
            while (digits > 0 && char.IsDigit(start[digits - 1])) digits--;
            string number = start.Substring(digits);
            return start.Substring(0, digits) + (int.Parse(number) + offset).ToString().PadLeft(number.Length, '0');
        }

        /// <summary>
        /// Low byte of the sum of every byte from STX to the last data byte, as 2 hex characters.
        /// </summary>
        private static string Checksum(byte[] bytes, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++) sum += bytes[i];
            return (sum & 0xFF).ToString("X2");
        }

        /// <summary>
        /// Sends one frame and returns the reply's data (after station and command), or null when
        /// no whole, matching frame with a right checksum comes back in time.
        /// </summary>
        private string Request(NetServer server, CommandCode code, string data)
        {
            lock (lockPort)
            {
                try
                {
                    if (port == null || !port.IsOpen || port.PortName != server.PortName)
                    {
                        if (port != null) port.Dispose();
                        port = new SerialPort(server.PortName, server.BaudRate, (Parity)server.Parity, server.DataBits, (StopBits)server.StopBits);
                        port.Open();
                    }
                    string head = server.StationNo.ToString("X2") + ((int)code).ToString("X2");
                    byte[] body = Encoding.ASCII.GetBytes("\u0002" + head + data);
                    byte[] frame = Encoding.ASCII.GetBytes("\u0002" + head + data + Checksum(body, body.Length) + "\u0003");
                    port.DiscardInBuffer();
                    port.Write(frame, 0, frame.Length);

                    List<byte> reply = new List<byte>();
                    DateTime deadline = DateTime.Now.AddMilliseconds(ReplyTimeout);
                    while (DateTime.Now < deadline)
                    {
                        port.ReadTimeout = Math.Max(1, (int)(deadline - DateTime.Now).TotalMilliseconds);
                        int b = port.ReadByte();
                        if (b < 0) break;
                        if (reply.Count == 0 && b != STX) continue;
                        reply.Add((byte)b);
                        if (b == ETX) break;
                    }
                    byte[] bytes = reply.ToArray();
                    if (bytes.Length < 8 || bytes[bytes.Length - 1] != ETX)
                        return null;
                    string text = Encoding.ASCII.GetString(bytes, 1, bytes.Length - 2);
                    if (!text.StartsWith(head) || text.Substring(text.Length - 2) != Checksum(bytes, bytes.Length - 3))
                        return null;
                    return text.Substring(4, text.Length - 6);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        #endregion
    }
}

namespace FatekRS232DeviceService.NetWork
{
    /// <summary>
    /// PLC 回复事件
    /// </summary>
    public class ReceiveEvent
    {
        /// <summary>
        /// Read: one entry per point valued "1" or "0". Write: the start address valued by the
        /// PLC's error code.
        /// </summary>
        public delegate void PLCRespondHandler(object sender, Dictionary<string, string> pointValue);
    }
}
