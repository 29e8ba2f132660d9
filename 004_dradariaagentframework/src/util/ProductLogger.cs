/*
 * Adapts ILogger to an IAgentLog. Report writes the caller's message and the exception's Message
 * at error level, and Log forwards format and values at debug level. Both do nothing while
 * AgentLogger is null or that level is off.
 */
using System;

namespace dradaria.agent.framework.util
{
    public class ProductLogger : ILogger
    {
        public static bool bVerbose = false;
        public IAgentLog AgentLogger { get; set; }

        #region ILogger Members

        public void Report(string message, Exception ex)
        {
            if(AgentLogger != null && AgentLogger.IsErrorEnabled)
                AgentLogger.ErrorFormat(@"{0}: exception caught: {1}",message, ex.Message);
        }

        public void Log(string format, params object[] values)
        {
            if(AgentLogger != null && AgentLogger.IsDebugEnabled)
                AgentLogger.DebugFormat(format, values);
        }

        #endregion
    }
}
