using System;
namespace PCManualScale.Common
{
    using System.IO.Ports;
    using System.Threading;

    using PCManualScale.Common;

    /// <summary>
    /// 称的串口通讯
    /// </summary>
    public class ScalePort
    {
        /// <summary>
        /// This is null if the constructor's try block fails, and the cause is logged. After that,
        /// IsOpen, Open and SendData all run into the null port. SendData and Open turn the
        /// exception into a false return, while IsOpen throws.
        /// </summary>
        SerialPort ComDevice;

        private bool m_IsReceiving = false;

        /// <summary>
        /// This is set by Close before the port shuts, so a receive event that arrives late skips
        /// reading.
        /// </summary>
        private bool m_IsTryToClosePort = false;

        
        #region 声明双串口设备的委托对象
        /// <summary>
        /// 接收到数据的委托
        /// </summary>
        private DelegateEventHandler.DataReceivedArgs m_DataReceived = null;
        /// <summary>
        /// 接收到数据的委托
        /// </summary>
        public event DelegateEventHandler.DataReceivedArgs DataReceived
        {
            add
            {
                DelegateEventHandler.DataReceivedArgs h;
                DelegateEventHandler.DataReceivedArgs valueBefore;
                DelegateEventHandler.DataReceivedArgs valueAfter;

                h = m_DataReceived;
                do
                {
                    valueBefore = h;
                    valueAfter = (DelegateEventHandler.DataReceivedArgs)Delegate.Combine(valueBefore, value);
                    h = Interlocked.CompareExchange(ref m_DataReceived, valueAfter, valueBefore);
                } while (h != valueBefore);
            }

            remove
            {
                DelegateEventHandler.DataReceivedArgs h;
                DelegateEventHandler.DataReceivedArgs valueBefore;
                DelegateEventHandler.DataReceivedArgs valueAfter;

                h = m_DataReceived;
                do
                {
                    valueBefore = h;
                    valueAfter = (DelegateEventHandler.DataReceivedArgs)Delegate.Remove(valueBefore, value);
                    h = Interlocked.CompareExchange(ref m_DataReceived, valueAfter, valueBefore);
                } while (h != valueBefore);
            }
        }
        #endregion

        #region 声明是否关闭开启串口的属性
        /// <summary>
        /// 获取一个值，该值指示串口状态
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return ComDevice.IsOpen;
            }
        }      
        #endregion

        /// <summary>
        /// 串口通讯
        /// </summary>
        /// <param name="PortName"></param>
        /// <param name="BaudRate"></param>
        /// <param name="Parity"></param>
        /// <param name="DataBits"></param>
        /// <param name="StopBits"></param>
        public ScalePort(string PortName, int BaudRate, Parity Parity, int DataBits, StopBits StopBits)
        {
            try
            {
                // The constructor already applies these values, so the property assignments below
                // repeat them. StopBits is set only here.
                ComDevice = new SerialPort(PortName, BaudRate, Parity, DataBits, StopBits);
                ComDevice.PortName = PortName;
                ComDevice.BaudRate = BaudRate;
                ComDevice.Parity = Parity;
                ComDevice.DataBits = DataBits;
                // With a 10 ms read timeout, ReadLine throws if the newline has not arrived yet.
                // The catch in Com_DataReceived then drops that partial line.
                ComDevice.ReadTimeout = 10;

                #region 为串口Com1注册数据接收上报
                // DataReceived runs on a thread-pool thread, so handlers must marshal to the UI
                // thread themselves.
                ComDevice.DataReceived += new SerialDataReceivedEventHandler(Com_DataReceived);
                #endregion
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PlatformScaleLog));
            }
        }

        /// <summary>
        /// 发送数据(用于发送十六进制数据)
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SendData(byte[] data)
        {
            try
            {
                //判断串口是否已被打开
                if (ComDevice.IsOpen)
                {
                    try
                    {
                        ComDevice.Write(data, 0, data.Length);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SendData(string data,bool isDataToArray = true)
        {
            try
            {
                //判断串口是否已被打开
                if (ComDevice.IsOpen)
                {
                    try
                    {
                        if (isDataToArray)
                        {
                            // This parses space-separated hex tokens, for example "01 0A" gives
                            // bytes 0x01 and 0x0A. A token that is not hex, or a double space,
                            // throws, and the method returns false.
                            var strs = data.Split(' ');
                            byte[] result = new byte[strs.Length];
                            for (int i = 0; i < result.Length; i++)
                            {
                                //16进制转换成数字
                                result[i] = (byte)Convert.ToInt32(strs[i], 16);
                            }
                            ComDevice.Write(result, 0, result.Length);
                        }
                        else
                        {
                            ComDevice.Write(data);
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Com_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (!m_IsTryToClosePort)
            {
                m_IsReceiving = true;
                try
                {
                    SerialPort ComDevice = (SerialPort)sender;
                    // ReadLine waits for SerialPort.NewLine, which defaults to "\n". Trim then
                    // removes the trailing "\r" and any spaces.
                    string Data = ComDevice.ReadLine().Trim();
                    if (m_DataReceived != null)
                    {
                        // The lock is taken on the delegate object itself, which is replaced on
                        // each subscribe. Calls are serialized only while the subscriber set stays
                        // the same.
                        lock (m_DataReceived)
                        {
                            // The sender is passed as null, so handlers cannot tell which port
                            // raised the reading.
                            m_DataReceived(null, Data);
                        }
                    } 
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    m_IsReceiving = false;
                }
            }
            
        }

        /// <summary>
        /// 打开端口连接
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            try
            {
                // The flag is cleared before opening so that receiving resumes after an earlier
                // Close.
                m_IsTryToClosePort = false;
                if (!ComDevice.IsOpen)
                {
                    ComDevice.Open();
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// 关闭端口连接
        /// </summary>
        public void Close()
        {
            try
            {
                m_IsTryToClosePort = true;
                if (ComDevice != null && ComDevice.IsOpen)
                {
                    ComDevice.Close();
                }
            }
            catch (Exception ex)
            {
              
            }
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// The finalizer closes the port if Dispose was never called. The class does not implement
        /// IDisposable, so a using block does not apply to it.
        /// </summary>
        ~ScalePort()
        {
            Close();
        }
    }
}
