/*
 * Keeps a desired light pattern of red, green and yellow flags and sends it when it changes.
 * Callers pick a pattern with ChangeWeighingLightSignal or StateLightOff, which replace
 * sLightSignalArr. A loop started by the constructor compares it every 300 ms with the last
 * pattern sent and, while PLCState is true, calls the virtual WriteWeighingLightSignal to send it.
 * WriteWeighingLightSignalEnd decodes the current pattern for EWeighingLight, and the PLCState and
 * WeightConfirmValue setters raise their own events. Errors are logged, not thrown.
 */
using System;
using System.Collections;
using System.Linq;
using PCManualScale.Common;
using PCManualScale.Common.DeviceService;
using PCManualScale.Model;

namespace PCManualScale.CustomIOTemplate
{
    public class ManualScale
    {
        public delegate bool ScaleMetering();
        public event ScaleMetering EScaleMetering;

        /// <summary>
        /// PLC實時狀態委托
        /// </summary>
        /// <param name="value"></param>
        public delegate void RealTimeStateEventArgs(bool value);
        public event RealTimeStateEventArgs EPLCRealState;  // PLC實時狀態

        public delegate void WeightConfirmEventArgs();
        public event WeightConfirmEventArgs EWeightConfirm;  // 更新重量確認狀態

        public delegate void WeighingLightEventArgs(WeighingLightSignalEnum weighingLightSignal);
        public event WeighingLightEventArgs EWeighingLight;  // 秤重燈反饋

        public bool WindowsClose = false;

        /// <summary>
        /// 日志集
        /// </summary>
        protected ArrayList arrLog;

        /// <summary>
        /// 基本設置
        /// </summary>
        protected SystemSetting systemSetting;

        /// <summary>
        /// 設備服務(IP,Port)
        /// </summary>
        protected DeviceService deviceService;

        /// <summary>
        /// 已寫入的燈號信號燈數組
        /// </summary>
        protected string[] oLightSignalArr;

        /// <summary>
        /// 燈號信號燈數組[红灯、绿灯、黄灯、警示]
        /// </summary>
        protected string[] sLightSignalArr = new string[] { "0", "0", "0", "0" };

        /// <summary>
        /// 燈號信號Bool
        /// </summary>
        protected bool isLightSignalChange = false;

        /// <summary>
        /// 寫入燈號動作是否完成關鍵Bool
        /// </summary>
        protected bool isWriteLightSignalEnd = true;


        /// <summary>
        /// 燈號信號Item
        /// </summary>
        protected Device dLight = null;

        /// <summary>
        /// PLC實時狀態
        /// </summary>
        private bool _PLCState = false;

        /// <summary>
        /// 確認重量提交狀態
        /// </summary>
        private bool _WeightConfirmValue = false;

        /// <summary>
        /// 建構初始化
        /// </summary>
        /// <param name="_systemSetting"></param>
        /// <param name="_deviceService"></param>
        public ManualScale(SystemSetting _systemSetting, DeviceService _deviceService)
        {
            try
            {
                arrLog = new ArrayList();

                systemSetting = _systemSetting;

                deviceService = _deviceService;
 
                // Each constructed object starts its own endless light loop here, so building two
                // ManualScale objects runs two loops.
                WriteLightSignal();

            }
            catch (Exception ex)
            {
                // Errors go to Log\Error with the IOManualScaleLog description, or its enum name,
                // as the file prefix.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.IOManualScaleLog));
            }

        }

        /// <summary>
        /// Raises EPLCRealState only on a real change, so setting true twice fires once; the light
        /// loop sends nothing while it is false.
        /// </summary>
        protected bool PLCState
        {
            get
            {
                return _PLCState;
            }
            set
            {
                if (_PLCState != value)
                {
                    _PLCState = value;
                    if (EPLCRealState != null) EPLCRealState(value);
                }

            }
        }

        protected bool WeightConfirmValue
        {
            get
            {
                return _WeightConfirmValue;
            }
            set
            {
                // Unlike PLCState, every set to true raises EWeightConfirm, even when it was
                // already true, and setting false raises nothing.
                _WeightConfirmValue = value;
                if (value)
                {
                    if (EWeightConfirm != null) EWeightConfirm();
                }
            }
        }

