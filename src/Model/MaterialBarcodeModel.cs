using System;
namespace PCManualScale.Model
{
    /// <summary>
    /// A scanned material barcode record. The same type also carries the query filters (date range,
    /// unused only, work order), so one instance can be used both as a row and as a search request.
    /// </summary>
    public class MaterialBarcodeModel
    {
        private int _id;
        public int id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        private string _barcode;
        public string Barcode
        {
            get
            {
                return _barcode;
            }
            set
            {
                _barcode = value;
            }
        }

        /// <summary>
        /// This is false until something sets it. The name suggests it marks whether a shelf-life
        /// check applies.
        /// </summary>
        private bool _barcodeShelfLife = false;
        public bool BarcodeShelfLife
        {
            get
            {
                return _barcodeShelfLife;
            }
            set
            {
                _barcodeShelfLife = value;
            }
        }

        private string _materialno;
        public string MaterialNo
        {
            get
            {
                return _materialno;
            }
            set
            {
                _materialno = value;
            }
        }

        /// <summary>
        /// This is nullable, so a barcode with no unit weight can be told apart from one whose unit
        /// weight is zero.
        /// </summary>
        private decimal? _unitbarcodeweight;
        public decimal? UnitBarcodeWeight
        {
            get
            {
                return _unitbarcodeweight;
            }
            set
            {
                _unitbarcodeweight = value;
            }
        }

        /// <summary>
        /// 到期日期
        /// </summary>
        public DateTime ExpirationDate { get; set; }
        private bool _beused = false;
        public bool BeUsed
        {
            get
            {
                return _beused;
            }
            set
            {
                _beused = value;
            }
        }

        /// <summary>
        /// This defaults to the moment the object is built, not the time it was saved, unless it is
        /// overwritten.
        /// </summary>
        private DateTime _createtime = DateTime.Now;
        public DateTime CreateTime
        {
            get
            {
                return _createtime;
            }
            set
            {
                _createtime = value;
            }
        }

        public string MaterialName { get; set; }
        /// <summary>
        /// These are kept as strings, not DateTime, so any parsing depends on how the caller
        /// formats them.
        /// </summary>
        public string DateFrom { get; set; }
        public string DateTo { get; set; }
        public bool OnlyShowNoUsed { get; set; } = false;
        public bool QueryByDate { get; set; } = false;
        public string WorkOrderNo { get; set; }
        public string MaterialIssueNo { get; set; }
        public ScanBarcodeCheckModel barcodeCheckModel { get; set; }
    }
}
