using System.ComponentModel;

namespace PCManualScale.Common
{
    /// <summary>
    /// 日志保存路径枚举
    /// </summary>
    public enum LogTypeEnum
    {
        /// <summary>
        /// 地磅日志
        /// </summary>
        [Description("PlatformScaleLog")]
        PlatformScaleLog,
         /// <summary>
        /// 定制系统日志
        /// </summary>
        [Description("PCManualScaleLog")]
        PCManualScaleLog,
        /// <summary>
        /// 子系统日志
        /// </summary>
        [Description("IOManualScaleLog")]
        IOManualScaleLog,
        /// <summary>
        /// 条码扫描日志
        /// </summary>
        [Description("PCManualScaleBarcodeLog")]
        PCManualScaleBarcodeLog,
    }

}
