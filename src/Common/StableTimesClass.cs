/*
 * Waits until a weight reading has stayed stable for a set time, then reports it. Start arms a
 * one-shot timer that re-arms itself every IntervalTimes milliseconds. Each tick writes the
 * elapsed time into the shared StableTimesModel and restarts the clock whenever StableTimesFlag is
 * false. Once the elapsed time reaches StableTimes, the class stops and raises
 * StableTimesReadCompleted on the thread pool, passing the flag value.
 */
using PCManualScale.Common;
using PCManualScale.Model;
using System;
using System.Threading;

namespace PCManualScale.Common
{
    public class StableTimesClass
    {
        private Timer ReadTimer;
        public bool IsStart = false;
        public StableTimesModel stableTimesModel;

        private DateTime startTime = System.DateTime.Now;

        public Action<object> StableTimesReadCompleted;

        public StableTimesClass()
        {
            // Created disarmed, so nothing fires until Start calls Change.
            ReadTimer = new Timer(RealTimeReadData, null, Timeout.Infinite, Timeout.Infinite);
        }
        private object lockReadData = new Object();
        private void RealTimeReadData(object state)
        {
            lock (lockReadData)
            {
                if (stableTimesModel != null)
                {
                    stableTimesModel.ConsumingTimes = (int)(System.DateTime.Now - startTime).TotalMilliseconds;
                    if (IsStart)
                    {
                        if (!stableTimesModel.StableTimesFlag)
                        {
                            //如果值 不稳了, 需要从新开始计时
                            stableTimesModel.ConsumingTimes = 0;
                            startTime = System.DateTime.Now;
                        }
                        // With the defaults of 3000 and 50, a steady flag completes after roughly
                        // 60 ticks, and any unstable tick starts the count over.
                        if (stableTimesModel.ConsumingTimes >= stableTimesModel.StableTimes)
                        {
                            Completed();
                        }
                        else
                        {
                            ReadTimer.Change(stableTimesModel.IntervalTimes, Timeout.Infinite);
                        }
                    }
                }
            }
        }

        private void Completed()
        {
            // Disarms the timer and clears IsStart, so no further tick is scheduled.
            Stop();
            if (StableTimesReadCompleted != null && stableTimesModel != null)
            {
                // Queued to the thread pool so the handler never runs inside the timer lock.
                ThreadPool.QueueUserWorkItem(new WaitCallback(StableTimesReadCompleted), stableTimesModel.StableTimesFlag);
            }
        }
        public void Start()
        {
            // Calls made while already running are ignored, so the clock is not reset;
            // stableTimesModel must be assigned before the first call.
            if (!IsStart)
            {
                stableTimesModel.ConsumingTimes = 0;
                startTime = System.DateTime.Now;
                IsStart = true;
                ReadTimer.Change(stableTimesModel.IntervalTimes, Timeout.Infinite);
            }
        }
        public void Stop()
        {
            IsStart = false;
            ReadTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }
}
