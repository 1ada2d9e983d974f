/*
 * Runs a manual batching scale. It connects a platform scale, an IO or PLC link for lights and
 * operator confirmation, and, if enabled, a serial barcode scanner. It then steps CurrentWorkOrder
 * through its materials and batches. Scale callbacks are passed on to subscribers and turned into
 * light signals. A stable reported weight becomes a net weight by subtracting the running offset
 * PreSumWeight. Each material moves from WaitDownLoadFormula to Measuring to MeasurementComplete,
 * and every step finds the current material as the first Measuring entry of listFormulaDetails.
 * When barcode checking is on, a material completes only once its barcode state is ScanComplete,
 * whether the scan came before or after the weight settled. When no material is left waiting, the
 * batch is reported and then either the next batch is loaded or the work order ends and is reset.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PCManualScale.Common;
using PCManualScale.Common.DeviceService;
using PCManualScale.CustomIOTemplate;
using PCManualScale.CustomScale;
using PCManualScale.Model;

namespace PCManualScale.CustomScaleTemplate
{
    /// <summary>
    /// Callers drive it through the public OnS_ methods and listen on its events; the rest runs
    /// from the scale, IO and scanner callbacks that the constructor wires up.
    /// </summary>
    public class PCManualScaleTemplate
    {

        /// <summary>
        /// Scratch list handed to Log.WriteReadmeLog. Each logging step either clears it or
        /// replaces it with a new list before adding its one message, so a write carries only the
        /// current line.
        /// </summary>
        private ArrayList arrLog;
        /// <summary>
        /// Read throughout: the scale and IO communication types, the serial port parameters, and
        /// the ScanBarcodeCheck options that switch barcode verification on and supply its flags.
        /// </summary>
        private SystemSetting systemSetting;
        /// <summary>
        /// Passed unchanged to the IO or PLC scale constructor; this class does not use it
        /// otherwise.
        /// </summary>
        private DeviceService deviceService;
        #region 对象
        /// <summary>
        /// 台秤对象
        /// </summary>
        public PlatformScale platformScale;
        /// <summary>
        /// 台秤和PLC通讯（包含交互信号和实时通讯）
        /// </summary>
        public ManualScale ioScale;
        /// <summary>
        /// 网口扫描枪
        /// </summary>
        protected NetRs232 netBarcode;
        #endregion

        #region 委托事件
        #region 实时状态
        /// <summary>
        /// 台秤连线状态
        /// </summary>
        /// <param name="value"></param>
        public delegate void RealTimeStateEventArgs(bool value);
        /// <summary>
        /// 台秤连线状态
        /// </summary>
        public event RealTimeStateEventArgs EScaleRealState;
        /// <summary>
        /// PLC连线状态
        /// </summary>
        public event RealTimeStateEventArgs EPLCRealState;
        #endregion

        #region 工单计量状态
        /// <summary>
        /// 重量
        /// </summary>
        /// <param name="value"></param>
        public delegate void ScaleWeightValueEventArgs(decimal value);
        /// <summary>
        /// 实时重量
        /// </summary>
        public event ScaleWeightValueEventArgs ERealWeight;
        /// <summary>
        /// 计量开始，零点判断结果
        /// </summary>
        public event RealTimeStateEventArgs EZeroingCompleted;
        /// <summary>
        /// 计量开始
        /// </summary>
        /// <param name="obj"></param>
        public delegate void ScaleEventArgs(object obj);
        /// <summary>
        /// 称量开始
        /// </summary>
        public event ScaleEventArgs EWeighingStart;
        /// <summary>
        /// 重量正常
        /// </summary>
        public event RealTimeStateEventArgs EWeightInRange;
        /// <summary>
        /// 重量超重
        /// </summary>
        public event RealTimeStateEventArgs EWeightOverRange;
        /// <summary>
        /// 重量不足
        /// </summary>
        public event RealTimeStateEventArgs EWeightUnderRange;
        /// <summary>
        /// 当前原料计量完成
        /// </summary>
        public event ScaleWeightValueEventArgs EWeightUpLoadCompleted;
        /// <summary>
        /// 批次计量完成
        /// </summary>
        public event ScaleEventArgs EBatchMeasuringComplete;
        /// <summary>
        /// 工单批次
        /// </summary>
        /// <param name="WorkOrderNo"></param>
        /// <param name="Batch"></param>
        public delegate void WOBatchEventArgs(string WorkOrderNo, int Batch);
        /// <summary>
        /// 下发批次
        /// </summary>
        public event WOBatchEventArgs EWOBatch;
        /// <summary>
        /// 工单结束
        /// </summary>
        public event ScaleEventArgs EWorkOrderEnd;
        /// <summary>
        /// 称量灯信号
        /// </summary>
        /// <param name="weighingLightSignal"></param>
        public delegate void WeighingLightEventArgs(WeighingLightSignalEnum weighingLightSignal);
        /// <summary>
        /// 称量信号灯
        /// </summary>
        public event WeighingLightEventArgs EWeighingLight;
        /// <summary>
        /// 验证条码
        /// </summary>
        /// <returns></returns>
        public delegate bool CheckScaleBarcodeEventArgs(string MaterialNo, string Barcode);
        /// <summary>
        /// 查询本地数据库是否存在当前料号和条码信息
        /// </summary>
        public event CheckScaleBarcodeEventArgs ECheckScaleBarcode;
        /// <summary>
        /// 修改条码信息
        /// </summary>
        public delegate void UpdateScaleBarcodeEventArgs(string MaterialNo, string Barcode);
        /// <summary>
        /// 修改条码信息（料号和条码）
        /// </summary>
        public event UpdateScaleBarcodeEventArgs EUpdateScaleBarcode;
        #endregion

        #endregion

        #region 对象属性

        /// <summary>
        /// Backing field for PreSumWeight. It starts at 0, so the first material's net weight
        /// equals the raw scale reading.
        /// </summary>
        private decimal _PreSumWeight = 0;
        /// <summary>
        /// 上次计量累计，这个值会跟随台秤使用
        /// </summary>
        private decimal PreSumWeight
        {
            get { return _PreSumWeight; }
            set
            {
                _PreSumWeight = value;
                // Copies every assignment into the scale's model so both hold the same offset. The
                // copy is skipped while platformScale is null, for example when InitLoadScale
                // threw before assigning it.
                if (platformScale != null)
                    platformScale.platformScaleModel.PreSumWeight = value;
            }
        }

        /// <summary>
        /// Last known scale and PLC connection flags. The two real-state handlers write them;
        /// manual confirmation and the light-off task read them.
        /// </summary>
        private ScaleMachineNotify _ScaleMachineRealTime;
        /// <summary>
        /// 磅秤设备实时状态
        /// </summary>
        public ScaleMachineNotify ScaleMachineRealTime
        {
            get { return _ScaleMachineRealTime; }
            set { _ScaleMachineRealTime = value; }
        }
        /// <summary>
        /// Work order being metered. It is created empty in the constructor, and its
        /// listFormulaDetails states drive every step. With a null list, OnS_NextMaterialMeterJudge
        /// starts nothing.
        /// </summary>
        private WorkOrderModel _CurrentWorkOrder;
        /// <summary>
        /// 当前工单
        /// </summary>
        public WorkOrderModel CurrentWorkOrder
        {
            get { return _CurrentWorkOrder; }
            set { _CurrentWorkOrder = value; }
        }
        #region 变量

        /// <summary>
        /// False while a scan is being handled. A scan arriving in that window is logged and
        /// dropped, not queued. It starts true so the first scan is accepted.
        /// </summary>
        private bool isScanComplete = true;
        /// <summary>
        /// Static, so one lock object is shared by every instance of the class. It keeps the
        /// scanner handler and ScanBarcodeCheckRun from reading and changing the measuring
        /// material's barcode state at the same time.
        /// </summary>
        private static object scanBarcodeState = new object();

        #endregion



        #endregion

        /// <summary>
        /// Creates the state objects before any handler that writes into them is wired, then loads
        /// the scale, the IO link and the scanner in that order. Each loader catches and logs its
        /// own errors, so a device that fails may leave its field null while construction carries
        /// on.
        /// </summary>
        public PCManualScaleTemplate(SystemSetting _systemSetting, DeviceService _deviceService)
        {//台秤加载
            try
            {
                arrLog = new ArrayList();
                systemSetting = _systemSetting;
                deviceService = _deviceService;
                ScaleMachineRealTime = new ScaleMachineNotify();
                CurrentWorkOrder = new WorkOrderModel();

                InitLoadScale();
                InitLoadIOScale();
                // Inner try, so a scanner that cannot be created or opened is logged without
                // undoing the scale and IO links loaded just before.
                try
                {
                    // The scanner exists only when barcode checking is enabled; otherwise
                    // netBarcode stays null and no scan callback ever runs.
                    if (systemSetting.ScanBarcodeCheck.BarcodeCheck)
                    {
                        // Parity and stop bits from the settings are cast to the System.IO.Ports
                        // enums that the port needs.
                        netBarcode = new NetRs232(systemSetting.BarcodeSerialPort.PortName
                                                   , systemSetting.BarcodeSerialPort.BaudRate
                                                   , (System.IO.Ports.Parity)systemSetting.BarcodeSerialPort.Parity
                                                    , systemSetting.BarcodeSerialPort.DataBits
                                                   , (System.IO.Ports.StopBits)systemSetting.BarcodeSerialPort.StopBits
                                                  );
                        // The handler is attached before Open, so data that arrives as soon as the
                        // port opens already has a receiver.
                        netBarcode.DataReceived += new DelegateEventHandler.DataReceivedArgs(netBarcode_DataReceived);
                        netBarcode.Open();
                    }
                }
                catch (Exception ex)
                {
                    Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }

        #region 台秤

        /// <summary>
        /// 加载台秤
        /// </summary>
        private void InitLoadScale()
        {
            try
            {
                // Only SmallScale selects PlatformScaleSmall; any other ScaleCommType gets
                // PlatformScaleBig. The same setting later decides how OnS_WeightUpLoadCompleted
                // moves PreSumWeight.
                if (systemSetting.ScaleCommType == ScaleCommTypeEnum.SmallScale)
                    platformScale = new PlatformScaleSmall(systemSetting.ScaleSerialPort);
                else
                    platformScale = new PlatformScaleBig(systemSetting.ScaleSerialPort);

                // A fresh model is attached before the handlers are wired.
                // OnScale_SetWeighingParam, OnScale_WeighingStart and the PreSumWeight setter all
                // write into it.
                platformScale.platformScaleModel = new PlatformScaleModel();
                //*小台秤实时状态判断
                platformScale.ERealState += new DelegateEventHandler.StateArgs(platformScale_ERealState);
                //*小台秤实时重量
                platformScale.ERealWeight += new DelegateEventHandler.WeightArgs(platformScale_ERealWeight);
                //*小台秤零点判断结果 
                platformScale.EZeroingCompleted += new DelegateEventHandler.StateArgs(platformScale_EZeroingCompleted);
                //*条码计量重量状态判断
                platformScale.EWeightInRange += new DelegateEventHandler.StateArgs(platformScale_EWeightInRange);
                //*重量超重状态判断
                platformScale.EWeightOverRange += new DelegateEventHandler.StateArgs(platformScale_EWeightOverRange);
                //*重量不足状态判断
                platformScale.EWeightUnderRange += new DelegateEventHandler.StateArgs(platformScale_EWeightUnderRange);
                //*重量是否稳态成功
                platformScale.EWeightUpLoadCompleted += new DelegateEventHandler.WeightArgs(platformScale_EWeightUpLoadCompleted);

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }

        #region 台秤事件绑定

        /// <summary>
        /// 台秤实时状态
        /// </summary>
        /// <param name="realstate"></param>
        void platformScale_ERealState(bool realstate)
        {
            try
            {
                if (EScaleRealState != null)
                    EScaleRealState(realstate);
                // Recorded after the event is raised, so a subscriber that throws skips this
                // update. OnS_EWeightConfirm refuses confirmation while this flag is false.
                ScaleMachineRealTime.ScaleRealState = realstate;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }
        /// <summary>
        /// 台秤当前实时计量重量
        /// </summary>
        /// <param name="realweight"></param>
        void platformScale_ERealWeight(decimal realweight)
        {
            try
            {
                // Net of what earlier materials left on the scale. With PreSumWeight 12.5 and a
                // raw reading of 20, RealTimeWeight and the event value are both 7.5.
                // OnS_EWeightConfirm checks this same value against the material's limits.
                CurrentWorkOrder.RealTimeWeight = realweight - PreSumWeight;
                if (ERealWeight != null)
                    ERealWeight(CurrentWorkOrder.RealTimeWeight);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }
        /// <summary>
        /// 台秤条码计量零点判断结果
        /// </summary>
        /// <param name="zerostate">true 零点正常</param>
        void platformScale_EZeroingCompleted(bool zerostate)
        {
            try
            {
                if (EZeroingCompleted != null)
                    EZeroingCompleted(zerostate);

                // The zero check result is only forwarded and logged here; no step in this class
                // branches on it.
                arrLog = new ArrayList();
                arrLog.Add("计量开始，零点判断结果-" + (zerostate ? "true" : "false"));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }
        /// <summary>
        /// 重量正在范围内
        /// </summary>
        /// <param name="weightstate">true 正常</param>
        void platformScale_EWeightInRange(bool weightstate)
        {
            try
            {
                if (EWeightInRange != null)
                    EWeightInRange(weightstate);
                arrLog = new ArrayList();
                arrLog.Add("重量正常，亮绿灯");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                // Green for in range. The public event and the log come first, so a subscriber
                // that throws means the light is not changed. The colour is fixed by which scale
                // event fired; weightstate is forwarded but not consulted.
                ioScale.ChangeWeighingLightSignal(WeighingLightSignalEnum.GreenLight);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }
        /// <summary>
        /// 重量正在范围外-超重
        /// </summary>
        /// <param name="weightstate">true 有效</param>
        void platformScale_EWeightOverRange(bool weightstate)
        {
            try
            {
                if (EWeightOverRange != null)
                    EWeightOverRange(weightstate);
                arrLog = new ArrayList();
                arrLog.Add("重量超重，亮红灯");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                // Red for overweight. As in the other two range handlers, the call sits inside the
                // try, so a failure from ioScale is logged rather than passed back to the scale.
                ioScale.ChangeWeighingLightSignal(WeighingLightSignalEnum.RedLight);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }
        /// <summary>
        /// 重量正在范围外-欠重
        /// </summary>
        /// <param name="weightstate">true 有效</param>
        void platformScale_EWeightUnderRange(bool weightstate)
        {
            try
            {
                if (EWeightUnderRange != null)
                    EWeightUnderRange(weightstate);
                arrLog = new ArrayList();
                arrLog.Add("重量不足，亮黄灯");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                // Yellow for underweight; it follows the same order as the green and red handlers:
                // event, log, then light.
                ioScale.ChangeWeighingLightSignal(WeighingLightSignalEnum.YellowLight);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }
        /// <summary>
        /// 重量稳态上报完成
        /// </summary>
        /// <param name="weight"></param>
        void platformScale_EWeightUpLoadCompleted(decimal weight)
        {
            try
            {
                if (EWeightUpLoadCompleted != null)
                    EWeightUpLoadCompleted(weight);
                arrLog = new ArrayList();
                arrLog.Add("获取台秤上报重量：" + weight);
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                // The public event and the log get the raw reported weight, but the workflow gets
                // the net value. For example, raw 25 with PreSumWeight 10 passes 15 on, and
                // OnS_WeightUpLoadCompleted then uses that net value to move the offset.
                OnS_WeightUpLoadCompleted(weight - PreSumWeight);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }

        /// <summary>
        /// 设置台秤计量参数
        /// </summary>
        /// <param name="ZeroUpperlimit"></param>
        /// <param name="ZeroLowerlimit"></param>
        /// <param name="ZeroStableTimes"></param>
        /// <param name="WeightStableTimes"></param>
        public void OnScale_SetWeighingParam(decimal ZeroUpperlimit, decimal ZeroLowerlimit, decimal ZeroStableTimes, decimal WeightStableTimes, bool IsManualTare)
        {
            try
            {
                // Copies the zero window, the stability counts and the tare mode straight into the
                // scale model. IsManualTare also decides whether PreSumWeight accumulates on a
                // small scale.
                platformScale.platformScaleModel.ZeroUpperlimit = ZeroUpperlimit;
                platformScale.platformScaleModel.ZeroLowerlimit = ZeroLowerlimit;
                platformScale.platformScaleModel.ZeroStableTimes = ZeroStableTimes;
                platformScale.platformScaleModel.WeightStableTimes = WeightStableTimes;
                platformScale.platformScaleModel.IsManualTare = IsManualTare;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }

        /// <summary>
        /// 开始计量
        /// </summary>
        /// <param name="OverproofUp">计量范围上限</param>
        /// <param name="OverproofDown">计量范围下限</param>
        private void OnScale_WeighingStart(double OverproofUp, double OverproofDown)
        {
            try
            {
                // The limits arrive as double from the formula detail and are cast to decimal.
                // They are written before WeighingStart so they are in place when the scale starts
                // metering.
                platformScale.platformScaleModel.OverproofUp = (decimal)OverproofUp;
                platformScale.platformScaleModel.OverproofDown = (decimal)OverproofDown;
                platformScale.WeighingStart();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }

        /// <summary>
        /// 停止计量
        /// </summary>
        private void OnScale_WeighingStop()
        {
            try
            {
                // In this class, the only caller is a manual confirmation that passed every check
                // in OnS_EWeightConfirm.
                platformScale.WeighingStop();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }

        #endregion

        #endregion

        #region IO交互

        /// <summary>
        /// 加载IO交互
        /// </summary>
        public void InitLoadIOScale()
        {
            try
            {
                // Only IOModule_Connect_WH200 selects IOManualScale; every other IOCommType gets
                // PLCManualScale. Both are used through the ManualScale field type.
                if (systemSetting.IOCommType == IOCommTypeEnum.IOModule_Connect_WH200)
                    ioScale = new IOManualScale(systemSetting, deviceService);
                else
                    ioScale = new PLCManualScale(systemSetting, deviceService);

                // This one is a query rather than a notification: the IO side calls it to learn
                // whether the scale is metering, and the handler returns
                // platformScale.ScaleMetering.
                ioScale.EScaleMetering += new ManualScale.ScaleMetering(ioScale_EScaleMetering);//*采料状态
                ioScale.EPLCRealState += new ManualScale.RealTimeStateEventArgs(ioScale_EPLCRealState);//*PLC连线状态
                // A confirmation coming from the IO side goes through the same checks as a call to
                // the public OnS_EWeightConfirm.
                ioScale.EWeightConfirm += new ManualScale.WeightConfirmEventArgs(ioScale_EWeightConfirm);//*重量确认
                ioScale.EWeighingLight += new ManualScale.WeighingLightEventArgs(ioScale_EWeighingLight);//*称量灯
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }


        /// <summary>
        /// 采料状态
        /// </summary>
        /// <returns></returns>
        bool ioScale_EScaleMetering() { return platformScale.ScaleMetering; }

        /// <summary>
        /// PLC实时状态
        /// </summary>
        /// <param name="realstate"></param>
        void ioScale_EPLCRealState(bool realstate)
        {
            try
            {
                if (EPLCRealState != null)
                    EPLCRealState(realstate);
                // The light-off task polls this flag and waits for it to be true before switching
                // lights off. As with the scale flag, a subscriber that throws skips the update.
                ScaleMachineRealTime.PLCRealState = realstate;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }


        #region 无开关量
        /// <summary>
        /// 重量强制确认
        /// </summary>
        void ioScale_EWeightConfirm()
        {
            try
            {
                arrLog.Clear();
                arrLog.Add("重量手动确认完成");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                // Hands over to OnS_EWeightConfirm, which logs its own outcome for each check it
                // fails or passes.
                OnS_EWeightConfirm();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }

        /// <summary>
        /// 称量信号灯
        /// </summary>
        /// <param name="weighingLightSignal"></param>
        void ioScale_EWeighingLight(WeighingLightSignalEnum weighingLightSignal)
        {
            try
            {
                // Only forwards the signal to subscribers; the physical lights are set through
                // ioScale by the range handlers and the light-off task.
                if (EWeighingLight != null)
                    EWeighingLight(weighingLightSignal);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }
        #endregion



        #endregion

        #region 工单计量

        /// <summary>
        /// 工单开始计量
        /// </summary>
        public void OnS_WorkOrderStart()
        {
            try
            {
                // SystemMetering lets the scanner handler act; scans are ignored until it is set.
                // The offset is reset so the first material's net weight is the raw reading.
                CurrentWorkOrder.SystemMetering = true;
                PreSumWeight = 0;
                // Goes through the virtual pre-check so a derived class can add conditions before
                // the first material starts.
                OnS_NextMaterialMeterJudgePre();//*下一原料计量预判断
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }
        /// <summary>
        /// 称量开始前置判断
        /// </summary>
        protected virtual void OnS_NextMaterialMeterJudgePre()
        {
            try
            {
                // The base version adds no condition. Only OnS_WorkOrderStart goes through this
                // hook; later materials and batches call OnS_NextMaterialMeterJudge directly, so
                // an override affects only the start of a work order.
                OnS_NextMaterialMeterJudge();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }
        /// <summary>
        /// 下一原料计量最终判断
        /// </summary>
        protected void OnS_NextMaterialMeterJudge()
        {
            try
            {
                arrLog.Clear();
                arrLog.Add("下一原料计量判断");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));

                // A null formula list starts nothing; only the header line above is logged.
                if (CurrentWorkOrder.listFormulaDetails != null)
                {
                    if (CurrentWorkOrder.listFormulaDetails.Where(ms => ms.MaterialMeteringState == MaterialMeasuringEnum.WaitDownLoadFormula).Count() > 0)
                    {
                        // Takes the first waiting material in list order, so materials are weighed
                        // in the order of listFormulaDetails. The Count test above already ensures
                        // a match exists.
                        FormulaDetailModel fdm = CurrentWorkOrder.listFormulaDetails.Where(sms => sms.MaterialMeteringState == MaterialMeasuringEnum.WaitDownLoadFormula).FirstOrDefault();
                        if (fdm != null)
                        {
                            // Marked Measuring before OnS_MaterialStartRun, which finds the
                            // material by that state rather than taking it as an argument. Every
                            // later step locates the current material the same way.
                            fdm.MaterialMeteringState = MaterialMeasuringEnum.Measuring;
                            arrLog.Clear();
                            arrLog.Add(string.Format("批次有原料[{0}]继续称量", fdm.MaterialNo));
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                            OnS_MaterialStartRun();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }

        /// <summary>
        /// 称量开始
        /// </summary>
        private void OnS_MaterialStartRun()
        {
            try
            {
                // No state changes here; the material was already marked Measuring by
                // OnS_NextMaterialMeterJudge, and nothing happens if none is found.
                FormulaDetailModel fdm = CurrentWorkOrder.listFormulaDetails.Where(w => w.MaterialMeteringState == MaterialMeasuringEnum.Measuring).FirstOrDefault();
                if (fdm != null)
                {
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("原料[{0}]计量启动", fdm.MaterialNo));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                    // The limits are copied onto the work order before the start event, so
                    // EWeighingStart subscribers can read them there.
                    CurrentWorkOrder.OverproofUp = fdm.OverproofUp;
                    CurrentWorkOrder.OverproofDown = fdm.OverproofDown;
                    // EWeighingStart is raised with the value true, before the scale itself is
                    // started.
                    if (EWeighingStart != null)
                        EWeighingStart(true);
                    OnScale_WeighingStart(fdm.OverproofUp, fdm.OverproofDown);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }

        /// <summary>
        /// 计量手动确认
        /// </summary>
        public void OnS_EWeightConfirm()
        {
            try
            {
                // Confirmation passes four checks in turn: a material is Measuring, the scale is
                // connected, the net weight is within the limits, and the scale is both metering
                // and zeroing. The first failure logs a message and stops.
                FormulaDetailModel fdm = CurrentWorkOrder.listFormulaDetails.Where(w => w.MaterialMeteringState == MaterialMeasuringEnum.Measuring).FirstOrDefault();
                if (fdm != null)
                {
                    ///判断台秤是否连线
                    if (!ScaleMachineRealTime.ScaleRealState)
                    {
                        arrLog.Clear();
                        arrLog.Add("磅秤连线异常");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                        return;
                    }
                    ///当前重量较验
                    if (CurrentWorkOrder.RealTimeWeight < (decimal)fdm.OverproofDown
                        || CurrentWorkOrder.RealTimeWeight > (decimal)fdm.OverproofUp)
                    {
                        // The range is closed at both ends. With limits 9.5 to 10.5, a net weight
                        // of 10.5 passes and 10.6 arrives here.
                        arrLog.Clear();
                        arrLog.Add("重量不在范围内");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                        return;
                    }
                    //*修改台秤为计量状态和零点状态
                    if (platformScale.ScaleMetering && platformScale.IsZeroing)
                    {
                        // Stopping the scale is the only action on success; no weight is stored
                        // here. ActualValue is written only in OnS_WeightUpLoadCompleted.
                        OnScale_WeighingStop();
                        arrLog.Clear();
                        arrLog.Add("重量手动确认成功");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                    }
                    else
                    {
                        // Also reached when the scale is metering but IsZeroing is false; both
                        // flags must be true for a confirmation to stop weighing.
                        arrLog.Clear();
                        arrLog.Add("重量手动确认失败，未计量或不在零点范围");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                    }
                }
                else
                {
                    arrLog.Clear();
                    arrLog.Add("无原料在计量");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }

        /// <summary>
        /// 称量稳态上报完成
        /// </summary>
        /// <param name="weight"></param>
        private void OnS_WeightUpLoadCompleted(decimal weight)
        {
            try
            {
                if (systemSetting.ScaleCommType == ScaleCommTypeEnum.SmallScale)
                {
                    // Small scale: with IsManualTare the offset drops to 0; otherwise it becomes
                    // old offset plus net weight, which is the raw reading. For example, offset 10
                    // and net 15 give a new offset of 25, so the next material's readings start
                    // again from 0. Any other scale type always resets to 0.
                    PreSumWeight = (platformScale.platformScaleModel.IsManualTare ? 0 : (PreSumWeight + weight));
                }
                else
                {
                    PreSumWeight = 0;
                }
                // The offset is updated before the material is looked up, so it moves even when no
                // material is Measuring.
                FormulaDetailModel fdm = CurrentWorkOrder.listFormulaDetails.Where(w => w.MaterialMeteringState == MaterialMeasuringEnum.Measuring).FirstOrDefault();
                if (fdm != null)
                {
                    // The net weight, not the raw reading, becomes the material's actual value,
                    // which is later copied into the batch report.
                    fdm.ActualValue = (double)weight;

                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("工单[{0}],批次[{1}],原料[{2}],上报重量[{3}]", CurrentWorkOrder.WorkOrderNo,
                        CurrentWorkOrder.CurrentBatch, fdm.MaterialNo, weight));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));

                    // Starts a background task and returns at once, so the barcode check that
                    // follows does not wait for the PLC to come online.
                    WeighingLightOff();

                    //*完成，继续下一个原料
                    ScanBarcodeCheckRun();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }

        /// <summary>
        /// 称量稳态上报完成后判断
        /// </summary>
        private void OnS_WeightUpLoadCompletedJudge()
        {
            try
            {
                FormulaDetailModel fdm = CurrentWorkOrder.listFormulaDetails.Where(w => w.MaterialMeteringState == MaterialMeasuringEnum.Measuring).FirstOrDefault();
                if (fdm != null)
                {
                    // Completion is marked before the search for waiting materials, so this
                    // material cannot be picked again.
                    fdm.MaterialMeteringState = MaterialMeasuringEnum.MeasurementComplete;
                }
                //*继续下一个原料
                if (CurrentWorkOrder.listFormulaDetails.Where(ms => ms.MaterialMeteringState == MaterialMeasuringEnum.WaitDownLoadFormula).Count() > 0)
                {
                    // The scale's WeighingT is called only when another material follows in the
                    // same batch, not at the end of a batch.
                    platformScale.WeighingT();
                    OnS_NextMaterialMeterJudge();
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("工单[{0}],批次[{1}],全部原料计量完成", CurrentWorkOrder.WorkOrderNo, CurrentWorkOrder.CurrentBatch));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));

                    //*关闭灯
                    if (ioScale != null) ioScale.StateLightOff();
                    // Reached when no material is left waiting. The ioScale null check just above
                    // lets the batch still complete when the IO link failed to load.
                    OnS_BatchMeasuringComplete();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }

        /// <summary>
        /// 批次计量完成
        /// </summary>
        public void OnS_BatchMeasuringComplete()
        {
            try
            {
                //*推送工单批次完成
                if (EBatchMeasuringComplete != null)
                {
                    // A separate copy is built only when there is a subscriber, so the subscriber
                    // can keep it while CurrentWorkOrder moves on. Only the listed fields are
                    // carried over; per-material metering and barcode states are not.
                    WorkOrderModel wo = new WorkOrderModel();
                    wo.WorkOrderNo = CurrentWorkOrder.WorkOrderNo;
                    wo.FormulaNo = CurrentWorkOrder.FormulaNo;
                    wo.ProductNo = CurrentWorkOrder.ProductNo;
                    wo.Batch = CurrentWorkOrder.Batch;
                    wo.CurrentBatch = CurrentWorkOrder.CurrentBatch;
                    wo.FinishBatch = CurrentWorkOrder.FinishBatch;
                    foreach (FormulaDetailModel fdm in CurrentWorkOrder.listFormulaDetails)
                    {
                        FormulaDetailModel newMaterial = new FormulaDetailModel();
                        newMaterial.MaterialNo = fdm.MaterialNo;
                        newMaterial.MaterialName = fdm.MaterialName;
                        newMaterial.ConduitNo = fdm.ConduitNo;
                        newMaterial.SetValue = fdm.SetValue;
                        newMaterial.ActualValue = fdm.ActualValue;
                        newMaterial.Barcode = fdm.Barcode;
                        wo.listFormulaDetails.Add(newMaterial);
                    }
                    EBatchMeasuringComplete(wo);
                }
                // Reset after the report, so the next batch starts from a zero offset whatever the
                // scale type.
                PreSumWeight = 0;//*清零

                //*判断工单是否计量完成
                if (CurrentWorkOrder.CurrentBatch + 1 <= CurrentWorkOrder.Batch)
                {
                    // For example, with Batch 3, CurrentBatch 2 passes the test (3 ≤ 3) and moves
                    // to 3, while CurrentBatch 3 fails (4 ≤ 3) and ends the work order. This log
                    // line is written before the increment, so it shows the batch just finished.
                    arrLog.Clear();
                    arrLog.Add(string.Format("当前批次完成，继续下一批次[{0}]", CurrentWorkOrder.CurrentBatch));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                    // Incremented before EWOBatch, so subscribers receive the new batch number.
                    CurrentWorkOrder.CurrentBatch += 1;
                    //*推送更新工单批次
                    if (EWOBatch != null) EWOBatch(CurrentWorkOrder.WorkOrderNo, CurrentWorkOrder.CurrentBatch);
                    // FormulaDetailInLoad must run before OnS_NextMaterialMeterJudge, which starts
                    // the first detail in WaitDownLoadFormula state; the barcode-check flag is
                    // passed through.
                    CurrentWorkOrder.FormulaDetailInLoad(systemSetting.ScanBarcodeCheck.BarcodeCheck);
                    OnS_NextMaterialMeterJudge();
                }
                else
                {
                    arrLog.Clear();
                    arrLog.Add("工单批次全部完成");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                    // EWorkOrderEnd always passes null. OnS_SystemRestart then clears the offset,
                    // disposes the work order and stops the scale's flags.
                    if (EWorkOrderEnd != null) EWorkOrderEnd(null);
                    OnS_SystemRestart();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }

        /// <summary>
        /// 扫描枪是否启动
        /// </summary>
        public void ScanBarcodeCheckRun()
        {
            try
            {
                // With checking off, the material completes straight away. With checking on,
                // completion depends on the barcode state of the material being measured.
                if (systemSetting.ScanBarcodeCheck.BarcodeCheck)
                {
                    lock (scanBarcodeState)
                    {
                        FormulaDetailModel fdm;
                        // fdm is a new object holding only MaterialNo and BarcodeState, so changes
                        // to it do not reach the list; state changes go through UpdateScanBarcode,
                        // which edits the live entry.
                        if (GetMeteringFormulaDetail(out fdm))//*如果是称量中，更新正在称量料的扫描结果
                        {
                            // The barcode was verified before the weight settled, so the material
                            // can complete now.
                            if (fdm.BarcodeState == BarcodeScanEnum.ScanComplete)
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("条码已验证，继续下一批次计量判断");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                                OnS_WeightUpLoadCompletedJudge();
                            }
                            else
                            {
                                // Not yet verified: the material is parked in WaitScanning with
                                // its barcode cleared and stays Measuring. A matching scan in
                                // netBarcode_DataReceived then completes it.
                                UpdateScanBarcode(BarcodeScanEnum.WaitScanning, "");
                            }
                        }
                        else
                        {
                            // Logged only; nothing is completed or started from here.
                            arrLog = new ArrayList();
                            arrLog.Add("判断是否需要扫描条码时，没有正在计量的料 ");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                        }
                    }
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("不需要条码验证，继续下一批次计量判断");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                    OnS_WeightUpLoadCompletedJudge();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }

        /// <summary>
        /// 更新扫描的条码内容
        /// </summary>
        /// <param name="barcodeState"></param>
        /// <param name="Barcode"></param>
        private void UpdateScanBarcode(BarcodeScanEnum barcodeState, string Barcode)
        {
            try
            {
                // Acts on the first Measuring entry in the live list and does nothing when none is
                // measuring.
                FormulaDetailModel fdm = CurrentWorkOrder.listFormulaDetails.Where(sms => sms.MaterialMeteringState == MaterialMeasuringEnum.Measuring).FirstOrDefault();
                if (fdm != null)
                {
                    fdm.BarcodeState = barcodeState;
                    fdm.Barcode = Barcode;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }

        /// <summary>
        /// 扫描数据接收
        /// </summary>
        /// <param name="data"></param>
        public void netBarcode_DataReceived(object sender, string data)
        {
            try
            {
                // Scans are ignored entirely when checking is off or before OnS_WorkOrderStart has
                // set SystemMetering.
                if (!systemSetting.ScanBarcodeCheck.BarcodeCheck || !CurrentWorkOrder.SystemMetering)//*如果未启用扫描条码验证
                    return;

                // A second scan that arrives while one is being handled is logged and discarded,
                // not queued.
                if (!isScanComplete)
                {
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("正在扫描验证中...{0}", data));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                    return;
                }
                // Set before taking the lock, so a scan arriving while this call waits on
                // ScanBarcodeCheckRun is already treated as busy and dropped.
                isScanComplete = false;
                lock (scanBarcodeState)
                {
                    FormulaDetailModel fdm;
                    if (GetMeteringFormulaDetail(out fdm))//*如果是称量中，更新正在称量料的扫描结果
                    {
                        MaterialBarcodeModel materialBarcode = new MaterialBarcodeModel();
                        // The branch depends on when the scan comes relative to the stable weight.
                        // WaitScanning is set by ScanBarcodeCheckRun once the weight has been
                        // reported; NotScanning means the material has not reached that point.
                        switch (fdm.BarcodeState)
                        {
                            case BarcodeScanEnum.NotScanning:
                                #region 未扫描
                                materialBarcode.Barcode = data;
                                materialBarcode.MaterialNo = fdm.MaterialNo;
                                materialBarcode.barcodeCheckModel = new ScanBarcodeCheckModel();
                                materialBarcode.barcodeCheckModel.BuckleWeight = systemSetting.ScanBarcodeCheck.BuckleWeight;
                                materialBarcode.barcodeCheckModel.ExpirationDate = systemSetting.ScanBarcodeCheck.ExpirationDate;
                                materialBarcode.barcodeCheckModel.Rescan = systemSetting.ScanBarcodeCheck.Rescan;
                                arrLog = new ArrayList();
                                arrLog.Add(string.Format("计量未完成，条码已扫描成功:{0},原料编号：{1}", data, fdm.MaterialNo));
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));

                                //*扫描的条码是否需要进行数据库条码对比验证？
                                if (ECheckScaleBarcode != null)
                                {
                                    // Validation is left to the ECheckScaleBarcode subscriber.
                                    // With no subscriber the barcode state is left as it is, so a
                                    // scan cannot bring the material to ScanComplete.
                                    if (ECheckScaleBarcode(materialBarcode.MaterialNo, materialBarcode.Barcode))
                                    {
                                        try
                                        {
                                            #region 修改条码信息
                                            // Subscribers update their barcode record before the
                                            // local state is marked ScanComplete.
                                            if (EUpdateScaleBarcode != null)
                                                EUpdateScaleBarcode(materialBarcode.MaterialNo, materialBarcode.Barcode);

                                            #endregion

                                            #region 修改扫描的条码为完成状态
                                            // Scanned early: this only marks ScanComplete and does
                                            // not complete the material. When the weight later
                                            // settles, ScanBarcodeCheckRun sees ScanComplete and
                                            // moves on.
                                            UpdateScanBarcode(BarcodeScanEnum.ScanComplete, data);
                                            arrLog = new ArrayList();
                                            arrLog.Add("计量未完成，扫描的条码为数据库条码,当前料号扫描状态修改为扫描完成");
                                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                                            #endregion
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                                        }
                                    }
                                    else
                                    {
                                        // A rejected barcode leaves the state unchanged, so the
                                        // next scan goes through this same branch again.
                                        arrLog = new ArrayList();
                                        arrLog.Add("计量未完成，扫描的条码为数据库条码,条码不匹配");
                                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                                    }
                                }
                                #endregion
                                break;
                            case BarcodeScanEnum.WaitScanning:
                                #region 等待扫描                                
                                materialBarcode.Barcode = data;
                                materialBarcode.MaterialNo = fdm.MaterialNo;
                                materialBarcode.barcodeCheckModel = new ScanBarcodeCheckModel();
                                materialBarcode.barcodeCheckModel.BuckleWeight = systemSetting.ScanBarcodeCheck.BuckleWeight;
                                materialBarcode.barcodeCheckModel.ExpirationDate = systemSetting.ScanBarcodeCheck.ExpirationDate;
                                materialBarcode.barcodeCheckModel.Rescan = systemSetting.ScanBarcodeCheck.Rescan;
                                arrLog = new ArrayList();
                                arrLog.Add(string.Format("计量完成，条码已扫描成功:{0},原料编号：{1}", data, fdm.MaterialNo));
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));

                                //*扫描的条码是否需要进行数据库条码对比验证？
                                if (ECheckScaleBarcode != null)
                                {
                                    if (ECheckScaleBarcode(materialBarcode.MaterialNo, materialBarcode.Barcode))
                                    {
                                        try
                                        {
                                            #region 修改条码信息
                                            if (EUpdateScaleBarcode != null)
                                                EUpdateScaleBarcode(materialBarcode.MaterialNo, materialBarcode.Barcode);

                                            #endregion

                                            #region 修改扫描的条码为完成状态
                                            // Marked ScanComplete first. The material is then
                                            // completed, and the next material or batch is started
                                            // while the lock is still held, so the whole advance
                                            // finishes before another scan or ScanBarcodeCheckRun
                                            // can touch the barcode state. The log line follows
                                            // afterwards.
                                            UpdateScanBarcode(BarcodeScanEnum.ScanComplete, data);
                                            OnS_WeightUpLoadCompletedJudge();
                                            arrLog = new ArrayList();
                                            arrLog.Add("计量完成，扫描的条码为数据库条码,当前料号扫描状态修改为扫描完成");
                                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                                            #endregion
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                                        }
                                    }
                                    else
                                    {
                                        arrLog = new ArrayList();
                                        arrLog.Add("计量完成，扫描的条码为数据库条码,条码不匹配");
                                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                                    }
                                }
                                #endregion
                                break;
                            // Further scans for a material that is already verified are only
                            // logged.
                            case BarcodeScanEnum.ScanComplete:
                                arrLog = new ArrayList();
                                arrLog.Add(string.Format("条码已扫描完成，条码已扫描成功:{0},原料编号：{1}", data, fdm.MaterialNo));
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                                break;
                        }
                        // Also reset in finally; the finally block alone covers every way out of
                        // the method, including the early return and the catch.
                        isScanComplete = true;
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("当前没有正在计量的料");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
                        isScanComplete = true;
                        return;
                    }
                }//@end lock
            }
            catch (Exception ex)
            {
                isScanComplete = true;
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
            finally {
                isScanComplete = true;
            }
        }

        /// <summary>
        /// 获取计量中料
        /// </summary>
        /// <param name="ScanMaterial">计量料</param>
        /// <returns>true 有在计量料</returns>
        private bool GetMeteringFormulaDetail(out FormulaDetailModel ScanMaterial)
        {
            bool isget = false;
            // The out value is always a new object, never null, even when false is returned. It
            // copies only MaterialNo and BarcodeState from the first Measuring entry.
            ScanMaterial = new FormulaDetailModel();
            try
            {
                if (CurrentWorkOrder.listFormulaDetails.Where(ms => ms.MaterialMeteringState == MaterialMeasuringEnum.Measuring).Count() > 0)
                {
                    FormulaDetailModel fdm = CurrentWorkOrder.listFormulaDetails.Where(sms => sms.MaterialMeteringState == MaterialMeasuringEnum.Measuring).FirstOrDefault();
                    if (fdm != null)
                    {
                        ScanMaterial.MaterialNo = fdm.MaterialNo;
                        ScanMaterial.BarcodeState = fdm.BarcodeState;
                        isget = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
            // False when no material is Measuring, or when the lookup threw, which is logged.
            return isget;
        }

        /// <summary>
        /// 系统重启
        /// </summary>
        public void OnS_SystemRestart()
        {
            try
            {
                PreSumWeight = 0;
                // Dispose is called on the object that stays assigned to CurrentWorkOrder; the
                // reference is not replaced here.
                CurrentWorkOrder.Dispose();
                // Clearing both flags makes a later OnS_EWeightConfirm fail its metering and zero
                // check until they are set again.
                platformScale.ScaleMetering = false;
                platformScale.IsZeroing = false;
                platformScale.WeighStableTimes.Stop();//*重量稳定状态上传控制
                WeighingLightOff();//*关灯
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }

        #endregion

        #region 灯光
        /// <summary>
        /// 称量稳态完成后关灯
        /// </summary>
        private void WeighingLightOff()
        {
            try
            {
                // Polls once a second until ioScale_EPLCRealState has recorded the PLC as online,
                // then switches the state light off once and ends after one more sleep. While the
                // PLC stays offline the task keeps polling, and each call starts its own task.
                Task t = new Task(delegate
                {
                    bool isOff = true;
                    while (isOff)
                    {
                        if (ScaleMachineRealTime.PLCRealState)
                        {
                            isOff = false;
                            ioScale.StateLightOff();
                        }
                        Thread.Sleep(1000);
                    }
                });
                t.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            }
        }
        #endregion
    }

}
