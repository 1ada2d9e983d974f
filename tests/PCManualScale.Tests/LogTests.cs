/*
 * Writes one handshake block and one error block through the Log singleton under a fresh name,
 * reads both files back from their folders, and checks their content. It then checks that two
 * LogTypeEnum values have descriptions equal to their names.
 */
using System;
using System.Collections;
using System.IO;
using PCManualScale.Common;
using Xunit;

namespace PCManualScale.Tests
{
    public class LogTests
    {
        /// <summary>
        /// Log joins its folders with backslashes, so on Linux the whole relative path is one file
        /// name under the base directory.
        /// </summary>
        [Fact]
        public void HandshakeAndErrorBlocksLandInTheFileOfTheirNameAndDay()
        {
            // A fresh name per run keeps lines from earlier runs out of the file, so the line
            // count holds.
            string name = "LogTest" + Guid.NewGuid().ToString("N");
            // The tail is the month folder, a backslash, then the name, an underscore and the day,
            // ending in .log.
            string tail = DateTime.Now.ToString("yyyyMM") + @"\" + name + "_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";

            Log.GetIns().WriteReadmeLog(new ArrayList { "zero point ok", "weight 50.00" }, Log.LogType.Handshake, name);
            Log.GetIns().WriteErrorLog(new InvalidOperationException("scale lost"), Log.LogType.Error, name);

            string[] handshake = File.ReadAllLines(AppDomain.CurrentDomain.BaseDirectory + @"Readme\Handshake\" + tail);
            // The block has four lines: the two entries sit at index 1 and 2 between an opening
            // and a closing line, each after a bracketed prefix.
            Assert.Equal(4, handshake.Length);
            Assert.EndsWith("]  zero point ok", handshake[1]);
            Assert.EndsWith("]  weight 50.00", handshake[2]);
            string error = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + @"Log\Error\" + tail);
            Assert.Contains("Error Msg：scale lost", error);
            Assert.Contains("Ect：Error", error);

            Assert.Equal("PCManualScaleLog", TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleLog));
            Assert.Equal("PCManualScaleBarcodeLog", TypeHelper.GetIns().GetDescription(LogTypeEnum.PCManualScaleBarcodeLog));
        }
    }
}
