namespace PCManualScale.Model
{
    /// <summary>
    /// Stored port settings. Parity and StopBits are ints that the caller has to cast to the
    /// System.IO.Ports enums. With the defaults, 0 is Parity.None and 1 is StopBits.One.
    /// </summary>
    public class SerialPortModel
    {
        private string _PortName = "COM1";
        public string PortName
        {
            get
            {
                return _PortName;
            }
            set
            {
                _PortName = value;
            }
        }

        private int _BaudRate = 9600;
        public int BaudRate
        {
            get
            {
                return _BaudRate;
            }
            set
            {
                _BaudRate = value;
            }
        }

        private int _Parity = 0;
        public int Parity
        {
            get
            {
                return _Parity;
            }
            set
            {
                _Parity = value;
            }
        }

        private int _DataBits = 8;
        public int DataBits
        {
            get
            {
                return _DataBits;
            }
            set
            {
                _DataBits = value;
            }
        }

        private int _StopBits = 1;
        public int StopBits
        {
            get
            {
                return _StopBits;
            }
            set
            {
                _StopBits = value;
            }
        }
    }

}