        /// <summary>
        /// 關燈狀態
        /// </summary>
        public void StateLightOff()
        {
            try
            {
                // Only the desired pattern changes here; the loop sends it on its next pass once
                // PLCState is true.
                ChangeWeighingLightSignal(WeighingLightSignalEnum.AllLightOFF);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.IOManualScaleLog));
            }
        }

        /// <summary>
        /// 定時寫入訊號燈
        /// </summary>
        public void WriteLightSignal()
        {
            try
            {
                // A one-element marker never equals a three- or four-element pattern, so the first
                // pass with PLCState true always sends the current one, such as the initial
                // {"0","0","0","0"}.
                oLightSignalArr = new String[] { "0" };
                System.Threading.Tasks.Task task = new System.Threading.Tasks.Task(() =>
                {
                    // The task loops forever at 300 ms and exits only with the process; an
                    // exception inside a pass is logged and the next pass goes on.
                    while (true)
                    {
                        try
                        {
                            // ChangeWeighingLightSignal replaces the array instead of changing it
                            // in place, so this reference keeps one fixed pattern for both the
                            // compare and the record below.
                            string[] writeLightSignalArr = sLightSignalArr;
                            isLightSignalChange = !oLightSignalArr.SequenceEqual(writeLightSignalArr);  //串列比對(一樣 返回True;反之False)
                            // While PLCState is false nothing is sent and the record stays as it
                            // was, so after the connection returns only the newest pattern goes
                            // out; patterns set and replaced meanwhile are skipped.
                            if (PLCState && isLightSignalChange)   //當連線狀態為true && 燈號狀態改變
                            {
                                // The base method is empty; a derived class supplies the write,
                                // which runs on this loop's thread.
                                WriteWeighingLightSignal();
                                // The pattern taken before the write is recorded as sent, so a
                                // change made during WriteWeighingLightSignal is written next pass.
                                oLightSignalArr = writeLightSignalArr;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.IOManualScaleLog));
                        }
                        // The pause follows failed passes too, so an error that repeats is logged
                        // about three times a second.
                        System.Threading.Thread.Sleep(300);
                    }
                });
                // Start queues the loop on the thread pool and returns at once, so the constructor
                // does not wait for it.
                task.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }

        /// <summary>
        /// 改變指示燈
        /// </summary>
        /// <param name="weighingLightSignal"></param>
        public void ChangeWeighingLightSignal(WeighingLightSignalEnum weighingLightSignal)
        {
            // Each case builds a new three-element array ordered red, green, yellow with at most
            // one "1", so after the first change the fourth entry of the initial pattern is gone;
            // any value not listed turns all off.
            switch (weighingLightSignal)
            {
                case WeighingLightSignalEnum.RedLight:
                    sLightSignalArr = new String[3] { "1", "0", "0" };
                    break;
                case WeighingLightSignalEnum.GreenLight:
                    sLightSignalArr = new String[3] { "0", "1", "0" };
                    break;
                case WeighingLightSignalEnum.YellowLight:
                    sLightSignalArr = new String[3] { "0", "0", "1" };
                    break;
                case WeighingLightSignalEnum.AllLightOFF:
                    sLightSignalArr = new String[3] { "0", "0", "0" };
                    break;
                default:
                    sLightSignalArr = new String[3] { "0", "0", "0" };
                    break;
            }
        }

        /// <summary>
        /// 寫入燈號
        /// </summary>
        public virtual void WriteWeighingLightSignal() { }

        /// <summary>
        /// 完成寫入燈號
        /// </summary>
        public void WriteWeighingLightSignalEnd()
        {
            try
            {
                WeighingLightSignalEnum weighingLightSignalEnum;
                // This decodes the desired pattern, which may not have been sent yet, checking
                // red, then green, then yellow: {"0","1","0"} gives GreenLight and all zeros gives
                // AllLightOFF.
                if (sLightSignalArr[0] == "1") weighingLightSignalEnum = WeighingLightSignalEnum.RedLight;
                else if (sLightSignalArr[1] == "1") weighingLightSignalEnum = WeighingLightSignalEnum.GreenLight;
                else if (sLightSignalArr[2] == "1") weighingLightSignalEnum = WeighingLightSignalEnum.YellowLight;
                else weighingLightSignalEnum = WeighingLightSignalEnum.AllLightOFF;


                // Only the event is raised here; neither the PLC nor the recorded pattern is
                // touched.
                if (EWeighingLight != null) EWeighingLight(weighingLightSignalEnum);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.IOManualScaleLog));
            }
        }
    }
}
