using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using PCManualScale.Common.DeviceService;
using PCManualScale.Model;

namespace Example
{
    /// <summary>
    /// What the host keeps in its settings file, read straight into the library's own models.
    /// </summary>
    public class Settings
    {
        public SystemSetting SystemSetting { get; set; }

        public DeviceService DeviceService { get; set; }

        /// <summary>
        /// The parameters for OnScale_SetWeighingParam.
        /// </summary>
        public PlatformScaleModel WeighingParam { get; set; }

        public WorkOrderModel WorkOrder { get; set; }

        /// <summary>
        /// The barcode records the host holds.
        /// </summary>
        public List<MaterialBarcodeModel> Barcodes { get; set; }

        public static Settings Load(string path)
        {
            return JsonSerializer.Deserialize<Settings>(File.ReadAllText(path));
        }
    }
}
