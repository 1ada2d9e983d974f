namespace PCManualScale.Model
{
    /// <summary>
    /// Groups the barcode-check options with the serial settings for the barcode reader, the scale
    /// and the PLC. The three port settings are null until assigned.
    /// </summary>
    public class SystemSetting
    {
        private ScanBarcodeCheckModel _ScanBarcodeCheck;
        public ScanBarcodeCheckModel ScanBarcodeCheck
        {
            get
            {
                return _ScanBarcodeCheck;
            }
            set
            {
                _ScanBarcodeCheck = value;
            }
        }

        private SerialPortModel _BarcodeSerialPort;
        public SerialPortModel BarcodeSerialPort
        {
            get
            {
                return _BarcodeSerialPort;
            }
            set
            {
                _BarcodeSerialPort = value;
            }
        }

        private SerialPortModel _ScaleSerialPort;
        public SerialPortModel ScaleSerialPort
        {
            get
            {
                return _ScaleSerialPort;
            }
            set
            {
                _ScaleSerialPort = value;
            }
        }

        private SerialPortModel _PLCSerialPort;
        public SerialPortModel PLCSerialPort
        {
            get
            {
                return _PLCSerialPort;
            }
            set
            {
                _PLCSerialPort = value;
            }
        }

        /// <summary>
        /// This is a plain int with a default of 0. Its meaning is decided by the code that reads
        /// it.
        /// </summary>
        private int _ScaleCommType = 0;
        public int ScaleCommType
        {
            get
            {
                return _ScaleCommType;
            }
            set
            {
                _ScaleCommType = value;
            }
        }

        private int _IOCommType = 0;
        public int IOCommType
        {
            get
            {
                return _IOCommType;
            }
            set
            {
                _IOCommType = value;
            }
        }
    }


}
