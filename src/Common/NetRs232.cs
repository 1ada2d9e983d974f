/*
 * Wraps a SerialPort so callers can send bytes or text and receive the device's output as
 * '\r'-terminated lines. The port raises Com_DataReceived on its own thread. That handler reads
 * one line and passes it to DataReceived subscribers on a thread-pool task. Open and Close toggle
 * m_IsTryToClosePort, which the receive handler checks first, so no line is read once closing has
 * begun. Sending, opening and closing report failure through return values or silently, never by
 * throwing.
 */
using System;
using System.IO.Ports;
namespace PCManualScale.Common
{
    /// <summary>
    /// 串口通讯类
    /// </summary>
    public class NetRs232 : IDisposable
    {
        private SerialPort ComDevice;
        public event DelegateEventHandler.DataReceivedArgs DataReceived;

        private bool m_IsReceiving = false;
        private bool m_IsTryToClosePort = false;

        /// <summary>
        /// Any exception while building or configuring the port is logged and swallowed, so the
        /// constructor itself never throws.
        /// </summary>
        public NetRs232(string PortName, int BaudRate, Parity Parity, int DataBits, StopBits StopBits)
        {
            try
            {
                ComDevice = new SerialPort(PortName, BaudRate, Parity, DataBits, StopBits);
                ComDevice.PortName = PortName;
                ComDevice.BaudRate = BaudRate;
                ComDevice.Parity = Parity;
                ComDevice.DataBits = DataBits;
                // ReadLine in Com_DataReceived gives up after 10 ms if no '\r' has arrived; the
                // resulting exception is swallowed there and no event is raised for that call.
                ComDevice.ReadTimeout = 10;
                ComDevice.NewLine = "\r";//读取一行换行符
                ComDevice.DataReceived += new SerialDataReceivedEventHandler(Com_DataReceived);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleBarcodeLog));
            }
        }
        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SendData(byte[] data)
        {
            try
            {
                // Returns true only when the port is open and Write completed; a closed port or
                // any exception yields false, and the outer catch means this method never throws.
                if (ComDevice.IsOpen)
                {
                    try
                    {
                        ComDevice.Write(data, 0, data.Length);
                        return true;
                    }
                    catch (Exception e)
                    {
                        return false;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SendData(string data)
        {
            try
            {
                if (ComDevice.IsOpen)
                {
                    try
                    {
                        ComDevice.Write(data);
                        return true;
                    }
                    catch (Exception e)
                    {
                        return false;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        private void Com_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Close sets this flag before closing, so events still arriving while the port shuts
            // down are ignored; Open clears it again.
            if (m_IsTryToClosePort)
                return;
            m_IsReceiving = true;
            try
            {
                SerialPort port = (SerialPort)sender;
                // Without a subscriber nothing is read, and the incoming bytes stay in the port's
                // buffer.
                if (DataReceived != null)
                {
                    // Only one line is read per event, up to the '\r' set as NewLine.
                    string data = port.ReadLine();
                    // Handlers run on a thread-pool thread without waiting, so frames can reach
                    // them out of order.
                    System.Threading.Tasks.Task.Run(() => DataReceived(this, data));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                m_IsReceiving = false;
            }
        }
        public bool Open()
        {
            try
            {
                // Clear the closing flag first so the receive handler accepts data as soon as the
                // port is open; a port that is already open also returns true.
                m_IsTryToClosePort = false;
                if (!ComDevice.IsOpen)
                {
                    ComDevice.Open();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public void Close()
        {
            try
            {
                m_IsTryToClosePort = true;
                if (ComDevice.IsOpen)
                {
                    ComDevice.Close();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Dispose and the finalizer both just close the port through Close, which swallows its own
        /// errors.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
        ~NetRs232()
        {
            Close();
        }
    }
}
