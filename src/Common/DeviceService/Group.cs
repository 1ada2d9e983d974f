/*
 * Holds a named list of Device items with a Sort string; Dispose nulls all three fields without
 * disposing the devices in the list.
 */
using PCManualScale.Model;
using System;
using System.Collections.Generic;

namespace PCManualScale.Common.DeviceService
{
    public class Group : IDisposable
    {
        public string Name { get; set; }

        public string Sort { get; set; }

        public List<Device> listDevices { get; set; }


        public void Dispose()
        {
            this.Name = null;
            this.Sort = null;
            this.listDevices = null;
        }
    }
}
