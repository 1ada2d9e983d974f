namespace PCManualScale.Common
{
    /// <summary>
    /// 物料码和产品码(Barcode)扫描枚举
    /// </summary>
    public enum BarcodeScanEnum
    {
        /// <summary>
        /// 未扫描
        /// </summary>
        NotScanning = 0,
        /// <summary>
        /// 扫描完成
        /// </summary>
        ScanComplete = 1,
        /// <summary>
        /// 等待扫描
        /// </summary>
        WaitScanning = 2
    }
}
