using PCManualScale.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
namespace PCManualScale.Model
{
    /// <summary>
    /// One recipe ingredient row for a work order. Only MaterialNo, MaterialName, SetValue,
    /// ActualValue and MaterialMeteringState raise PropertyChanged, so a bound view refreshes only
    /// for those five. Changes to the other properties show up only on a rebind.
    /// </summary>
    public class FormulaDetailModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// 序号
        /// </summary>
        public long DenseRank { get; set; }
        /// <summary>
        /// 部门
        /// </summary>
        public string BU_Code { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string WorkOrderNo { get; set; }
        /// <summary>
        /// 配方单号
        /// </summary>
        public string FormulaNo { get; set; }
        /// <summary>
        /// 配方产品编号
        /// </summary>
        public string ProductNo { get; set; }
        /// <summary>
        /// 计划批次数量
        /// </summary>
        public int Batch { get; set; }
        /// <summary>
        /// 当前批次
        /// </summary>
        public int CurrentBatch { get; set; }
        /// <summary>
        /// 开始批次
        /// </summary>
        public int StartBatch { get; set; }
        /// <summary>
        /// 是否逢批必停
        /// </summary>
        public bool IsJump { get; set; }
        /// <summary>
        /// 料管号--材料类型名
        /// </summary>
        public string ConduitNo { get; set; }
        /// <summary>
        /// 料斗号,料斗号指从PLC那取得的
        /// 料斗号
        /// </summary>
        public string BucketNo { get; set; }
        /// <summary>
        /// 物料编号
        /// </summary>
        private string _MaterialNo= string.Empty;
        /// <summary>
        /// The setter raises PropertyChanged even when the new value equals the old one, so
        /// assigning the same number still reaches every subscriber.
        /// </summary>
        public string MaterialNo
        {
            get { return _MaterialNo; }
            set 
            {
                _MaterialNo = value;
                OnPropertyChanged("MaterialNo");
            }
        }
        /// <summary>
        /// 物料名称
        /// </summary>
        private string _MaterialName = string.Empty;
        public string MaterialName
        {
            get { return _MaterialName; }
            set
            {
                _MaterialName = value;
                OnPropertyChanged("MaterialName");
            }
        }
        /// <summary>
        /// 公差
        /// </summary>
        public double Tolerance { get; set; }
        /// <summary>
        /// 设定数量
        /// </summary>
        private double _SetValue = 0.00;
        public double SetValue
        {
            get { return _SetValue; }
            set
            {
                _SetValue = value;
                OnPropertyChanged("SetValue");
            }
        }
        /// <summary>
        /// 实际数量
        /// </summary>
        private double _ActualValue = 0.00;
        /// <summary>
        /// This is written each time the scale reports a reading. Every write notifies subscribers,
        /// whether or not the value changed.
        /// </summary>
        public double ActualValue
        {
            get { return _ActualValue; }
            set
            {
                _ActualValue = value;
                OnPropertyChanged("ActualValue");
            }
        }
        /// <summary>
        /// 超限上限
        /// </summary>
        public double OverproofUp { get; set; }
        /// <summary>
        /// 超限下限
        /// </summary>
        public double OverproofDown { get; set; }

        /// <summary>
        /// 称重状态
        /// </summary>
        private MaterialMeasuringEnum _MaterialMeteringState= MaterialMeasuringEnum.WaitDownLoadFormula;
        /// <summary>
        /// The starting state is WaitDownLoadFormula, and Dispose and
        /// WorkOrderModel.FormulaDetailInLoad both set it back to that value.
        /// </summary>
        public MaterialMeasuringEnum MaterialMeteringState
        {
            get 
            {
                return _MaterialMeteringState;
            }
            set
            {
                _MaterialMeteringState = value;
                OnPropertyChanged("MaterialMeteringState");
            }
        }
        /// <summary>
        /// 扫码状态
        /// </summary>
        public BarcodeScanEnum BarcodeState { get; set; }
        /// <summary>
        /// 扫码的条码
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// The backing delegate for PropertyChanged. The add and remove accessors replace it with
        /// compare-and-swap instead of a lock.
        /// </summary>
        private PropertyChangedEventHandler m_PropertyChanged;
        /// <summary>
        /// 属性变更事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler h;
                PropertyChangedEventHandler valueBefore;
                PropertyChangedEventHandler valueAfter;

                h = m_PropertyChanged;
                // This is a lock-free subscribe. It builds the combined delegate from a snapshot
                // and retries when another thread swapped the field in the meantime. Delegates are
                // immutable, so the retry never loses a handler.
                do
                {
                    valueBefore = h;
                    valueAfter = (PropertyChangedEventHandler)Delegate.Combine(valueBefore, value);
                    h = Interlocked.CompareExchange(ref m_PropertyChanged, valueAfter, valueBefore);
                } while (h != valueBefore);
            }

            remove
            {
                PropertyChangedEventHandler h;
                PropertyChangedEventHandler valueBefore;
                PropertyChangedEventHandler valueAfter;

                h = m_PropertyChanged;
                // This is the matching lock-free unsubscribe. Removing a handler that was never
                // added leaves the list unchanged.
                do
                {
                    valueBefore = h;
                    valueAfter = (PropertyChangedEventHandler)Delegate.Remove(valueBefore, value);
                    h = Interlocked.CompareExchange(ref m_PropertyChanged, valueAfter, valueBefore);
                } while (h != valueBefore);
            }
        }
        /// <summary>
        /// 数据改变事件
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged(string propertyName)
        {
            // The field is read once, so a handler removed after the check is still called.
            PropertyChangedEventHandler handler = m_PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            // Dispose only resets the fields to blank values. Subscribers stay attached, so the
            // setters that notify fire once more during the reset.
            ActualValue = 0.00;
            Batch = 0;
            BU_Code = "";
            BucketNo = "";
            ConduitNo = "";
            CurrentBatch = 0;
            DenseRank = 0;
            FormulaNo = "";
            IsJump = false;
            MaterialNo = "";
            ProductNo = "";
            SetValue = 0.00;
            StartBatch = 0;
            Tolerance = 0.00;
            WorkOrderNo = "";
            OverproofUp = 0.00;
            OverproofDown = 0.00;
            // MaterialName and Barcode are not reset here, so they keep their old values after
            // Dispose.
            MaterialMeteringState = MaterialMeasuringEnum.WaitDownLoadFormula;
            BarcodeState = BarcodeScanEnum.NotScanning;
        }
    }
}
