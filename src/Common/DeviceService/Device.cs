/*
 * Holds the settings of one device item as plain properties: its IO address and size fields,
 * display text, its current Value as a string, and two values marked for Modbus use; Group keeps
 * these in listDevices.
 */
using System;

namespace PCManualScale.Common.DeviceService
{
    public class Device : IDisposable
    {
        public string IO_Address { get; set; }

        public int Step { get; set; }

        public int Length { get; set; }

        public int DataType { get; set; }

        public int Byte { get; set; }

        public int DecimalDigit { get; set; }

        public string Title { get; set; }

        public string Value { get; set; }

        public string Type { get; set; }

        public string Name { get; set; }

        public string LanguageCode { get; set; }

        #region Modbus通訊用
        /// <summary>
        /// Modbus通訊使用
        /// </summary>
        public int IOLength { get; set; }

        /// <summary>
        /// Modbus通訊使用
        /// </summary>
        public int ClientHandle { get; set; }

        #endregion
       

        /// <summary>
        /// Dispose clears only IO_Address and Title; every other property keeps its value.
        /// </summary>
        public void Dispose()
        {
            this.IO_Address = null;

            this.Title = null;
        }
    }
}
