// The short example that does a host's part: settings in, template created, events printed.
using System;
using System.Linq;
using System.Threading;
using PCManualScale.Common;
using PCManualScale.CustomScaleTemplate;
using PCManualScale.Model;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Takes an optional settings file path as the first argument; any further arguments are
        /// ignored.
        /// </summary>
        public static int Main(string[] args)
        {
            // The library's device loops each hold a pool thread for the life of the process; a higher
            // minimum keeps the serial events from waiting for the pool to grow.
            ThreadPool.SetMinThreads(64, 64);
            // Without an argument the path is relative to the working directory, so the default
            // file is found only when the program is run from the folder that holds example.
            Settings settings = Settings.Load(args.Length > 0 ? args[0] : "example/settings.json");
            PCManualScaleTemplate template = new PCManualScaleTemplate(settings.SystemSetting, settings.DeviceService);
            // Each holds the value its handler below last printed, so repeated readings print
            // once: weights 1, 1, 2 print 1 and then 2. Both start at null, so the first non-null
            // value differs and is printed.
            object lastScaleState = null, lastWeight = null;

            // The assignment inside the call records the new state and prints it in one step.
            template.EScaleRealState += state => { if (!state.Equals(lastScaleState)) Console.WriteLine("scale online: {0}", lastScaleState = state); };
            template.ERealWeight += weight => { if (!weight.Equals(lastWeight)) Console.WriteLine("weight: {0}", lastWeight = weight); };
            template.EPLCRealState += state => Console.WriteLine("IO controller online: {0}", state);
            template.EZeroingCompleted += state => Console.WriteLine("zeroing done: {0}", state);
            template.EWeighingStart += obj =>
            {
                // The event argument is not used here. The material being weighed is the first
                // formula detail whose state is Measuring, and First throws if no detail is in
                // that state.
                FormulaDetailModel material = template.CurrentWorkOrder.listFormulaDetails.First(m => m.MaterialMeteringState == MaterialMeasuringEnum.Measuring);
                Console.WriteLine("weighing {0} ({1}), range {2}..{3}", material.MaterialNo, material.MaterialName, material.OverproofDown, material.OverproofUp);
            };
            template.EWeightUnderRange += state => Console.WriteLine("under range");
            template.EWeightInRange += state => Console.WriteLine("in range");
            template.EWeightOverRange += state => Console.WriteLine("over range");
            template.EWeighingLight += light => Console.WriteLine("light: {0}", light);
            template.EWeightUpLoadCompleted += weight => Console.WriteLine("weight confirmed: {0}", weight);
            // The returned bool goes back to the template. A barcode counts only if a record
            // matches both this material and this code and is not yet marked used.
            template.ECheckScaleBarcode += (materialNo, barcode) =>
            {
                bool known = settings.Barcodes.Any(b => b.MaterialNo == materialNo && b.Barcode == barcode && !b.BeUsed);
                Console.WriteLine("barcode {0} for {1}: {2}", barcode, materialNo, known ? "accepted" : "refused");
                return known;
            };
            template.EUpdateScaleBarcode += (materialNo, barcode) =>
            {
                // This uses the same test as the check above, so it finds the record that check
                // accepted. Once BeUsed is set, the same code is refused later: barcode B for
                // material M passes once and then fails.
                MaterialBarcodeModel record = settings.Barcodes.First(b => b.MaterialNo == materialNo && b.Barcode == barcode && !b.BeUsed);
                record.BeUsed = true;
                Console.WriteLine("barcode {0} for {1} marked used", record.Barcode, record.MaterialNo);
            };
            template.EBatchMeasuringComplete += obj =>
            {
                // The event passes the work order as object, and the cast throws if anything of
                // another type is passed.
                WorkOrderModel batch = (WorkOrderModel)obj;
                Console.WriteLine("batch {0} of {1} complete:", batch.CurrentBatch, batch.Batch);
                foreach (FormulaDetailModel material in batch.listFormulaDetails)
                    Console.WriteLine("  {0}: set {1}, actual {2}, barcode {3}", material.MaterialNo, material.SetValue, material.ActualValue, material.Barcode);
            };
            template.EWOBatch += (workOrderNo, batch) => Console.WriteLine("work order {0}: batch {1}", workOrderNo, batch);
            template.EWorkOrderEnd += obj => Console.WriteLine("work order end");

            PlatformScaleModel param = settings.WeighingParam;
            // The weighing parameters come field by field from the settings' WeighingParam. They
            // are passed before the work order is set and started.
            template.OnScale_SetWeighingParam(param.ZeroUpperlimit, param.ZeroLowerlimit, param.ZeroStableTimes, param.WeightStableTimes, param.IsManualTare);
            // The work order is set before OnS_WorkOrderStart. The weighing-start handler above
            // reads it again to find the current material.
            template.CurrentWorkOrder = settings.WorkOrder;
            template.OnS_WorkOrderStart();
            Console.WriteLine("work order {0} started; type: confirm | restart | quit", settings.WorkOrder.WorkOrderNo);

            string line;
            // The loop ends on quit or at end of input, where ReadLine returns null; any other
            // line is ignored.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // Trim lets surrounding spaces through, so " confirm " still confirms.
                if (line.Trim() == "confirm")
                    template.OnS_EWeightConfirm();
                else if (line.Trim() == "restart")
                    template.OnS_SystemRestart();
            }
            // The library's device loops run for the life of the process.
            Environment.Exit(0);
            return 0;
        }
    }
}
