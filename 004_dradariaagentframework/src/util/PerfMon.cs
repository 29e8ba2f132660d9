using System.Threading;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// The agent's status and task response queue counters. The Windows performance counters that
    /// publish them cannot be had here, so the values are kept in the class.
    /// </summary>
    public class PerfMon
    {
        private static readonly PerfMon instance = new PerfMon();
        private int currentStatus;
        private int taskResponseQueueCount;

        private PerfMon()
        {
        }

        public static PerfMon Instance
        {
            get { return instance; }
        }

        public void SetCurrentStatus(int status)
        {
            currentStatus = status;
        }

        /// <summary>
        /// True counts a queued response, false a dequeued one.
        /// </summary>
        public void IncTaskResponseQueueCount(bool increment)
        {
            if (increment)
                Interlocked.Increment(ref taskResponseQueueCount);
            else
                Interlocked.Decrement(ref taskResponseQueueCount);
        }

        public void SetTaskResponseQueueCount(int count)
        {
            Interlocked.Exchange(ref taskResponseQueueCount, count);
        }
    }
}
