namespace PCManualScale.Common
{
    /// <summary>
    /// 台秤通讯类型；SystemSetting.ScaleCommType 是 int，所以这里用常量而不是枚举。
    /// Any value other than SmallScale means the big scale that answers R/Z/T commands.
    /// </summary>
    public class ScaleCommTypeEnum
    {
        /// <summary>
        /// 小台秤，自动连续发送重量
        /// </summary>
        public const int SmallScale = 0;
    }
}
