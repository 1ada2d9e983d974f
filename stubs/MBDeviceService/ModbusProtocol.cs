// Replacement for the maker's Modbus library (not to be had): a Modbus TCP client for function 02
// (read discrete inputs) and 15 (write multiple coils), as IOManualScale calls it.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using MBDeviceService.Common;

namespace MBDeviceService
{
    /// <summary>
    /// Sends one request per call on its own connection and raises the reply as an event on the
    /// caller's thread. No reply, a broken frame or an exception reply raises nothing.
    /// </summary>
    public class ModbusProtocol
    {
        public event ModbusReceiveEvent.MDRespondHandler ReadSeriesDataComplete;
        public event ModbusReceiveEvent.MDRespondHandler WriteSeriesDataComplete;

        /// <summary>
        /// 等待回复的时间(毫秒)
        /// </summary>
        private const int ReplyTimeout = 1000;

        private int transactionId = 0;

        #region 读数据
        /// <summary>
        /// Reads length points from address; the reply is keyed "address", "address+1", ….
        /// </summary>
        public void ReadSeriesData(string ip, int port, string stationNo, CommandCode code, string address, int length)
        {
            int start = int.Parse(address);
            byte[] pdu = new byte[] { (byte)code, (byte)(start >> 8), (byte)start, (byte)(length >> 8), (byte)length };
            byte[] reply = Request(ip, port, stationNo, pdu);
            if (reply == null || reply.Length < 2 || reply[1] < (length + 7) / 8)
                return;

            Dictionary<string, string> pointValue = new Dictionary<string, string>();
            for (int i = 0; i < length; i++)
            {
                // The first point is in the lowest bit of the first data byte.
                pointValue.Add((start + i).ToString(), ((reply[2 + i / 8] >> (i % 8)) & 1) == 1 ? "1" : "0");
            }
            if (ReadSeriesDataComplete != null) ReadSeriesDataComplete(this, pointValue);
        }
        #endregion

        #region 写数据
        /// <summary>
        /// Writes values ("1" on, anything else off) from address on; the reply repeats what was
        /// written, keyed like a read.
        /// </summary>
        public void WriteSeriesData(string ip, int port, string stationNo, CommandCode code, string address, string[] values)
        {
            int start = int.Parse(address);
            int byteCount = (values.Length + 7) / 8;
            byte[] pdu = new byte[6 + byteCount];
            pdu[0] = (byte)code;
            pdu[1] = (byte)(start >> 8);
            pdu[2] = (byte)start;
            pdu[3] = (byte)(values.Length >> 8);
            pdu[4] = (byte)values.Length;
            pdu[5] = (byte)byteCount;
            Dictionary<string, string> pointValue = new Dictionary<string, string>();
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] == "1") pdu[6 + i / 8] |= (byte)(1 << (i % 8));
                pointValue.Add((start + i).ToString(), values[i] == "1" ? "1" : "0");
            }
            if (Request(ip, port, stationNo, pdu) == null)
                return;
            if (WriteSeriesDataComplete != null) WriteSeriesDataComplete(this, pointValue);
        }
        #endregion

        #region 收发
        /// <summary>
        /// Sends the PDU behind an MBAP header and returns the reply PDU, or null when there is no
        /// answer, the frame does not match or the device answered with an exception.
        /// </summary>
        private byte[] Request(string ip, int port, string stationNo, byte[] pdu)
        {
            try
            {
                int id = ++transactionId & 0xFFFF;
                byte unit;
                if (!byte.TryParse(stationNo, out unit)) unit = 1;
                byte[] frame = new byte[7 + pdu.Length];
                frame[0] = (byte)(id >> 8);
                frame[1] = (byte)id;
                frame[4] = (byte)((pdu.Length + 1) >> 8);
                frame[5] = (byte)(pdu.Length + 1);
                frame[6] = unit;
                Array.Copy(pdu, 0, frame, 7, pdu.Length);

                using (TcpClient client = new TcpClient())
                {
                    if (!client.ConnectAsync(ip, port).Wait(ReplyTimeout))
                        return null;
                    client.ReceiveTimeout = ReplyTimeout;
                    client.SendTimeout = ReplyTimeout;
                    NetworkStream stream = client.GetStream();
                    stream.Write(frame, 0, frame.Length);

                    byte[] header = ReadExactly(stream, 7);
                    int length = (header[4] << 8) | header[5];
                    if (((header[0] << 8) | header[1]) != id || header[2] != 0 || header[3] != 0 || header[6] != unit || length < 2)
                        return null;
                    byte[] reply = ReadExactly(stream, length - 1);
                    // An exception reply carries the function code with its high bit set.
                    if (reply[0] != pdu[0])
                        return null;
                    return reply;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }
        #endregion
    }
}
