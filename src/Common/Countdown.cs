/*
 * Gives a one-shot delay on a System.Timers.Timer. Start stores its arguments and restarts the
 * timer. When the interval passes, the Elapsed handler halts the timer and raises
 * TimeElapsedComplete with those stored arguments, on a thread-pool thread.
 */
using System.Timers;

namespace PCManualScale.Common
{
    public class Countdown
    {
      
        public delegate void CountdownEventArgs(object[] ActionEventArgs);

        private Timer timersTimer;

        public event CountdownEventArgs TimeElapsedComplete;

        /// <summary>
        /// Null until Start runs; each Start replaces it, so the event receives the arguments of
        /// the latest call.
        /// </summary>
        object[] ActionEventArgs = null;

        public Countdown(int Times)
        {
            timersTimer = new Timer();
            timersTimer.Enabled = false;
            // Times is the delay in milliseconds; a value of zero or less makes this setter throw.
            timersTimer.Interval = Times;
            timersTimer.Elapsed += new ElapsedEventHandler(timersTimer_Elapsed);
        }
        /// <summary>
        /// 這裡是時間到執行的動作，在開始時，注意資源釋放的問題
        /// </summary>
        private void timersTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (timersTimer != null)
            {
                timersTimer.Close();
                timersTimer.Stop();
            }
            if (TimeElapsedComplete != null)
            {
                TimeElapsedComplete(ActionEventArgs);
            }
        }
        /// <summary>
        /// 結束
        /// </summary>
        public void Stop()
        {
            if (timersTimer != null)
            {
                timersTimer.Close();
                timersTimer.Stop();
            }
        }
        /// <summary>
        /// 這裡是開始調用函式，將參數傳遞過去
        /// </summary>
        /// <param name="Params"></param>
        public void Start(params object[] Params)
        {
            ActionEventArgs = Params;
            if (timersTimer != null)
            {
                timersTimer.Close();
                timersTimer.Stop();
                timersTimer.Start();
            }
        }
    }
}
