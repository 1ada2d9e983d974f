/*
 * Holds the settings and live values for one stability check, raising PropertyChanged with the
 * property name on every set, even when the value is unchanged. StableTimes and IntervalTimes are
 * milliseconds read by StableTimesClass, which writes ConsumingTimes and reads StableTimesFlag.
 * RealWeight and the upper and lower weight limits default to 0, 200 and 50.
 */
using System.ComponentModel;

namespace PCManualScale.Model
{
    public class StableTimesModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local keeps a subscriber removed between the check and the
            // call from causing a null invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// 已消耗时间
        /// </summary>
        private int consumingTimes = 0;
        /// <summary>
        /// Written from the timer's thread-pool callback, so PropertyChanged for this property
        /// fires off the caller's thread.
        /// </summary>
        public int ConsumingTimes
        {
            get { return consumingTimes; }
            set { consumingTimes = value; OnPropertyChanged("ConsumingTimes"); }
        }
        /// <summary>
        /// 稳定时间
        /// </summary>
        private int stableTimes = 3000;
        public int StableTimes
        {
            get { return stableTimes; }
            set { stableTimes = value; OnPropertyChanged("StableTimes"); }
        }
        /// <summary>
        /// 间隔时间
        /// </summary>
        private int intervalTimes = 50;
        public int IntervalTimes
        {
            get { return intervalTimes; }
            set { intervalTimes = value; OnPropertyChanged("IntervalTimes"); }
        }
        /// <summary>
        /// 实时重量
        /// </summary>
        private decimal realWeight = 0;
        public decimal RealWeight
        {
            get { return realWeight; }
            set { realWeight = value; OnPropertyChanged("RealWeight"); }
        }
        /// <summary>
        /// 重量上限
        /// </summary>
        private decimal weightUpperLimit = 200;
        public decimal WeightUpperLimit
        {
            get { return weightUpperLimit; }
            set { weightUpperLimit = value; OnPropertyChanged("WeightUpperLimit"); }
        }
        /// <summary>
        /// 重量下限
        /// </summary>
        private decimal weightLowerLimit = 50;
        public decimal WeightLowerLimit
        {
            get { return weightLowerLimit; }
            set { weightLowerLimit = value; OnPropertyChanged("WeightLowerLimit"); }
        }
        /// <summary>
        /// 判断是否稳定
        /// </summary>
        private bool _StableTimesFlag = false;
        /// <summary>
        /// StableTimesClass restarts its clock on every tick where this is false, and passes its
        /// value to the completion handler.
        /// </summary>
        public bool StableTimesFlag
        {
            get { return _StableTimesFlag; }
            set { _StableTimesFlag = value; OnPropertyChanged("StableTimesFlag"); }
        }

    }
}
