/*
 * Drives a manual weighing scale over Modbus by polling one input for the weight-confirm signal
 * and writing the weighing status light as coils. The constructor finds the RealTime and
 * WeighingLight device groups and wires the protocol events. It then starts a background poll
 * every 500 ms and a watchdog task. Each read reply sets IOLineState, which the watchdog clears
 * each round, and if no reply comes for about 20 s it sets PLCState false. A light write blocks
 * for up to about 500 ms waiting for the write-complete event to set isWriteLightSignalEnd, and if
 * none comes it retries itself from a background worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PCManualScale.Common;
using PCManualScale.Common.DeviceService;
using PCManualScale.Model;
using System.ComponentModel;
using System.Threading;
using MBDeviceService;
using MBDeviceService.Common;
using System.Threading.Tasks;

namespace PCManualScale.CustomIOTemplate
{
    //Modbus人工秤IO控制器
    public class IOManualScale : ManualScale
    {
        /// <summary>
        /// RealTime device group from the device service; the poll and the read handler match its
        /// devices by Title and IO_Address.
        /// </summary>
        private Group gRealTimeValue;
        private Group gWeighingLight;
        /// <summary>
        /// Single Modbus client shared by the polling reads and the light writes; its completion
        /// events drive the two handlers below rather than any return value.
        /// </summary>
        private ModbusProtocol RModbusProtocol;
        private Countdown CountdownWriteLight;
        private Device dRealTimeSignal;
        /// <summary>
        /// Set by each read reply and cleared by the watchdog round that sees it, so true means a
        /// reply arrived since the last round.
        /// </summary>
        private bool IOLineState = false;
        public IOManualScale(SystemSetting _systemSetting, DeviceService _deviceService)
            : base(_systemSetting, _deviceService)
        {
            // PLCInitLoad must run first, because GetRealTimeSignal uses the gRealTimeValue and
            // RModbusProtocol it sets; each step also catches and logs its own exceptions.
            try
            {
                PLCInitLoad();
                GetRealTimeSignal();
                TestPLCState();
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
                // FirstOrDefault leaves the field null when no group has that name; later uses
                // then throw NullReferenceException, which their own catch blocks log.
                gRealTimeValue = deviceService.listGroups.Where(g => g.Name == "RealTime").ToList().FirstOrDefault();
                gWeighingLight = deviceService.listGroups.Where(g => g.Name == "WeighingLight").ToList().FirstOrDefault();

                RModbusProtocol = new ModbusProtocol();
                // Both events are hooked before any read or write is sent, so the first reply
                // already reaches a handler.
                RModbusProtocol.ReadSeriesDataComplete += new MBDeviceService.Common.ModbusReceiveEvent.MDRespondHandler(RModbusProtocol_ReadSeriesDataComplete);
                RModbusProtocol.WriteSeriesDataComplete += new MBDeviceService.Common.ModbusReceiveEvent.MDRespondHandler(WModbusProtocol_WriteSeriesDataComplete);

                CountdownWriteLight = new Countdown(500);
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
                        // i counts 100 ms sleeps and the wait ends at i = 200, so a silent line is
                        // waited on for about 20 s, while a reply ends the wait at once.
                        int i = 0;
                        //20秒内没有返回
                        while (i * 100 < 20000)
                        {
                            if (IOLineState)
                            {
                                break;
                            }
                            Thread.Sleep(100);
                            i++;
                        }
                        // A seen reply is consumed by clearing the flag, so the next round needs a
                        // fresh one; with none, PLCState drops to false until a later read reply
                        // sets it true again.
                        if (IOLineState)
                            IOLineState = false;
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

        #region 读取实时信号

        private void GetRealTimeSignal()
        {

            try
            {
                // Only the WeightConfirm device is polled; if it or the RealTime group is missing,
                // the null access throws, here or inside the worker, and polling stops.
                dRealTimeSignal = gRealTimeValue.listDevices.Where(t => t.Title == "WeightConfirm").FirstOrDefault();
                BackgroundWorker backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += delegate(object send, DoWorkEventArgs args)
                {
                    // Sends a read every 500 ms until the inherited WindowsClose flag turns true;
                    // values come back through RModbusProtocol_ReadSeriesDataComplete.
                    while (!WindowsClose)
                    {
                        RModbusProtocol.ReadSeriesData(deviceService.IP, deviceService.Port, deviceService.StationNo, CommandCode.ReadInputStatusCode, dRealTimeSignal.IO_Address, dRealTimeSignal.Length);
                        Thread.Sleep(500);
                    }
                };
                backgroundWorker.RunWorkerCompleted += delegate(object send, RunWorkerCompletedEventArgs args)
                {
                    backgroundWorker.Dispose();
                };
                backgroundWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.IOManualScaleLog));
            }
        }

        #endregion

        #region 读实时数据返回
        /// <summary>
        /// 读PLC实时数据返回事件
        /// </summary>
        private void RModbusProtocol_ReadSeriesDataComplete(object sender, Dictionary<string, string> pointValue)
        {
            try
            {
                // Any reply, whatever its content, counts as a sign of life for the watchdog and
                // marks the PLC online.
                IOLineState = true;
                PLCState = true;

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
                // group throws here and the outer catch logs it.
                if (dLight == null)
                    dLight = gWeighingLight.listDevices.Where(t => t.Title == "RedLight").ToList().FirstOrDefault();

                if (RModbusProtocol != null)
                {
                    //写入称量状态指示灯
                    arrLog.Clear();
                    arrLog.Add(string.Format("写入称量状态指示灯-{0}", string.Join(",", sLightSignalArr).ToString()));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.IOManualScaleLog));

                    // The flag is cleared before the write goes out, so a fast completion event
                    // that sets it true is not overwritten afterwards.
                    isWriteLightSignalEnd = false;
                    RModbusProtocol.WriteSeriesData(deviceService.IP, deviceService.Port, deviceService.StationNo, CommandCode.ForceMultipleCoilCode, dLight.IO_Address, sLightSignalArr);

                    // Blocks the caller while polling the flag: i runs 0 to 4, five 100 ms sleeps,
                    // so about 500 ms at most, and it returns early once the write-complete
                    // handler sets the flag.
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
                    // With no completion in time, a background worker logs the timeout and calls
                    // this method again, so the write repeats about every 500 ms until a
                    // completion event arrives.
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
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.IOManualScaleLog));
            }
        }

        #endregion

        #region Modbus协议写数据结束
        /// <summary>
        /// Modbus协议写数据结束
        /// </summary>
        private void WModbusProtocol_WriteSeriesDataComplete(object sender, Dictionary<string, string> pointValue)
        {
            try
            {
                // Setting the flag ends the wait loop in WriteWeighingLightSignal, which then
                // returns without a retry.
                isWriteLightSignalEnd = true;

                arrLog.Clear();
                arrLog.Add(string.Format("写入称量状态指示灯-{0} 成功", string.Join(",", sLightSignalArr).ToString()));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Handshake, TypeHelper.GetIns().GetDescription(LogTypeEnum.IOManualScaleLog));

                CountdownWriteLight.Stop();
                // Inherited hook run after each completed light write; the reply content is not
                // checked in this class.
                WriteWeighingLightSignalEnd();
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
