/*
 * Drives whole weighing jobs end to end through a Rig. Each test builds the Rig from an example
 * settings file, may adjust those settings first, then sets the scale load and waits for the event
 * lines the template raises, in the order a job produces them. WaitFor hands out matches per
 * prefix one at a time, so a repeated wait on the same prefix steps to the next occurrence instead
 * of matching an old line again. Each using block disposes the Rig's Station before the next test
 * starts, and the assembly runs its tests one after another.
 */
using System.Threading;
using PCManualScale.Common;
using Xunit;

namespace PCManualScale.Tests
{
    /// <summary>
    /// One test a job, through PCManualScaleTemplate as the example joins it.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void SmallScaleGoesOnlineWithItsWeightAndOfflineWhenItsFramesStop()
        {
            using (Rig rig = new Rig("settings.json"))
            {
                // The weight comes back with two decimals: a load of 50 shows as 50.00 elsewhere,
                // and 12.34 stays 12.34.
                rig.Load = 12.34m;
                rig.WaitFor("EScaleRealState True");
                rig.WaitFor("ERealWeight 12.34");

                // Closing the device end of the scale pair stops its frames. The six-second wait
                // bounds how long the template may take to notice the silence and report the scale
                // offline.
                rig.Station.ScalePair.CloseDevice();
                rig.WaitFor("EScaleRealState False", 6);
            }
        }

        [Fact]
        public void WorkOrderRunsBothBatchesWithAutomaticConfirm()
        {
            // With the barcode check off, each material is confirmed by its weight alone, and no
            // scan is needed.
            using (Rig rig = new Rig("settings.json", s => s.SystemSetting.ScanBarcodeCheck.BarcodeCheck = false))
            {
                rig.Template.OnS_WorkOrderStart();
                // The same two-material cycle runs for each batch. After a zeroing, a load of 50
                // completes M-001. After the next zeroing, a load of 80 completes M-002. The
                // completion event reports the reading 80.00, while the batch record gives M-002
                // only the 30 added on top of M-001's 50.
                foreach (int batch in new[] { 1, 2 })
                {
                    rig.WaitFor("EZeroingCompleted True");
                    rig.Load = 50;
                    Assert.Equal("EWeightUpLoadCompleted 50.00", rig.WaitFor("EWeightUpLoadCompleted"));
                    rig.WaitFor("EWeighingStart M-002");
                    rig.WaitFor("EZeroingCompleted True");
                    rig.Load = 80;
                    Assert.Equal("EWeightUpLoadCompleted 80.00", rig.WaitFor("EWeightUpLoadCompleted"));
                    // No barcode was scanned, so each barcode part is empty, which leaves the
                    // trailing space after each value.
                    Assert.Equal("EBatchMeasuringComplete " + batch + ": M-001=50 , M-002=30 ", rig.WaitFor("EBatchMeasuringComplete"));
                    // The scale is emptied before the next batch because each zeroing waits for
                    // the load to come back into the zero band.
                    rig.Load = 0;
                }
                // EWOBatch carries the work order number and the number of batches run, 2. The
                // Count below checks that it is raised once for the whole order, not once per
                // batch.
                Assert.Equal("EWOBatch WO-0001 2", rig.WaitFor("EWOBatch"));
                rig.WaitFor("EWorkOrderEnd");
                Assert.Equal(1, rig.Count("EWOBatch"));
            }
        }

