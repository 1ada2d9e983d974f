/*
 * Hosts one PCManualScaleTemplate per test. The constructor loads settings, points the serial
 * ports at paths in a fresh folder, picks a free loopback port for the device service and applies
 * the test's adjustments. It then builds the Station, creates the template, subscribes each
 * template event to one shared list of text lines, and only after that sets the weighing
 * parameters and the work order. Tests read the list through Count and WaitFor, which poll it
 * under a lock because events arrive on other threads. Disposing the rig disposes only the
 * Station.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Devices;
using Example;
using PCManualScale.Common;
using PCManualScale.CustomScaleTemplate;
using PCManualScale.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PCManualScale.Tests
{
    /// <summary>
    /// Builds the template from one of the example's settings files, as example/ does, on device
    /// stand-ins with serial paths and a Modbus port of its own, and records what it raises.
    /// </summary>
    public sealed class Rig : IDisposable
    {
        /// <summary>
        /// Counter behind NewDir. It is incremented atomically, so no two calls in one process get
        /// the same folder.
        /// </summary>
        private static int count;
        public readonly Settings Settings;
        public readonly Station Station;
        public readonly PCManualScaleTemplate Template;
        /// <summary>
        /// Every recorded line, in arrival order. It is guarded by its own lock because events come
        /// from background threads.
        /// </summary>
        private readonly List<string> events = new List<string>();
        /// <summary>
        /// Per prefix, how many matches WaitFor has already returned. It is not locked, so WaitFor
        /// must not be called from two threads at once.
        /// </summary>
        private readonly Dictionary<string, int> taken = new Dictionary<string, int>();

        /// <summary>
        /// The template's loops run for the life of the process, each holding a pool thread.
        /// </summary>
        static Rig()
        {
            // Raising the minimum lets new work start at once instead of waiting for the pool to
            // grow past the threads those loops hold.
            ThreadPool.SetMinThreads(200, 200);
        }

        public Rig(string settingsFile, Action<Settings> adjust = null)
        {
            // As in the example host, no synchronization context: xunit's would wait for the
            // library's never-ending BackgroundWorkers before ending the test.
            SynchronizationContext.SetSynchronizationContext(null);
            // Settings come from the example folder next to the test assembly.
            Settings = Settings.Load(Path.Combine(AppContext.BaseDirectory, "example", settingsFile));
            string dir = NewDir();
            SystemSetting system = Settings.SystemSetting;
            system.ScaleSerialPort.PortName = Path.Combine(dir, "scale");
            system.BarcodeSerialPort.PortName = Path.Combine(dir, "barcode");
            if (system.PLCSerialPort != null) system.PLCSerialPort.PortName = Path.Combine(dir, "plc");
            // Binding port 0 lets the system choose a free port. The listener is stopped right
            // away so that the device service can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Settings.DeviceService.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Zeroing completes as soon as the load is in the zero band. The adjust callback runs
            // after these defaults, so a test can set its own wait.
            Settings.WeighingParam.ZeroStableTimes = 0;
            if (adjust != null) adjust(Settings);

            // The Station gets the folder, whether the scale is other than SmallScale, the chosen
            // port, and a sink that records its lines with a "device " prefix, which waits such as
            // "device scale: Z at 50" match.
            Station = new Station(dir, system.ScaleCommType != ScaleCommTypeEnum.SmallScale, Settings.DeviceService.Port, line => Record("device " + line));
            Template = new PCManualScaleTemplate(system, Settings.DeviceService);
            // State and weight are reported over and over, so only changes are recorded. A steady
            // 50.00 therefore gives one line, which keeps WaitFor's per-prefix counting
            // meaningful.
            string lastState = null, lastWeight = null;
            Template.EScaleRealState += state => { if (state.ToString() != lastState) Record("EScaleRealState " + (lastState = state.ToString())); };
            Template.ERealWeight += weight => { if (weight.ToString() != lastWeight) Record("ERealWeight " + (lastWeight = weight.ToString())); };
            Template.EPLCRealState += state => Record("EPLCRealState " + state);
            Template.EZeroingCompleted += state => Record("EZeroingCompleted " + state);
            // Names whichever material is Measuring at the moment the event runs.
            Template.EWeighingStart += obj => Record("EWeighingStart " + Measuring().MaterialNo);
            Template.EWeightUnderRange += state => Record("EWeightUnderRange");
            Template.EWeightInRange += state => Record("EWeightInRange");
            Template.EWeightOverRange += state => Record("EWeightOverRange");
            Template.EWeighingLight += light => Record("EWeighingLight " + light);
            Template.EWeightUpLoadCompleted += weight => Record("EWeightUpLoadCompleted " + weight);
            Template.ECheckScaleBarcode += (materialNo, barcode) =>
            {
                Record("ECheckScaleBarcode " + materialNo + " " + barcode);
                // The barcode check passes only when Settings.Barcodes pairs this barcode with
                // this material.
                return Settings.Barcodes.Any(b => b.MaterialNo == materialNo && b.Barcode == barcode);
            };
            Template.EUpdateScaleBarcode += (materialNo, barcode) => Record("EUpdateScaleBarcode " + materialNo + " " + barcode);
            Template.EBatchMeasuringComplete += obj =>
            {
                WorkOrderModel batch = (WorkOrderModel)obj;
                // Each material appears as number=actual plus its barcode, joined by comma and
                // space. A null barcode adds nothing.
                Record("EBatchMeasuringComplete " + batch.CurrentBatch + ": " + string.Join(", ", batch.listFormulaDetails.Select(m => m.MaterialNo + "=" + m.ActualValue + " " + m.Barcode)));
            };
            Template.EWOBatch += (workOrderNo, batch) => Record("EWOBatch " + workOrderNo + " " + batch);
            Template.EWorkOrderEnd += obj => Record("EWorkOrderEnd");

            PlatformScaleModel param = Settings.WeighingParam;
            // Set after the adjust step, so changes a test makes to WeighingParam and WorkOrder
            // take effect.
            Template.OnScale_SetWeighingParam(param.ZeroUpperlimit, param.ZeroLowerlimit, param.ZeroStableTimes, param.WeightStableTimes, param.IsManualTare);
            Template.CurrentWorkOrder = Settings.WorkOrder;
        }

        /// <summary>
        /// A folder of its own for a test's serial pairs.
        /// </summary>
        public static string NewDir()
        {
            // Builds temp/pcmanualscale-tests/processid-counter, which differs across processes
            // and calls. It only builds the path and does not create the folder.
            return Path.Combine(Path.GetTempPath(), "pcmanualscale-tests", Environment.ProcessId + "-" + Interlocked.Increment(ref count));
        }

        public decimal Load
        {
            // Only a setter: tests change what the station's scale reports and read the weight
            // back through events.
            set { Station.Scale.Load = value; }
        }

        public FormulaDetailModel Material(string materialNo)
        {
            // First throws if the number is not in the order.
            return Template.CurrentWorkOrder.listFormulaDetails.First(m => m.MaterialNo == materialNo);
        }

        public FormulaDetailModel Measuring()
        {
            // Null when no material is Measuring.
            return Template.CurrentWorkOrder.listFormulaDetails.FirstOrDefault(m => m.MaterialMeteringState == MaterialMeasuringEnum.Measuring);
        }

        private void Record(string line)
        {
            lock (events) events.Add(line);
        }

        /// <summary>
        /// How many recorded lines start with text.
        /// </summary>
        public int Count(string text)
        {
            // Prefix match, so "EUpdateScaleBarcode M-002" counts only updates for that material.
            lock (events) return events.Count(e => e.StartsWith(text));
        }

        /// <summary>
        /// Waits for the next line starting with text that no earlier call for the same text took,
        /// and returns it.
        /// </summary>
        public string WaitFor(string text, int seconds = 15)
        {
            int index;
            // A missing key leaves index at 0, so the first call for a prefix returns its first
            // match.
            taken.TryGetValue(text, out index);
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                lock (events)
                {
                    // Example: two lines match and one was already taken, so index is 1, found[1]
                    // is returned and the stored count becomes 2.
                    string[] found = events.Where(e => e.StartsWith(text)).ToArray();
                    if (found.Length > index)
                    {
                        taken[text] = index + 1;
                        return found[index];
                    }
                    // The timeout message lists every recorded line, to show what did arrive.
                    if (DateTime.Now > deadline)
                        throw new TimeoutException("no '" + text + "' in:\n" + string.Join("\n", events));
                }
                // The sleep is outside the lock, so event threads can add lines meanwhile.
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            // The template is not disposed here.
            Station.Dispose();
        }
    }
}
