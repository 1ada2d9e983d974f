/*
 * Holds the network and station settings of one device service with its Group list, the top of the
 * DeviceService, Group, Device tree.
 */
using PCManualScale.Model;
using System;
using System.Collections.Generic;

namespace PCManualScale.Common.DeviceService
{
    public class DeviceService : IDisposable
    {
        public string IP { get; set; }

        public int Port { get; set; }

        public string StationNo { get; set; }

        public string Name { get; set; }

        public string LineNo { get; set; }

        public List<Group> listGroups { get; set; }

        /// <summary>
        /// Clears every property except LineNo; the groups in the list are not disposed, only
        /// dropped.
        /// </summary>
        public void Dispose()
        {
            this.IP = null;
            this.Port = 0;
            this.StationNo = null;
            this.Name = null;
            this.listGroups = null;
        }
    }
}
