/*
 * Drives a platform scale over a serial port and turns its readings into a weighing cycle. Each
 * received line is parsed by GetScaleWeightData into RealWeight, which resets the offline counter
 * and raises ERealState and ERealWeight. WeighingStart first waits on a worker until the net
 * weight (RealWeight minus PreSumWeight) stays inside the zero band. WeighingJudge then polls the
 * net weight every 100 ms to raise the in-range, over-range and under-range events, while a
 * confirmed stable weight from StableTimesClass calls WeighingStop, which raises
 * EWeightUpLoadCompleted. PlatformScaleBig polls its device with R and sends Z and T to zero and
 * tare.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using PCManualScale.Common;
using PCManualScale.Model;

namespace PCManualScale.CustomScale
{
    /// <summary>
    /// 设备-地磅类基类
    /// </summary>
    public class PlatformScale
    {
        public event DelegateEventHandler.StateArgs ERealState;
        public event DelegateEventHandler.WeightArgs ERealWeight;
        public event DelegateEventHandler.StateArgs EZeroingCompleted;
        public event DelegateEventHandler.WeightArgs EWeightUpLoadCompleted;
        public event DelegateEventHandler.StateArgs EWeightInRange;
        public event DelegateEventHandler.StateArgs EWeightOverRange;
        public event DelegateEventHandler.StateArgs EWeightUnderRange;

        private ArrayList arrLog;
        /// <summary>
        /// 地磅设配
        /// </summary>
        public PlatformScaleModel platformScaleModel;
        /// <summary>
        /// ScalePort
        /// </summary>
        protected ScalePort scalePort;
        /// <summary>
        /// 地磅串口属性
        /// </summary>
        private SerialPortModel serialPortModel;
        /// <summary>
        /// 串口离线计时（秒）
        /// </summary>
        private int ScaleOffLineTime = 0;
        /// <summary>
        /// 模拟地磅的增量
        /// </summary>
        protected decimal RealWeight = 0;
        /// <summary>
        /// 单位：千克
        /// </summary>
        protected string ScaleUnit = "kg";
        /// <summary>
        /// 是否归零
        /// </summary>
        public bool IsZeroing = false;
        /// <summary>
        /// 是否计量
        /// </summary>
        public bool ScaleMetering = false;
        /// <summary>
        /// 重量超出范围
        /// </summary>
        private bool _WeightOverRange = false;
        /// <summary>
        /// 重量低于范围
        /// </summary>
        private bool _WeightUnderRange = false;
        /// <summary>
        /// 重量在范围内
        /// </summary>
        private bool _WeightInRange = false;
        /// <summary>
        /// 重量稳定
        /// </summary>
        public StableTimesClass WeighStableTimes;

        /// <summary>
        /// Opens the port and starts the offline watchdog immediately. platformScaleModel is not
        /// set here, so a caller assigns it before readings are judged or weighing starts. Any
        /// failure is logged and swallowed.
        /// </summary>
        public PlatformScale(SerialPortModel _serialPortModel)
        {
            try
            {
                arrLog = new ArrayList();
                serialPortModel = _serialPortModel;

                WeighStableTimes = new StableTimesClass();
                WeighStableTimes.stableTimesModel = new StableTimesModel();
                WeighStableTimes.StableTimesReadCompleted += new Action<object>(WeighStableTimes_StableTimesCompleted);

                // Parity and StopBits are held as numbers in SerialPortModel and cast straight to
                // the enum values.
                scalePort = new ScalePort(serialPortModel.PortName, serialPortModel.BaudRate, (Parity)serialPortModel.Parity, serialPortModel.DataBits, (StopBits)serialPortModel.StopBits);
                scalePort.DataReceived += scalePort_DataReceived;
                scalePort.Open();

                TestScalePortState();
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.PlatformScaleLog));
            }
        }
        /// <summary>
        /// Lets subclasses report the scale as online, raising ERealState(true) just as a received
        /// line does; handler exceptions are logged.
        /// </summary>
        protected void On_ERealState()
        {
            try
            {
                if (ERealState != null)
                    ERealState(true);
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.PlatformScaleLog));
            }
        }
        private void scalePort_DataReceived(object sender, string data)
        {
            try
            {
                // Any line at all, even one that does not parse, counts as a sign of life and
                // resets the counter that TestScalePortState advances.
                ScaleOffLineTime = 0;

                if (ERealState != null)
                    ERealState(true);


                // Every reading overwrites RealWeight. A line that is no weight gives back the last
                // RealWeight, so a garbled frame does not show as zero weight.
                RealWeight = GetScaleWeightData(data);
                if (ERealWeight != null)
                    ERealWeight(RealWeight);
                if (ScaleMetering)
                {
                    // While metering, the stability flag holds whether the net weight lies within
                    // OverproofDown to OverproofUp. For example, with PreSumWeight 1000 and limits
                    // -5 and 5, a reading of 1003 gives net 3 and true, and a reading of 1008
                    // gives false.
                    WeighStableTimes.stableTimesModel.StableTimesFlag = RealWeight - platformScaleModel.PreSumWeight >= platformScaleModel.OverproofDown && RealWeight - platformScaleModel.PreSumWeight <= platformScaleModel.OverproofUp;
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.PlatformScaleLog));
            }
        }
        /// <summary>
        /// Starts a loop that never ends. Each second it adds one to ScaleOffLineTime, which
        /// scalePort_DataReceived resets to 0. After three seconds without data (counter 3 &gt; 2),
        /// ERealState(false) is raised, and again every second until a line arrives.
        /// </summary>
        private void TestScalePortState()
        {
            try
            {
                //读取Serialport 状态
                Task taskGetData = new Task(() =>
                {
                    while (true)
                    {
                        ScaleOffLineTime += 1;
                        if (ScaleOffLineTime > 2)
                        {
                            if (ERealState != null)
                                ERealState(false);
                        }
                        Thread.Sleep(1000);
                    }
                });
                taskGetData.Start();
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.PlatformScaleLog));
            }
        }
        /// <summary>
        /// 计量开始
        /// </summary>
        public void WeighingStart()
        {
            try
            {
                // Starts a cycle with metering on and zeroing not yet reached. The range flags are
                // cleared without raising events, so the first range reading of this cycle raises
                // its event again.
                ScaleMetering = true;
                IsZeroing = false;
                WeightRangeInit();
                using (BackgroundWorker workerThread = new BackgroundWorker())
                {
                    workerThread.DoWork += ZeroingWorker_DoWork;
                    // Runs once the zero wait ends. EZeroingCompleted receives IsZeroing, which is
                    // true unless the zero wait threw before setting it. The range loop then
                    // starts, and the stability timer is restarted only when a stable time is
                    // configured.
                    workerThread.RunWorkerCompleted += (object send, RunWorkerCompletedEventArgs args) =>
                    {
                        if (EZeroingCompleted != null)
                            EZeroingCompleted(IsZeroing);
                        WeighingJudge();
                        if (ScaleMetering && platformScaleModel.WeightStableTimes > 0)
                        {
                            WeighStableTimes.Stop();
                            // WeightStableTimes is truncated to an integer and then multiplied by
                            // 1000, so 3 becomes 3000 and 2.5 becomes 2000.
                            WeighStableTimes.stableTimesModel.StableTimes = (int)platformScaleModel.WeightStableTimes * 1000;
                            WeighStableTimes.Start();
                        }
                        workerThread.Dispose();
                    };
                    // WeighingStart returns at once; EZeroingCompleted and the range loop follow
                    // later from RunWorkerCompleted.
                    workerThread.RunWorkerAsync();
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.PlatformScaleLog));
            }
        }
        /// <summary>
        /// 计量判断
        /// </summary>
        private void WeighingJudge()
        {
            try
            {
                using (BackgroundWorker workerThread = new BackgroundWorker())
                {
                    workerThread.DoWork += (send, args) =>
                    {
                        try
                        {
                            // Loops until metering ends or IsZeroing is cleared, as WeighingStop
                            // does, rechecking the net weight every 100 ms.
                            while (ScaleMetering && IsZeroing)
                            {
                                // The branches split the net weight: a value in [OverproofDown,
                                // OverproofUp] is in range, a value above is over, and a value
                                // below is under. With limits -5 and 5, net 7 sets only over and
                                // net -6 sets only under. Because each setter raises its event
                                // only on a change to true, a weight that stays over raises
                                // EWeightOverRange once.
                                if (RealWeight - platformScaleModel.PreSumWeight >= platformScaleModel.OverproofDown && RealWeight - platformScaleModel.PreSumWeight <= platformScaleModel.OverproofUp)
                                {
                                    WeightInRange = true;
                                    WeightOverRange = false;
                                    WeightUnderRange = false;
                                }
                                else if (RealWeight - platformScaleModel.PreSumWeight > platformScaleModel.OverproofUp)
                                {
                                    WeightInRange = false;
                                    WeightOverRange = true;
                                    WeightUnderRange = false;
                                }
                                else if (RealWeight - platformScaleModel.PreSumWeight < platformScaleModel.OverproofDown)
                                {
                                    WeightInRange = false;
                                    WeightOverRange = false;
                                    WeightUnderRange = true;
                                }
                                Thread.Sleep(100);
                            }
                        }
                        catch
                        {
                            throw;
                        }
                    };
                    workerThread.RunWorkerCompleted += (object send, RunWorkerCompletedEventArgs args) =>
                    {
                        workerThread.Dispose();
                    };
                    workerThread.RunWorkerAsync();
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.PlatformScaleLog));
            }
        }
        /// <summary>
        /// 重量超出范围
        /// </summary>
        public bool WeightOverRange
        {
            get
            {
                return _WeightOverRange;
            }
            set
            {
                // Setting the same value again does nothing, and a change to false is stored
                // silently; only a change to true raises EWeightOverRange.
                if (value != _WeightOverRange)
                {
                    _WeightOverRange = value;
                    if (value)
                    {
                        if (EWeightOverRange != null)
                            EWeightOverRange(value);
                    }
                }
            }
        }

        /// <summary>
        /// 重量低于范围
        /// </summary>
        public bool WeightUnderRange
        {
            get
            {
                return _WeightUnderRange;
            }
            set
            {
                // Follows the same rule as WeightOverRange: only a change from false to true
                // raises EWeightUnderRange.
                if (value != _WeightUnderRange)
                {
                    _WeightUnderRange = value;
                    if (value)
                    {
                        if (EWeightUnderRange != null)
                            EWeightUnderRange(value);
                    }
                }
            }
        }

        /// <summary>
        /// 重量在范围内
        /// </summary>
        public bool WeightInRange
        {
            get
            {
                return _WeightInRange;
            }
            set
            {
                // Follows the same rule: only a change from false to true raises EWeightInRange.
                if (value != _WeightInRange)
                {
                    _WeightInRange = value;
                    if (value)
                    {
                        if (EWeightInRange != null)
                            EWeightInRange(value);
                    }
                }
            }
        }
        /// <summary>
        /// 计量稳定的委托
        /// </summary>
        /// <param name="StableTimesFlag">稳定的状态为true</param>
        private void WeighStableTimes_StableTimesCompleted(object StableTimesFlag)
        {
            try
            {
                // The argument is the object passed with StableTimesReadCompleted. Only a true
                // value while still metering logs the automatic confirmation and ends the cycle.
                if ((bool)StableTimesFlag)
                {
                    if (ScaleMetering)
                    {
                        arrLog.Clear();
                        arrLog.Add(string.Format("重量稳定{0}秒后自动确认", (int)platformScaleModel.WeightStableTimes));
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.PlatformScaleLog));
                        WeighingStop();
                    }
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.PlatformScaleLog));
            }
        }
        /// <summary>
        /// 计量结束
        /// </summary>
        public void WeighingStop()
        {
            try
            {
                // Only a cycle that has finished zeroing can stop. Called during the zero wait or
                // when idle, it does nothing and raises no event.
                if (ScaleMetering && IsZeroing)
                {
                    ScaleMetering = false;
                    IsZeroing = false;
                    WeightRangeInit();
                    WeighStableTimes.Stop();
                    // The reported value is the last RealWeight as read from the scale, not the
                    // net weight against PreSumWeight.
                    if (EWeightUpLoadCompleted != null)
                        EWeightUpLoadCompleted(RealWeight);
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.PlatformScaleLog));
            }
        }
        /// <summary>
        /// 获取地磅的重量
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual decimal GetScaleWeightData(string data)
        {
            // The base version returns 0 for every line; PlatformScaleBig overrides it with its
            // own frame parsing.
            return 0;
        }
        /// <summary>
        /// 按下去皮按钮时
        /// </summary>
        public virtual void WeighingT()
        {
        }
        /// <summary>
        /// 重量范围标识初始化
        /// </summary>
        public void WeightRangeInit()
        {
            // Writes the backing fields directly so that no range event fires on reset.
            _WeightOverRange = false;
            _WeightUnderRange = false;
            _WeightInRange = false;
        }
        /// <summary>
        /// 置零倒计时
        /// </summary>
        private void ZeroingWorker_DoWork(object send, DoWorkEventArgs args)
        {
            try
            {
                arrLog.Clear();
                arrLog.Add(string.Format("计量开始,零点上下限[{0}-{1}]，判断", platformScaleModel.ZeroUpperlimit, platformScaleModel.ZeroLowerlimit));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.PlatformScaleLog));
                // n counts consecutive 100 ms samples with the net weight inside the zero band;
                // any sample outside the band resets it to 0.
                decimal n = 0;
                while (!IsZeroing && ScaleMetering)
                {
                    if (RealWeight - platformScaleModel.PreSumWeight >= platformScaleModel.ZeroLowerlimit && RealWeight - platformScaleModel.PreSumWeight <= platformScaleModel.ZeroUpperlimit)
                    {
                        n++;
                    }
                    else
                    {
                        n = 0;
                    }
                    // This uses decimal division, so with ZeroStableTimes 3 the loop breaks at n =
                    // 31 (3.1 > 3), after about 3.1 s of uninterrupted zero readings.
                    if (n / 10 > platformScaleModel.ZeroStableTimes)
                    {
                        break;
                    }
                    Thread.Sleep(100);
                }
                // Set both when the band was held long enough and when ScaleMetering went false;
                // the RunWorkerCompleted handler in WeighingStart reports this value.
                IsZeroing = true;
            }
            catch
            {
                throw;
            }
        }
    }
    /// <summary>
    /// 通过R/Z/T指令读取、归零、去皮的地磅
    /// </summary>
    public class PlatformScaleBig : PlatformScale
    {
        /// <summary>
        /// Starts R polling right after the base constructor has opened the port and started the
        /// watchdog.
        /// </summary>
        public PlatformScaleBig(SerialPortModel SerialPortModel)
            : base(SerialPortModel)
        {
            try
            {
                ReadWeightData();
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.PlatformScaleLog));
            }
        }
        protected override decimal GetScaleWeightData(string data)
        {
            decimal n = RealWeight;
            try
            {
                // Only 11-character lines are accepted, and the weight is read from characters 2
                // through 8. Any other length or an unparseable field keeps the last weight.
                if (data.Length == 11)
                {
                    decimal Weight = 0;
                    data = data.Substring(2, 7);
                    // decimal.TryParse uses the current culture, so the accepted decimal separator
                    // depends on the system settings.
                    if (decimal.TryParse(data, out Weight))
                    {
                        n = Weight;
                    }
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.PlatformScaleLog));
            }
            return n;
        }
        /// <summary>
        /// 读取数据
        /// </summary>
        private void ReadWeightData()
        {
            try
            {
                //读取Serialport 状态
                Task taskGetData = new Task(() =>
                {
                    // An endless poll that sends R and then waits 300 ms. When tare is not manual,
                    // a cycle is running and the net weight has fallen below ZeroLowerlimit, Z and
                    // then T follow with 200 ms gaps, which stretches that pass to about 700 ms.
                    while (true)
                    {
                        WriteR();
                        Thread.Sleep(300);
                        if (!platformScaleModel.IsManualTare && ScaleMetering && RealWeight - platformScaleModel.PreSumWeight < platformScaleModel.ZeroLowerlimit)
                        {
                            WriteZ();
                            Thread.Sleep(200);
                            WriteT();
                            Thread.Sleep(200);
                        }
                    }
                });
                taskGetData.Start();
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.PlatformScaleLog));
            }
        }
        /// <summary>
        /// 发送R指令，串口未打开时重新打开
        /// </summary>
        private void WriteR()
        {
            try
            {
                if (scalePort != null && scalePort.IsOpen)
                    scalePort.SendData("R", false);
                else
                    if (scalePort != null) scalePort.Open();
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.PlatformScaleLog));
            }
        }
        /// <summary>
        /// 发送T指令(去皮)
        /// </summary>
        private void WriteT()
        {
            try
            {
                if (scalePort != null && scalePort.IsOpen)
                    scalePort.SendData("T", false);
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.PlatformScaleLog));
            }
        }
        /// <summary>
        /// 发送Z指令(归零)
        /// </summary>
        private void WriteZ()
        {
            try
            {
                if (scalePort != null && scalePort.IsOpen)
                    scalePort.SendData("Z", false);
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.PlatformScaleLog));
            }
        }

        /// <summary>
        /// Tare button. When tare is not set to manual, it sends Z and then T on a separate task,
        /// 200 ms apart, matching the automatic sequence in ReadWeightData. With manual tare it
        /// does nothing.
        /// </summary>
        public override void WeighingT()
        {
            try
            {
                if (!platformScaleModel.IsManualTare)
                {
                    Task taskGetData = new Task(() =>
                    {
                        WriteZ();
                        Thread.Sleep(200);
                        WriteT();
                        Thread.Sleep(200);
                    });
                    taskGetData.Start();
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Error, TypeHelper.GetIns().GetDescription<LogTypeEnum>(LogTypeEnum.PlatformScaleLog));
            }
        }
    }
}
