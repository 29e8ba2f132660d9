/*
 * An ILogger that writes straight to the console. Log passes its format and values to
 * Console.WriteLine, and Report prints the caller's message followed by the full exception text.
 */
using System;

namespace dradaria.agent.framework.util
{
    public class Logger : ILogger
    {
        public static bool bVerbose = false;

        #region ILogger Members

        public void Report(string message, Exception ex)
        {
            Console.WriteLine(@"{0}: exception caught: {1}", message, ex);
        }

        public void Log(string format, params object[] values)
        {
            Console.WriteLine(format, values);
        }

        #endregion
    }
}
