using System;
using log4net;

namespace dradaria.agent.framework
{
    /// <summary>
    /// Agent logging interface, implemented by AgentLog.
    /// </summary>
    public interface IAgentLog
    {
        ILog Log { get; set; }
        void SetRegularLayout(log4net.Layout.ILayout layout);
        void SetTraceLayout(log4net.Layout.ILayout layout);
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
        ILog ILog { get; }
        int LogLevel { get; set; }
        void Fatal(object message);
        void Fatal(object message, Exception exception);
        void FatalFormat(string format, object arg0);
        void FatalFormat(string format, params object[] args);
        void FatalFormat(IFormatProvider provider, string format, params object[] args);
        void FatalFormat(string format, object arg0, object arg1);
        void FatalFormat(string format, object arg0, object arg1, object arg2);
        void FatalFormat(Exception exception, string format, params object[] args);
        void Error(object message);
        void Error(object message, Exception exception);
        void ErrorFormat(string format, object arg0);
        void ErrorFormat(string format, params object[] args);
        void ErrorFormat(IFormatProvider provider, string format, params object[] args);
        void ErrorFormat(string format, object arg0, object arg1);
        void ErrorFormat(string format, object arg0, object arg1, object arg2);
        void ErrorFormat(Exception exception, string format, params object[] args);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void WarnFormat(string format, object arg0);
        void WarnFormat(string format, params object[] args);
        void WarnFormat(IFormatProvider provider, string format, params object[] args);
        void WarnFormat(string format, object arg0, object arg1);
        void WarnFormat(string format, object arg0, object arg1, object arg2);
        void WarnFormat(Exception exception, string format, params object[] args);
        void Info(object message);
        void Info(object message, Exception exception);
        void InfoFormat(string format, object arg0);
        void InfoFormat(string format, params object[] args);
        void InfoFormat(IFormatProvider provider, string format, params object[] args);
        void InfoFormat(string format, object arg0, object arg1);
        void InfoFormat(string format, object arg0, object arg1, object arg2);
        void InfoFormat(Exception exception, string format, params object[] args);
        void Debug(object message);
        void Debug(object message, Exception exception);
        void DebugFormat(string format, object arg0);
        void DebugFormat(string format, params object[] args);
        void DebugFormat(IFormatProvider provider, string format, params object[] args);
        void DebugFormat(string format, object arg0, object arg1);
        void DebugFormat(string format, object arg0, object arg1, object arg2);
        void DebugFormat(Exception exception, string format, params object[] args);
        void Trace(object message);
        void Trace(object message, Exception exception);
        void TraceFormat(string format, object arg0);
        void TraceFormat(string format, params object[] args);
        void TraceFormat(IFormatProvider provider, string format, params object[] args);
        void TraceFormat(string format, object arg0, object arg1);
        void TraceFormat(string format, object arg0, object arg1, object arg2);
        void TraceFormat(Exception exception, string format, params object[] args);
        void GlobalTrace(object message);
        void GlobalTrace(object message, Exception exception);
        void GlobalTraceFormat(string format, object arg0);
        void GlobalTraceFormat(string format, params object[] args);
        void GlobalTraceFormat(IFormatProvider provider, string format, params object[] args);
        void GlobalTraceFormat(string format, object arg0, object arg1);
        void GlobalTraceFormat(string format, object arg0, object arg1, object arg2);
        void GlobalTraceFormat(Exception exception, string format, params object[] args);
        void RemoteControlGlobalTrace(object message);
        void RemoteControlGlobalTrace(object message, Exception exception);
        void RemoteControlGlobalTraceFormat(string format, object arg0);
        void RemoteControlGlobalTraceFormat(string format, params object[] args);
        void RemoteControlGlobalTraceFormat(IFormatProvider provider, string format, params object[] args);
        void RemoteControlGlobalTraceFormat(string format, object arg0, object arg1);
        void RemoteControlGlobalTraceFormat(string format, object arg0, object arg1, object arg2);
        void RemoteControlGlobalTraceFormat(Exception exception, string format, params object[] args);
    }
}
