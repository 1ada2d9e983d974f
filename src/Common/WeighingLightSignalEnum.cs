namespace PCManualScale.Common
{
    /// <summary>
    /// 称量时，各种ligth灯的信号枚举
    /// </summary>
    public enum WeighingLightSignalEnum
    {
        /// <summary>
        /// 红色灯信号
        /// </summary>
        RedLight = 0,
        /// <summary>
        /// 绿色灯信号
        /// </summary>
        GreenLight = 1,
        /// <summary>
        /// 黄色灯信号
        /// </summary>
        YellowLight = 2,
        /// <summary>
        /// 所有灯关闭
        /// </summary>
        AllLightOFF = 99
    }
}
