namespace PCManualScale.Model
{
    /// <summary>
    /// These are on or off switches for the checks applied when a material barcode is scanned. All
    /// of them are off by default.
    /// </summary>
    public class ScanBarcodeCheckModel
    {
        /// <summary>
        /// 物料条码核对
        /// </summary>
        private bool _BarcodeCheck = false;
        public bool BarcodeCheck
        {
            get { return _BarcodeCheck; }
            set { _BarcodeCheck = value; }
        }
        /// <summary>
        /// 过期检查
        /// </summary>
        private bool _ExpirationDate = false;
        public bool ExpirationDate
        {
            get { return _ExpirationDate; }
            set { _ExpirationDate = value; }
        }
        /// <summary>
        /// 禁止重复扫描;
        /// true禁止重复扫描，
        /// false允许重复扫描
        /// </summary>
        private bool _Rescan = false;
        /// <summary>
        /// true means a barcode may not be scanned twice. false allows rescanning.
        /// </summary>
        public bool Rescan
        {
            get { return _Rescan; }
            set { _Rescan = value; }
        }
        /// <summary>
        /// 条码称重容差
        /// </summary>
        private bool _BuckleWeight=false;
        public bool BuckleWeight
        {
            get { return _BuckleWeight; }
            set { _BuckleWeight = value; }
        }
    }
}
