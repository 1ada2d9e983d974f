namespace PCManualScale.Common
{
    /// <summary>
    /// 物料称量状态枚举
    /// </summary>
    public enum MaterialMeasuringEnum
    {
        /// <summary>
        /// 等待下发配方时
        /// </summary>
        WaitDownLoadFormula = 1,
        /// <summary>
        /// 称量中
        /// </summary>
        Measuring = 2,
        /// <summary>
        /// 称量完成
        /// </summary>
        MeasurementComplete = 3
    }
}