        [Fact]
        public void FatekPlcShowsUnderInAndOverRangeLightsAndTurnsThemOff()
        {
            using (Rig rig = new Rig("settings.json", s =>
            {
                s.SystemSetting.ScanBarcodeCheck.BarcodeCheck = false;
                // One batch with only the first material left, so the order ends after a single
                // confirmed weight.
                s.WorkOrder.Batch = 1;
                s.WorkOrder.listFormulaDetails.RemoveAt(1);
            }))
            {
                rig.WaitFor("EPLCRealState True");
                rig.Template.OnS_WorkOrderStart();
                // With this material's range, a load of 10 is under range, 60 is over and 50 is in
                // range. The asserts tie each light to one PLC output: yellow to Y0002, red to
                // Y0000 and green to Y0001, with the other two outputs off.
                rig.Load = 10;
                rig.WaitFor("EWeighingLight YellowLight");
                Assert.True(rig.Station.Plc.Point("Y0002") && !rig.Station.Plc.Point("Y0000") && !rig.Station.Plc.Point("Y0001"));
                rig.Load = 60;
                rig.WaitFor("EWeighingLight RedLight");
                Assert.True(rig.Station.Plc.Point("Y0000") && !rig.Station.Plc.Point("Y0001") && !rig.Station.Plc.Point("Y0002"));
                rig.Load = 50;
                rig.WaitFor("EWeighingLight GreenLight");
                Assert.True(rig.Station.Plc.Point("Y0001") && !rig.Station.Plc.Point("Y0000") && !rig.Station.Plc.Point("Y0002"));

                // Holding 50 in range confirms the only material, because the barcode check is
                // off. That ends the order and switches all three outputs off.
                rig.WaitFor("EWorkOrderEnd");
                rig.WaitFor("EWeighingLight AllLightOFF");
                Assert.False(rig.Station.Plc.Point("Y0000") || rig.Station.Plc.Point("Y0001") || rig.Station.Plc.Point("Y0002"));

                // A light changed while the last one is being written is written after it.
                rig.Template.EWeighingLight += light =>
                {
                    if (light == WeighingLightSignalEnum.YellowLight) rig.Template.ioScale.ChangeWeighingLightSignal(WeighingLightSignalEnum.GreenLight);
                };
                // Yellow is requested first, and the handler above asks for green from inside the
                // yellow event. The GreenLight line taken earlier is skipped, so this wait matches
                // only the second green.
                rig.Template.ioScale.ChangeWeighingLightSignal(WeighingLightSignalEnum.YellowLight);
                rig.WaitFor("EWeighingLight GreenLight");
                Assert.True(rig.Station.Plc.Point("Y0001") && !rig.Station.Plc.Point("Y0002"));
            }
        }

        [Fact]
        public void Wh200ModuleAndBigScaleRunAMaterialConfirmedByTheInput()
        {
            // In this settings file the scale is not the small kind, so the Station is built with
            // its second argument true. The lights are read from the IoModule coils instead of
            // from PLC points.
            using (Rig rig = new Rig("settings-wh200.json", s =>
            {
                s.WeighingParam.WeightStableTimes = 0;
                s.WorkOrder.Batch = 1;
            }))
            {
                rig.WaitFor("EPLCRealState True");
                rig.Template.OnS_WorkOrderStart();
                rig.WaitFor("EZeroingCompleted True");
                rig.Load = 50;
                rig.WaitFor("ERealWeight 50.00");
                rig.WaitFor("EWeighingLight GreenLight");
                // Green shows as coil 1 on, with coils 0 and 2 off.
                Assert.True(rig.Station.IoModule.Coils[1] && !rig.Station.IoModule.Coils[0] && !rig.Station.IoModule.Coils[2]);

                // The weight is confirmed through the station's input instead of the load holding
                // for a stable time.
                rig.Station.Confirm();
                Assert.Equal("EWeightUpLoadCompleted 50.00", rig.WaitFor("EWeightUpLoadCompleted"));
                // After the upload, the station logs a zero and a tare command sent to the scale,
                // both at the confirmed 50.
                rig.WaitFor("device scale: Z at 50");
                rig.WaitFor("device scale: T at 50");
                rig.WaitFor("EWeighingStart M-002");
                Assert.Equal(50, rig.Material("M-001").ActualValue);
            }
        }

