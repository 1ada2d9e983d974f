// Replacement for the maker's Modbus library (not to be had): the serial settings and station
// number that PLCManualScale hands to the Fatek library. Only the members that the callers use.
namespace MBDeviceService.Operation
{
    /// <summary>
    /// 串口连接设置和站号
    /// </summary>
    public class NetServer
    {
        public string PortName { get; set; }

        public int BaudRate { get; set; }

        /// <summary>
        /// System.IO.Ports.Parity as a number
        /// </summary>
        public int Parity { get; set; }

        public int DataBits { get; set; }

        /// <summary>
        /// System.IO.Ports.StopBits as a number
        /// </summary>
        public int StopBits { get; set; }

        public int StationNo { get; set; }
    }
}
