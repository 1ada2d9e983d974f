using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using PCManualScale.Common;
namespace PCManualScale.Model
{
    /// <summary>
    /// Live connection status of the scale and the PLC for the UI. Unlike the detail model, it
    /// notifies only when a value actually changes.
    /// </summary>
    public class ScaleMachineNotify : INotifyPropertyChanged, IDisposable
    {
        #region 复合材料
        #region 接口
        /// <summary>
        /// 电子称的状态
        /// </summary>
        private bool _ScaleRealState = false;
        /// <summary>
        /// The equality guard suppresses repeated notifications when the polling code writes the
        /// same state every cycle.
        /// </summary>
        public bool ScaleRealState
        {
            get
            {
                return _ScaleRealState;
            }
            set
            {
                if (_ScaleRealState != value)
                {
                    _ScaleRealState = value;
                    OnPropertyChanged("ScaleRealState");
                }
            }
        }

        /// <summary>
        /// PLC状态
        /// </summary>
        private bool _PLCRealState = false;
        public bool PLCRealState
        {
            get
            {
                return _PLCRealState;
            }
            set
            {
                if (_PLCRealState != value)
                {
                    _PLCRealState = value;
                    OnPropertyChanged("PLCRealState");
                }
            }
        }

        #endregion

        //属性变更事件
        private PropertyChangedEventHandler m_PropertyChanged;

        /// <summary>
        /// This uses the same lock-free compare-and-swap subscribe and unsubscribe pattern as the
        /// other models.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler h;
                PropertyChangedEventHandler valueBefore;
                PropertyChangedEventHandler valueAfter;

                h = m_PropertyChanged;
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
                do
                {
                    valueBefore = h;
                    valueAfter = (PropertyChangedEventHandler)Delegate.Remove(valueBefore, value);
                    h = Interlocked.CompareExchange(ref m_PropertyChanged, valueAfter, valueBefore);
                } while (h != valueBefore);
            }
        }

        //数据改变事件通知UI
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
            
        }
        #endregion
    }
}
