namespace PCManualScale.Common
{
    /// <summary>
    /// IO交互通讯类型；SystemSetting.IOCommType 是 int，所以这里用常量而不是枚举。
    /// Any other value, the default 0 included, means the Fatek PLC on a serial port.
    /// </summary>
    public class IOCommTypeEnum
    {
        /// <summary>
        /// WH200 IO模块，Modbus TCP 连接
        /// </summary>
        public const int IOModule_Connect_WH200 = 1;
    }
}
