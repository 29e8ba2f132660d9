/*
 * An ILogger that discards every message and exception; it is the fallback whenever no agent log
 * is supplied.
 */
using System;

namespace dradaria.agent.framework.util
{
    class EmptyLogger : ILogger
    {
        public bool bVerbose = false;

        #region ILogger Members

        public void Report(string message, Exception ex)
        {
        }

        public void Log(string format, params object[] values)
        {
        }

        #endregion
    }
}
