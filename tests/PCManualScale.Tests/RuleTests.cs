/*
 * Checks the pieces the jobs rest on. It covers frame parsing in the small and big scale classes,
 * raw hex sending through ScalePort, zero-band timing, the stable-time restart, refused manual
 * confirms, and PLC failure handling. The frame test drives library classes directly over
 * SerialPair endpoints, while the others go through a Rig. Expect drains reported weights until
 * the wanted one appears, within ten seconds shared across all its takes.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Devices;
using PCManualScale.Common;
using PCManualScale.CustomScale;
using PCManualScale.Model;
using Xunit;

namespace PCManualScale.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Weights that do not match are discarded. The timeout for each take is what remains of
        /// ten seconds, never below 0.
        /// </summary>
        private static void Expect(BlockingCollection<decimal> weights, decimal expected)
        {
            decimal weight;
            Stopwatch watch = Stopwatch.StartNew();
            while (weights.TryTake(out weight, (int)Math.Max(0, 10000 - watch.ElapsedMilliseconds)))
                if (weight == expected) return;
            throw new TimeoutException("no weight " + expected);
        }

        [Fact]
        public void ScaleFramesReadSignUnitAndLength()
        {
            string dir = Rig.NewDir();
            Directory.CreateDirectory(dir);
            using (SerialPair small = new SerialPair(Path.Combine(dir, "small")))
            using (SerialPair big = new SerialPair(Path.Combine(dir, "big")))
            using (SerialPair hex = new SerialPair(Path.Combine(dir, "hex")))
            {
                BlockingCollection<decimal> smallWeights = new BlockingCollection<decimal>();
                PlatformScaleSmall smallScale = new PlatformScaleSmall(new SerialPortModel { PortName = small.LibraryEnd });
                smallScale.ERealWeight += smallWeights.Add;
                small.Opened.WaitOne(5000);
                // A signed frame with a kg unit reads as -0.20.
                small.Write("-    0.20 kg\r\n");
                Expect(smallWeights, -0.20m);
                // After this unsigned frame the test expects -0.20 to be reported again, not
                // 12.50.
                small.Write("    12.50\r\n");
                Expect(smallWeights, -0.20m);
                // A signed frame with an lb unit reads as 2.00, and a signed frame with no unit
                // reads as 3.50.
                small.Write("+    2.00 lb\r\n");
                Expect(smallWeights, 2.00m);
                small.Write("+    3.50\r\n");
                Expect(smallWeights, 3.50m);

                string line = "WT+050.00kg";
                int garbled = 0;
                // The far end answers each 'R' byte with the current line. It counts each answer
                // whose length is not 11, the length of WT+050.00kg.
                big.StartReading(b =>
                {
                    if (b != 'R') return;
                    big.Write(line + "\r\n");
                    if (line.Length != 11) garbled++;
                });
                BlockingCollection<decimal> bigWeights = new BlockingCollection<decimal>();
                PlatformScaleBig bigScale = new PlatformScaleBig(new SerialPortModel { PortName = big.LibraryEnd });
                bigScale.platformScaleModel = new PlatformScaleModel();
                bigScale.ERealWeight += bigWeights.Add;
                Expect(bigWeights, 50.00m);
                // A 12-character line. After at least two of these are sent, no 0 may be among the
                // weights still queued, so a malformed line is not reported as zero.
                line = "WT+050.00kg0";
                SpinWait.SpinUntil(() => garbled >= 2, 5000);
                Thread.Sleep(200);
                Assert.DoesNotContain(0m, bigWeights.ToArray());

                BlockingCollection<byte> sent = new BlockingCollection<byte>();
                hex.StartReading(sent.Add);
                ScalePort port = new ScalePort(hex.LibraryEnd, 9600, Parity.None, 8, StopBits.One);
                port.Open();
                hex.Opened.WaitOne(5000);
                // "52 0D" must go out as exactly the two bytes 0x52 and 0x0D, with nothing more
                // within 300 ms.
                Assert.True(port.SendData("52 0D"));
                byte first, second, more;
                Assert.True(sent.TryTake(out first, 2000));
                Assert.True(sent.TryTake(out second, 2000));
                Assert.Equal(new byte[] { 0x52, 0x0D }, new[] { first, second });
                Assert.False(sent.TryTake(out more, 300));
                port.Close();
            }
        }

        [Fact]
        public void JudgingWaitsForTheLoadToHoldInsideTheZeroBand()
        {
            // ZeroStableTimes 1 replaces the rig's default of 0, because adjust runs after it.
            using (Rig rig = new Rig("settings.json", s => s.WeighingParam.ZeroStableTimes = 1))
            {
                // 5 lies outside the zero band. For 1.5 s after start there must be neither a
                // zeroing nor an under-range event.
                rig.Load = 5;
                rig.WaitFor("ERealWeight 5.00");
                rig.Template.OnS_WorkOrderStart();
                Thread.Sleep(1500);
                Assert.Equal(0, rig.Count("EZeroingCompleted") + rig.Count("EWeightUnderRange"));

                rig.Load = 0;
                Stopwatch watch = Stopwatch.StartNew();
                // Back at 0, zeroing waits the one-second stable time before completing, and
                // under-range follows.
                rig.WaitFor("EZeroingCompleted True");
                Assert.True(watch.ElapsedMilliseconds >= 1000, "zeroed after " + watch.ElapsedMilliseconds + " ms");
                rig.WaitFor("EWeightUnderRange");
            }
        }

        [Fact]
        public void LoadLeavingTheRangeRestartsTheStableTime()
        {
            using (Rig rig = new Rig("settings.json", s =>
            {
                s.SystemSetting.ScanBarcodeCheck.BarcodeCheck = false;
                // Stable time 3 s: the load holds 50 for 1 s, jumps to 60 (over range), then
                // returns to 50. The confirm must come at least 2.7 s after the return, which
                // shows the count restarted instead of carrying the first second over. The extra
                // slack absorbs polling delay.
                s.WeighingParam.WeightStableTimes = 3;
            }))
            {
                rig.Template.OnS_WorkOrderStart();
                rig.WaitFor("EZeroingCompleted True");
                rig.Load = 50;
                rig.WaitFor("ERealWeight 50.00");
                Thread.Sleep(1000);
                rig.Load = 60;
                rig.WaitFor("ERealWeight 60.00");
                Thread.Sleep(400);
                rig.Load = 50;
                rig.WaitFor("ERealWeight 50.00");
                Stopwatch watch = Stopwatch.StartNew();

                Assert.Equal("EWeightUpLoadCompleted 50.00", rig.WaitFor("EWeightUpLoadCompleted"));
                Assert.True(watch.ElapsedMilliseconds >= 2700, "confirmed after " + watch.ElapsedMilliseconds + " ms");
            }
        }

        [Fact]
        public void ManualConfirmIsRefusedWithNoMaterialWeighingOrTheScaleOffline()
        {
            using (Rig rig = new Rig("settings.json", s =>
            {
                s.SystemSetting.ScanBarcodeCheck.BarcodeCheck = false;
                s.WeighingParam.WeightStableTimes = 0;
            }))
            {
                rig.WaitFor("EScaleRealState True");
                // With no order started, every material stays WaitDownLoadFormula and the confirm
                // changes nothing.
                rig.Template.OnS_EWeightConfirm();
                Assert.True(rig.Template.CurrentWorkOrder.listFormulaDetails.All(m => m.MaterialMeteringState == MaterialMeasuringEnum.WaitDownLoadFormula));

                rig.Template.OnS_WorkOrderStart();
                rig.WaitFor("EZeroingCompleted True");
                rig.Load = 50;
                rig.WaitFor("EWeightInRange");
                // The scale goes offline while the weight is in range, and the later confirm is
                // refused.
                rig.Station.ScalePair.CloseDevice();
                rig.WaitFor("EScaleRealState False", 6);
                rig.Template.OnS_EWeightConfirm();
                Thread.Sleep(500);
                Assert.Equal(0, rig.Count("EWeightUpLoadCompleted"));
                Assert.Equal(MaterialMeasuringEnum.Measuring, rig.Material("M-001").MaterialMeteringState);
            }
        }

        [Fact]
        public void FatekPollingGoesOnAfterALightWriteFails()
        {
            using (Rig rig = new Rig("settings.json", s =>
            {
                s.SystemSetting.ScanBarcodeCheck.BarcodeCheck = false;
                s.WeighingParam.WeightStableTimes = 0;
                // With the first weighing-light device's Title changed, light writes fail. The
                // station's confirm input must still be read and the upload must complete.
                s.DeviceService.listGroups.First(g => g.Name == "WeighingLight").listDevices[0].Title = "Light";
            }))
            {
                rig.WaitFor("EPLCRealState True");
                rig.Template.OnS_WorkOrderStart();
                rig.WaitFor("EZeroingCompleted True");
                rig.Load = 50;
                rig.WaitFor("EWeightInRange");
                rig.Station.Confirm();
                Assert.Equal("EWeightUpLoadCompleted 50.00", rig.WaitFor("EWeightUpLoadCompleted"));
            }
        }

        [Fact]
        public void FatekPlcThatStopsAnsweringGoesOfflineAfterItsWatchdogRound()
        {
            using (Rig rig = new Rig("settings.json"))
            {
                rig.WaitFor("EPLCRealState True");
                // Closing the PLC's device end stops its answers, and offline is expected within
                // ten seconds.
                rig.Station.PlcPair.CloseDevice();
                rig.WaitFor("EPLCRealState False", 10);
            }
        }
    }
}
