using System;

namespace dradaria.agent.AVDefenderUtil
{
    public static class AVDefenderUtil
    {
        /// <summary>
        /// The UTC time a count of seconds since the Unix epoch stands for; callers turn it into
        /// local time.
        /// </summary>
        public static DateTime ConvertFromUnixTimestamp(double timestamp)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timestamp);
        }
    }
}
