/*
 * Drives a manual weighing scale through a Fatek PLC on a serial port by polling a contact for the
 * weight-confirm signal and writing the weighing status light as coils. The constructor copies the
 * port settings and station number and wires the protocol events. From a task it then starts a
 * poll every 500 ms and a watchdog that sets PLCState false after about 5 s without a read reply.
 * A light write clears isRealTimeComplete to pause polling, then waits up to about 500 ms for a
 * successful write-complete event and otherwise retries itself from a background worker. A reply
 * value of "0" counts as success and resumes polling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PCManualScale.Common;
using PCManualScale.Common.DeviceService;
using PCManualScale.Model;
using System.ComponentModel;
using System.Threading;
using MBDeviceService.Operation;
using FatekRS232DeviceService;
using System.Threading.Tasks;

namespace PCManualScale.CustomIOTemplate
{
    //Fatek PLC人工秤IO控制器
    public class PLCManualScale : ManualScale
    {
        /// <summary>
        /// RealTime device group; GetRealTimeSignal only starts polling when it exists and holds at
        /// least one device.
        /// </summary>
        private Group gRealTimeValue;
        private Group gWeighingLight;
        /// <summary>
        /// Serial connection settings, including station number, passed to every read and write
        /// call.
        /// </summary>
        private NetServer netServer;
        private FatekRS232Protocol fatekRS232Protocol;
        private Countdown CountdownWriteLight;
        /// <summary>
        /// Set by each read reply and cleared by the watchdog round that sees it, so true means a
        /// reply arrived since the last round.
        /// </summary>
        private bool PLCLineState = false;
        /// <summary>
        /// Gate for the poll loop: while true a read goes out every 500 ms, and it is false while a
        /// light write is pending; it starts true so polling begins at once.
        /// </summary>
        private bool isRealTimeComplete = true;
        public PLCManualScale(SystemSetting _systemSetting, DeviceService _deviceService)
            : base(_systemSetting, _deviceService)
        {
            try
            {
                PLCInitLoad();
                // Both methods only start their own long-running tasks, so this task finishes
                // almost at once and the constructor does not wait on the serial line.
                Task t = new Task(() =>
                {
                    GetRealTimeSignal();
                    TestPLCState();
                });
                t.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.IOManualScaleLog));
            }
        }

        #region PLC初始化

        private void PLCInitLoad()
        {
            try
            {
                // FirstOrDefault leaves a field null when no group has that name;
                // GetRealTimeSignal checks for that, while WriteWeighingLightSignal throws and
                // logs.
                gRealTimeValue = deviceService.listGroups.Where(g => g.Name == "RealTime").ToList().FirstOrDefault();
                gWeighingLight = deviceService.listGroups.Where(g => g.Name == "WeighingLight").ToList().FirstOrDefault();

                netServer = new NetServer();
                netServer.PortName = systemSetting.PLCSerialPort.PortName;
                netServer.BaudRate = systemSetting.PLCSerialPort.BaudRate;
                netServer.Parity = systemSetting.PLCSerialPort.Parity;
                netServer.DataBits = systemSetting.PLCSerialPort.DataBits;
                netServer.StopBits = systemSetting.PLCSerialPort.StopBits;

                // int.TryParse writes 0 on failure, so a non-numeric StationNo falls back to 1.
                int StationNo = 1;
                if (!int.TryParse(deviceService.StationNo, out StationNo)) StationNo = 1;
                netServer.StationNo = StationNo;

                fatekRS232Protocol = new FatekRS232Protocol();
                // Both events are hooked before any read or write is sent, so the first reply
                // already reaches a handler.
                fatekRS232Protocol.ReadSeriesDataComplete += new FatekRS232DeviceService.NetWork.ReceiveEvent.PLCRespondHandler(fatekRS232Protocol_ReadSeriesDataComplete);
                fatekRS232Protocol.WriteSeriesDataComplete += new FatekRS232DeviceService.NetWork.ReceiveEvent.PLCRespondHandler(fatekRS232Protocol_WriteSeriesDataComplete);

                CountdownWriteLight = new Countdown(3000);
                CountdownWriteLight.TimeElapsedComplete += new Countdown.CountdownEventArgs(CountdownWriteLight_TimeElapsedComplete);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.IOManualScaleLog));
            }
        }
        #endregion


        #region 检测PLC状态
        /// <summary>
        /// 检测PLC状态
        /// </summary>
        private void TestPLCState()
        {
            try
            {
                Task t = new Task(() =>
                {
                    // Runs for the life of the process; each round waits for a reply, judges the
                    // line, then pauses 1 s.
                    while (true)
                    {
                        // i counts 100 ms sleeps and the wait ends at i = 50, so a silent line is
                        // waited on for about 5 s, while a reply ends the wait at once.
                        int i = 0;
                        //5秒内没有返回
                        while (i * 100 < 5000)
                        {
                            if (PLCLineState)
                            {
                                break;
                            }
                            Thread.Sleep(100);
                            i++;

                        }
                        // A seen reply is consumed by clearing the flag, so the next round needs a
                        // fresh one; with none, PLCState drops to false until a later read reply
                        // sets it true.
                        if (PLCLineState)
                            PLCLineState = false;
                        else
                            PLCState = false;

                        Thread.Sleep(1000);
                    }
                });
                t.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.IOManualScaleLog));
            }
        }

        #endregion


        #region 读实时信号

        private void GetRealTimeSignal()
        {
            try
            {
                // With no RealTime group or an empty one, no poll task starts, so no read replies
                // arrive and the watchdog sets PLCState false after about 5 s.
                if (gRealTimeValue != null && gRealTimeValue.listDevices.Count > 0)
                {
                    Task t = new Task(() =>
                    {
                        // Looked up once inside the task; a missing WeightConfirm device makes the
                        // first read throw, the inner catch logs it and the poll loop ends.
                        Device dWeightConfirm = gRealTimeValue.listDevices.Where(d => d.Title == "WeightConfirm").FirstOrDefault();
                        try
                        {
                            while (true)
                            {
                                // Skipped rounds still sleep 500 ms, so polling resumes within
                                // about half a second after the flag returns to true.
                                if (isRealTimeComplete)
                                {
                                    fatekRS232Protocol.ReadSeriesData(netServer, CommandCode.ReadContactCode, dWeightConfirm.IO_Address, dWeightConfirm.Length);
                                }
                                Thread.Sleep(500);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
                        }
                    });
                    t.Start();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.IOManualScaleLog));
            }
        }

        #endregion

        #region 实时数据返回
        /// <summary>
        /// 读PLC实时数据返回事件
        /// </summary>
        private void fatekRS232Protocol_ReadSeriesDataComplete(object sender, Dictionary<string, string> pointValue)
        {
            try
            {
                // Any read reply is a sign of life for the watchdog, marks the PLC online and
                // reopens polling.
                PLCLineState = true;
                PLCState = true;
                isRealTimeComplete = true;

                // Reply keys are IO addresses; each is compared with every RealTime device's
                // IO_Address, and only a device titled WeightConfirm updates state.
                foreach (var address in pointValue.Keys)
                {
                    foreach (var device in gRealTimeValue.listDevices)
                    {

                        if (address == device.IO_Address)
                        {
                            switch (device.Title)
                            {
                                //称重确认信号
                                case "WeightConfirm":
                                    // Only the string "1" counts as confirmed; "0", an empty
                                    // string or any other text gives false.
                                    WeightConfirmValue = pointValue[address] == "1" ? true : false;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.IOManualScaleLog));
            }
            finally
            {

            }
        }
        #endregion

        #region 写称量状态信号灯
        public override void WriteWeighingLightSignal()
        {
            try
            {
                // The light device is looked up once and cached in dLight; a missing WeighingLight
                // group throws here, and the catch below reopens polling and logs it.
                if (dLight == null)
                    dLight = gWeighingLight.listDevices.Where(t => t.Title == "RedLight").ToList().FirstOrDefault();

                if (fatekRS232Protocol != null)
                {
                    //写入称量状态指示灯
                    arrLog.Clear();
                    arrLog.Add(string.Format("写入称量状态指示灯-{0}", string.Join(",", sLightSignalArr).ToString()));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.IOManualScaleLog));

                    // Polling is suspended here and resumes when a write succeeds, a read reply
                    // arrives or the write throws.
                    isRealTimeComplete = false;

                    // The flag is cleared before the write goes out, so a fast success event that
                    // sets it true is not overwritten afterwards.
                    isWriteLightSignalEnd = false;
                    fatekRS232Protocol.WriteSeriesData(netServer, CommandCode.ForceMultipleCoilCode, dLight.IO_Address, sLightSignalArr);

                    // Blocks the caller while polling the flag: i runs 0 to 4, five 100 ms sleeps,
                    // so about 500 ms at most, and it returns early once a success reply sets the
                    // flag.
                    using (Task t = new Task(() =>
                    {
                        int i = 0;
                        //500毫秒内没有返回
                        while (i * 100 < 500)
                        {
                            if (isWriteLightSignalEnd)
                            {
                                return;
                            }
                            Thread.Sleep(100);
                            i++;
                        }
                    }))
                    {
                        t.Start();
                        t.Wait();
                    }
                    // With no success in time, a background worker logs the timeout and calls this
                    // method again, so the write repeats about every 500 ms; polling stays paused
                    // across the retries unless a success, a late read reply or an exception
                    // reopens it.
                    if (!isWriteLightSignalEnd)
                    {
                        try
                        {
                            using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                            {
                                backgroundWorker.DoWork += delegate(object send, DoWorkEventArgs args)
                                {
                                    arrLog.Clear();
                                    arrLog.Add(string.Format("写入称量状态指示灯-{0} 超时", string.Join(",", sLightSignalArr).ToString()));
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.IOManualScaleLog));
                                    WriteWeighingLightSignal();
                                };
                                backgroundWorker.RunWorkerCompleted += delegate(object send, RunWorkerCompletedEventArgs args)
                                {
                                    backgroundWorker.Dispose();
                                };
                                backgroundWorker.RunWorkerAsync();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Reopens polling so that an exception during the write does not leave the poll
                // loop paused.
                isRealTimeComplete = true;
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.IOManualScaleLog));
            }
        }

        #endregion

        #region Fatek协议写数据结束
        /// <summary>
        /// Fatek协议写数据结束
        /// </summary>
        private void fatekRS232Protocol_WriteSeriesDataComplete(object sender, Dictionary<string, string> pointValue)
        {
            try
            {
                // The first entry's value decides the outcome and "0" means success; an empty
                // dictionary gives a null key, the indexer throws ArgumentNullException, and the
                // catch logs it.
                if (pointValue[pointValue.Keys.FirstOrDefault()] == "0")
                {
                    arrLog.Clear();
                    arrLog.Add(string.Format("写入称量状态指示灯-{0} 成功", string.Join(",", sLightSignalArr).ToString()));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.IOManualScaleLog));

                    // Both flags are set only on success: polling resumes, and the wait loop in
                    // WriteWeighingLightSignal returns without a retry.
                    isRealTimeComplete = true;
                    isWriteLightSignalEnd = true;

                    CountdownWriteLight.Stop();
                    // Inherited hook run only after a successful light write.
                    WriteWeighingLightSignalEnd();
                }
                else
                {
                    // A failure reply leaves isWriteLightSignalEnd and isRealTimeComplete false,
                    // so the pending write still ends in a timeout and retry, and polling stays
                    // paused.
                    arrLog.Clear();
                    arrLog.Add(string.Format("写入称量状态指示灯-{0} 失败", string.Join(",", sLightSignalArr).ToString()));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.IOManualScaleLog));
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.IOManualScaleLog));
            }
        }
        #endregion


        #region 写信号灯超时计时器委托

        /// <summary>
        /// 写信号灯超时计时器委托
        /// </summary>
        private void CountdownWriteLight_TimeElapsedComplete(object[] ActionEventArgs)
        {
            try
            {
                // Marking the write as ended first makes any pending wait loop return, so it does
                // not schedule a retry of its own next to the one below.
                isWriteLightSignalEnd = true;

                CountdownWriteLight.Stop();

                arrLog.Clear();
                arrLog.Add(string.Format("写入称量状态指示灯-{0} 超时", string.Join(",", sLightSignalArr).ToString()));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.IOManualScaleLog));

                arrLog.Clear();
                arrLog.Add(string.Format("isLightSignalChange-{0} ", isLightSignalChange));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.IOManualScaleLog));
                // The write is repeated only while the inherited isLightSignalChange flag is
                // false.
                if (!isLightSignalChange)
                {
                    WriteWeighingLightSignal();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }
        #endregion
    }
}
