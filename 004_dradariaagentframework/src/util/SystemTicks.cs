using System;
using System.Diagnostics;

namespace dradaria.agent.framework.util
{
    public static class SystemTicks
    {
        /// <summary>
        /// The local time the machine started: now less the time since boot. The high-resolution
        /// counter counts from boot and, unlike Environment.TickCount, does not wrap after days.
        /// </summary>
        public static DateTime GetSystemStartupTime()
        {
            return DateTime.Now.AddSeconds(-(double)Stopwatch.GetTimestamp() / Stopwatch.Frequency);
        }
    }
}
