namespace PCManualScale.Model
{
    /// <summary>
    /// Scale tolerances and stability settings. Every decimal starts at 0 until configured.
    /// </summary>
    public class PlatformScaleModel
    {
        private decimal _OverproofUp = 0;
        public decimal OverproofUp
        {
            get
            {
                return _OverproofUp;
            }
            set { _OverproofUp = value; }
        }

        private decimal _OverproofDown = 0;
        public decimal OverproofDown
        {
            get
            {
                return _OverproofDown;
            }
            set { _OverproofDown = value; }
        }

        private decimal _ZeroUpperlimit = 0;
        public decimal ZeroUpperlimit
        {
            get
            {
                return _ZeroUpperlimit;
            }
            set { _ZeroUpperlimit = value; }
        }

        private decimal _ZeroLowerlimit = 0;
        public decimal ZeroLowerlimit
        {
            get
            {
                return _ZeroLowerlimit;
            }
            set { _ZeroLowerlimit = value; }
        }

        /// <summary>
        /// This is declared as decimal even though it reads like a count.
        /// </summary>
        private decimal _ZeroStableTimes = 0;
        public decimal ZeroStableTimes
        {
            get
            {
                return _ZeroStableTimes;
            }
            set { _ZeroStableTimes = value; }
        }

        private decimal _WeightStableTimes = 0;
        public decimal WeightStableTimes
        {
            get
            {
                return _WeightStableTimes;
            }
            set { _WeightStableTimes = value; }
        }

        private bool _IsManualTare = false;
        public bool IsManualTare
        {
            get
            {
                return _IsManualTare;
            }
            set
            {
                _IsManualTare = value;
            }
        }

        /// <summary>
        /// The backing field is public, so it can be written directly without going through the
        /// property.
        /// </summary>
        public decimal _PreSumWeight = 0;
        public decimal PreSumWeight
        {
            get
            {
                return _PreSumWeight;
            }
            set
            {
                _PreSumWeight = value;
            }
        }
    }
}