        [Fact]
        public void ManualConfirmIsRefusedOutOfRangeAndTakenInRange()
        {
            using (Rig rig = new Rig("settings.json", s =>
            {
                s.SystemSetting.ScanBarcodeCheck.BarcodeCheck = false;
                s.WeighingParam.WeightStableTimes = 0;
            }))
            {
                // 30 is outside M-001's range, so the confirm is dropped: nothing is uploaded and
                // the material stays Measuring. The 500 ms sleep leaves time for a wrongly
                // accepted confirm to show up in the events.
                rig.Template.OnS_WorkOrderStart();
                rig.WaitFor("EZeroingCompleted True");
                rig.Load = 30;
                rig.WaitFor("ERealWeight 30.00");
                rig.Template.OnS_EWeightConfirm();
                Thread.Sleep(500);
                Assert.Equal(0, rig.Count("EWeightUpLoadCompleted"));
                Assert.Equal(MaterialMeasuringEnum.Measuring, rig.Material("M-001").MaterialMeteringState);

                // Once the load is in range, the same confirm call is taken and M-001 records the
                // 50.
                rig.Load = 50;
                rig.WaitFor("ERealWeight 50.00");
                rig.Template.OnS_EWeightConfirm();
                Assert.Equal("EWeightUpLoadCompleted 50.00", rig.WaitFor("EWeightUpLoadCompleted"));
                Assert.Equal(50, rig.Material("M-001").ActualValue);
            }
        }

        [Fact]
        public void BarcodeCheckLetsTheOrderGoOnOnlyAfterTheRightScan()
        {
            using (Rig rig = new Rig("settings.json", s => s.WorkOrder.Batch = 1))
            {
                rig.Template.OnS_WorkOrderStart();
                rig.WaitFor("EZeroingCompleted True");
                // With the barcode check on, scanning while M-001 weighs stores the barcode
                // against M-001, and the load of 50 then completes it.
                rig.Station.Scan("FLOUR-0001");
                rig.WaitFor("EUpdateScaleBarcode M-001 FLOUR-0001");
                rig.Load = 50;
                rig.WaitFor("EWeighingStart M-002");

                rig.WaitFor("EZeroingCompleted True");
                rig.Load = 80;
                // M-002's weight is uploaded, but with no scan yet the material stays Measuring.
                rig.WaitFor("EWeightUpLoadCompleted");
                Thread.Sleep(500);
                Assert.Equal(MaterialMeasuringEnum.Measuring, rig.Material("M-002").MaterialMeteringState);
                // FLOUR-0002 is not paired with M-002 in Settings.Barcodes, so the rig's check
                // returns false. No update event follows and the material stays Measuring.
                rig.Station.Scan("FLOUR-0002");
                Assert.Equal("ECheckScaleBarcode M-002 FLOUR-0002", rig.WaitFor("ECheckScaleBarcode M-002"));
                Thread.Sleep(500);
                Assert.Equal(0, rig.Count("EUpdateScaleBarcode M-002"));
                Assert.Equal(MaterialMeasuringEnum.Measuring, rig.Material("M-002").MaterialMeteringState);

                // SUGAR-0001 passes the check. Storing it completes the batch, with both barcodes
                // in the record.
                rig.Station.Scan("SUGAR-0001");
                rig.WaitFor("EUpdateScaleBarcode M-002 SUGAR-0001");
                Assert.Equal("EBatchMeasuringComplete 1: M-001=50 FLOUR-0001, M-002=30 SUGAR-0001", rig.WaitFor("EBatchMeasuringComplete"));
            }
        }

        [Fact]
        public void RestartStopsTheWeighingClearsTheOrderAndTurnsTheLightsOff()
        {
            using (Rig rig = new Rig("settings.json", s => s.WeighingParam.WeightStableTimes = 0))
            {
                // At a load of 10 the scale is metering and the yellow light is on.
                rig.Template.OnS_WorkOrderStart();
                rig.Load = 10;
                rig.WaitFor("EWeighingLight YellowLight");
                Assert.True(rig.Template.platformScale.ScaleMetering);

                // Restart stops metering and sets SystemMetering false and CurrentBatch to 0
                // before it returns, as the asserts right after the call show. The lights go off
                // afterwards, through the event.
                rig.Template.OnS_SystemRestart();
                Assert.False(rig.Template.platformScale.ScaleMetering);
                Assert.False(rig.Template.CurrentWorkOrder.SystemMetering);
                Assert.Equal(0, rig.Template.CurrentWorkOrder.CurrentBatch);
                rig.WaitFor("EWeighingLight AllLightOFF");
                Assert.False(rig.Station.Plc.Point("Y0002"));
            }
        }
    }
}
