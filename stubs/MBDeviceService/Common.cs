// Replacement for the maker's Modbus library (not to be had): the command codes and the reply
// event type that IOManualScale uses. Only the members that the callers use are here.
using System.Collections.Generic;

namespace MBDeviceService.Common
{
    /// <summary>
    /// Modbus 功能码
    /// </summary>
    public enum CommandCode
    {
        /// <summary>
        /// 02 读离散输入
        /// </summary>
        ReadInputStatusCode = 0x02,
        /// <summary>
        /// 15 写多个线圈
        /// </summary>
        ForceMultipleCoilCode = 0x0F
    }

    /// <summary>
    /// Modbus 回复事件
    /// </summary>
    public class ModbusReceiveEvent
    {
        /// <summary>
        /// One entry per point, keyed by the point's address ("0", "1", …), valued "1" or "0".
        /// </summary>
        public delegate void MDRespondHandler(object sender, Dictionary<string, string> pointValue);
    }
}
