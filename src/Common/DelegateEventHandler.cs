namespace PCManualScale.Common
{
    /// <summary>
    /// Holds only the delegate types used for serial and scale callbacks.
    /// </summary>
    public class DelegateEventHandler
    {

        public delegate void StateArgs(bool state);
        public delegate void DataReceivedArgs(object sender, string data);
        public delegate void WeightArgs(decimal weight);
    }
}
