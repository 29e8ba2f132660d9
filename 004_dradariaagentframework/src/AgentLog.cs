using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Reflection;
using dradaria.agent.framework;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using dradaria.agent.framework.util;
using dradaria.corelib.text;

namespace dradaria.agent.framework
{
    /// <summary>
    /// Agent logging class.
    /// </summary>
    public class AgentLog : IAgentLog
    {
        /// <summary>
        /// Each value must have an entry in _LoggerTypeToName. The static constructor indexes that
        /// map for every enum value, and a missing entry stops the type from initialising.
        /// </summary>
        public enum LoggerType
        {
            LocalAssetDiscovery,
            NAAssetScanner,
            Snmp,
            PatchMonitoring,
            Tcp,
            Syslog,
            RemoteExecution,
            WSUS,
            WindowsUpdate
        }
        private string _appender = string.Empty;

        // configure loggers
        static AgentLog()
        {
            // init config map first
            ConstructAppenderMap();
            // ConstructAppenderMap has to run before any AgentLog is created, because each
            // instance looks up its appender name in _LoggerToAppender during construction.
            _LoggerTypeToName = new Dictionary<LoggerType, string>();
            _LoggerTypeToName.Add(LoggerType.LocalAssetDiscovery, "dradaria.agent.framework.localAssetScanner");
            _LoggerTypeToName.Add(LoggerType.NAAssetScanner, "dradaria.agent.module.asset.NAAssetScanner");
            _LoggerTypeToName.Add(LoggerType.Snmp, "dradaria.agent.module.snmp");
            _LoggerTypeToName.Add(LoggerType.PatchMonitoring, "dradaria.agent.module.PatchMonitoringModule");
            _LoggerTypeToName.Add(LoggerType.Tcp, "dradaria.agent.module.tcp");
            _LoggerTypeToName.Add(LoggerType.Syslog, "dradaria.agent.module.syslog");
            _LoggerTypeToName.Add(LoggerType.RemoteExecution, "dradaria.agent.module.RemoteExecutionModule");
            _LoggerTypeToName.Add(LoggerType.WSUS, "WSUSManager");
            _LoggerTypeToName.Add(LoggerType.WindowsUpdate, "NWindowsUpdate");

            _Loggers = new Dictionary<LoggerType, AgentLog>();
            // One shared AgentLog is built per logger type when the class is first used, so
            // GetLogger always hands out the same instance for a given type.
            foreach (LoggerType type in Enum.GetValues(typeof(LoggerType)))
            {
                _Loggers.Add(type, new AgentLog(LogManager.GetLogger(_LoggerTypeToName[type])));
            }
        }

        private static Dictionary<LoggerType, string> _LoggerTypeToName;

        private static Dictionary<LoggerType, AgentLog> _Loggers;

        private log4net.ILog _log;
        private log4net.ILog _globalLog;
        private log4net.ILog _remoteControlGlobalTrace;
        private static bool _LoggerToAppenderInitialized = false;
        private static Dictionary<string, string> _LoggerToAppender;

        /// <summary>
        ///  allow caller to disable certain loggers that they don't want to log for SetTraceLayout/ResetTraceLayout
        ///  also control the default layout at the same time
        /// </summary>
        /// <param name="log"></param>
        /// <param name="extraSearchRollingAppender">if the logger needs to set special layout for Trace<T> function</param>
        public AgentLog(ILog log, bool extraSearchRollingAppender)
            : this(log, null, null)
        {
            // This constructor runs the three-argument constructor first, which already picks an
            // appender by mapped name; this search then overrides that choice with a rolling
            // appender named after the logger itself, when one exists.
            if (!extraSearchRollingAppender)
                return;

            try
            {
                // Any failure during the search is swallowed, so the appender chosen by the other
                // constructor stays in place.
                var myLogger = (log4net.Repository.Hierarchy.Logger)_log.Logger;

                IAppender appender = log4net.LogManager.GetRepository().GetAppenders().FirstOrDefault(x => x is RollingFileAppender && x.Name.Equals(myLogger.Name));

                if (appender != null)
                {
                    _rollingAppender = (RollingFileAppender)appender;
                }
            }
            catch { }
        }

        private RollingFileAppender _rollingAppender;
        private log4net.Layout.ILayout _regularLayout;
        private log4net.Layout.ILayout _traceLayout;


        /// <summary>
        /// Description: Overload thi construct to allow user to set the 
        ///              default layout for regular Debug log messages and
        ///              Trace messages which normally call Log4net function
        ///              which set Layout temporarily.  If no layout is given,
        ///              a default pattern layout is used.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="regularLayout"></param>
        /// <param name="traceLayout"></param>
        public AgentLog(ILog log, ILayout regularLayout = null, ILayout traceLayout = null)
        {
            _log = log;
           
            // The log must wrap a log4net Logger; the cast throws for wrappers such as
            // AgentConsoleILogImplementation, whose Logger property throws.
            var myLogger = (log4net.Repository.Hierarchy.Logger)(((log4net.Core.ILoggerWrapper)_log).Logger);
            _appender = GetAppender(myLogger.Name);

            // The regular layout is what ResetTraceLayout restores after each trace call, so it
            // should match the layout the appender is configured with in the config file.
            _regularLayout = (regularLayout == null)
                ? new PatternLayout("[%thread] %d %-5p %c %m%n")
                : regularLayout;
            // The trace pattern puts the marker <<*>> where the regular layout has the level,
            // which lets trace lines be told apart in the same file.
            _traceLayout = (traceLayout == null)
                ? new PatternLayout("[%thread] %d <<*>> %c %m%n")
                : traceLayout;

            _globalLog = log4net.LogManager.GetLogger("GlobalTrace");
            _remoteControlGlobalTrace = LogManager.GetLogger( "RemoteControlGlobalTrace" );

            try
            {
                IAppender[] appenders = log4net.LogManager.GetRepository().GetAppenders();
                // Only a RollingFileAppender whose name equals the mapped appender is kept; if
                // none matches, the trace methods write without changing the layout.
                foreach(var appender in appenders)
                {
                    if (appender.Name == _appender && appender is RollingFileAppender)
                    {
                        _rollingAppender = (RollingFileAppender)appender;
                    }
                } 
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets or sets the log4net logger instance.
        /// </summary>
        public ILog Log
        {
            get { return _log; }
            set { _log = value; }
        }

         /// <summary>
        /// Returns the agent logger of the specified logger type.
        /// </summary>
        /// <param name="loggerType"></param>
        /// <returns></returns>
        public static AgentLog GetLogger(LoggerType loggerType)
        {
            return _Loggers[loggerType];
        }

        public void SetRegularLayout(log4net.Layout.ILayout layout)
        {
            _regularLayout = layout;
        }

        public void SetTraceLayout(log4net.Layout.ILayout layout)
        {
            _traceLayout = layout;
        }

        /// <summary>
        /// Indicates if debug logging is enabled also factoring in log level from appliance cofningiration and current latest ILog implementation
        /// </summary>
        public virtual bool IsDebugEnabled
        {
            get
            {
                // Both gates must pass: log4net's own level and the appliance level. Debug needs
                // an appliance level of 5 or more, Info 4, Warn 3, Error 2 and Fatal 1, so a level
                // of 0 turns off all output through these methods.
                return _log.IsDebugEnabled && (LogLevel >= 5);
            }
        }

        /// <summary>
        /// Indicates if info logging is enabled also factoring in log level from appliance cofningiration and current latest ILog implementation
        /// </summary>
        public virtual bool IsInfoEnabled
        {
            get
            {
                return _log.IsInfoEnabled && (LogLevel >= 4);
            }
        }

        /// <summary>
        /// Indicates if warn logging is enabled also factoring in log level from appliance cofningiration and current latest ILog implementation
        /// </summary>
        public virtual bool IsWarnEnabled
        {
            get
            {
                return _log.IsWarnEnabled && (LogLevel >= 3);
            }
        }

        /// <summary>
        /// Indicates if error logging is enabled also factoring in log level from appliance cofningiration and current latest ILog implementation
        /// </summary>
        public virtual bool IsErrorEnabled
        {
            get
            {
                return _log.IsErrorEnabled && (LogLevel >= 2);
            }
        }

        /// <summary>
        /// Indicates if fatal logging is enabled also factoring in log level from appliance cofningiration and current latest ILog implementation
        /// </summary>
        public virtual bool IsFatalEnabled
        {
            get
            {
                return _log.IsFatalEnabled && (LogLevel >= 1);
            }
        }


        /// <summary>
        /// Returns the log4 net logger instance.
        /// </summary>
        public ILog ILog
        {
            get { return _log; }
        }

        /// <summary>
        /// Gives with log level configured in the appliance config. 
        /// </summary>
        public int LogLevel
        {
            get
            {
                // Any failure reading the appliance config gives 0, which disables every level
                // rather than throwing from a logging call.
                try { return ApplianceConfig.Instance.LogLevel; }
                catch { return 0; }
            }
            // The setter discards the value, so the appliance config is the only source of the
            // level.
            set { }
        }

        /// <summary>
        /// Log a message object at Fatal logging level.
        /// </summary>
        /// <param name="message">Log Message object.</param>
        public void Fatal(object message)
        {
            if (this.IsFatalEnabled)
                _log.Fatal(this.GetFormatedMsg(message));
        }

        /// <summary>
        /// Log a message object and exception at Fatal logging level.
        /// </summary>
        /// <param name="message">Log Message object.</param>
        /// <param name="exception">The exeption to raise with the message</param>
        public void Fatal(object message, Exception exception)
        {
            if (this.IsFatalEnabled)
                _log.Fatal(this.GetFormatedMsg(message), exception);
        }

        #region Agent Fatal log overloads for ILog
        /// <summary>
        /// Agent Fatal log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        public void FatalFormat(string format, object arg0)
        {
            if (this.IsFatalEnabled)
                _log.FatalFormat(format, this.GetFormatedMsg(arg0));
        }

        /// <summary>
        /// Agent Fatal log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void FatalFormat(string format, params object[] args)
        {
            // This overload passes the arguments on unconverted, while the fixed-arity overloads
            // run each argument through GetFormatedMsg.
            if (this.IsFatalEnabled)
                _log.FatalFormat(format, args);
        }

        /// <summary>
        /// Agent Fatal log overload.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void FatalFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (this.IsFatalEnabled)
                _log.FatalFormat(provider, format, args);
        }

        /// <summary>
        /// Agent Fatal log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        public void FatalFormat(string format, object arg0, object arg1)
        {
            if (this.IsFatalEnabled)
                _log.FatalFormat(format, this.GetFormatedMsg(arg0), this.GetFormatedMsg(arg1));
        }

        /// <summary>
        /// Agent Fatal log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        public void FatalFormat(string format, object arg0, object arg1, object arg2)
        {
            if (this.IsFatalEnabled)
                _log.FatalFormat(format, this.GetFormatedMsg(arg0), this.GetFormatedMsg(arg1), this.GetFormatedMsg(arg2));
        }

        /// <summary>
        /// Custom Agent Fatal log method overload which accepts exception as a parameter.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void FatalFormat(Exception exception, string format, params object[] args)
        {
            if (this.IsFatalEnabled)
                _log.Fatal(string.Format(format, this.GetFormatedMsg(args)), exception);
        }
        #endregion 

        /// <summary>
        /// Log a message object at Error logging level.
        /// </summary>
        /// <param name="message">Log Message object.</param>
        public void Error(object message)
        {
            if (this.IsErrorEnabled)
                _log.Error(this.GetFormatedMsg(message));
        }

        /// <summary>
        /// Log a message object and exception at Error logging level.
        /// </summary>
        /// <param name="message">Log Message object.</param>
        /// <param name="exception">The exeption to raise with the message</param>
        public void Error(object message, Exception exception)
        {
            if (this.IsErrorEnabled)
                _log.Error(this.GetFormatedMsg(message), exception);
        }

        #region Agent error log overloads for ILog

        /// <summary>
        /// Agent error log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        public void ErrorFormat(string format, object arg0)
        {
            if (this.IsErrorEnabled)
                _log.ErrorFormat(format, this.GetFormatedMsg(arg0));
        }

        /// <summary>
        ///  Agent error log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void ErrorFormat(string format, params object[] args)
        {
            // The arguments are passed on as the array, as the other levels do, so every
            // placeholder finds its argument.
            if (this.IsErrorEnabled)
                _log.ErrorFormat(format, args);
        }

        /// <summary>
        /// Agent error log overload.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (this.IsErrorEnabled)
                _log.ErrorFormat(provider, format, args);
        }

        /// <summary>
        /// Agent error log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        public void ErrorFormat(string format, object arg0, object arg1)
        {
            if (this.IsErrorEnabled)
                _log.ErrorFormat(format, this.GetFormatedMsg(arg0), this.GetFormatedMsg(arg1));
        }

        /// <summary>
        /// Agent error log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            if (this.IsErrorEnabled)
                _log.ErrorFormat(format, this.GetFormatedMsg(arg0), this.GetFormatedMsg(arg1), this.GetFormatedMsg(arg2));
        }

        /// <summary>
        /// Custom Agent error log method overload which accepts exception as a parameter.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void ErrorFormat(Exception exception, string format, params object[] args)
        {
            if (this.IsErrorEnabled)
                _log.Error(string.Format(format, this.GetFormatedMsg(args)), exception);
        }
        #endregion 

        /// <summary>
        /// Log a message object at Warn logging level.
        /// </summary>
        /// <param name="message">Log Message object.</param>
        public void Warn(object message)
        {
            if (this.IsWarnEnabled)
                _log.Warn(this.GetFormatedMsg(message));
        }

        /// <summary>
        /// Log a message object and exception at Warn logging level.
        /// </summary>
        /// <param name="message">Log Message object.</param>
        /// <param name="exception">The exeption to raise with the message</param>
        public void Warn(object message, Exception exception)
        {
            if (this.IsWarnEnabled)
                _log.Warn(this.GetFormatedMsg(message), exception);
        }

        #region Agent warn log overloads for ILog

        /// <summary>
        /// Agent warn log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        public void WarnFormat(string format, object arg0)
        {
            if (this.IsWarnEnabled)
                _log.WarnFormat(format, this.GetFormatedMsg(arg0));
        }


        /// <summary>
        ///  Agent warn log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void WarnFormat(string format, params object[] args)
        {
            if (this.IsWarnEnabled)
                _log.WarnFormat(format, args);
        }

        /// <summary>
        ///  Agent warn log overload.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (this.IsWarnEnabled)
                _log.WarnFormat(provider, format, args);
        }

        /// <summary
        /// Agent warn log overload.
        /// ></summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        public void WarnFormat(string format, object arg0, object arg1)
        {
            if (this.IsWarnEnabled)
                _log.WarnFormat(format, this.GetFormatedMsg(arg0), this.GetFormatedMsg(arg1));
        }

        /// <summary>
        ///  Agent warn log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            if (this.IsWarnEnabled)
                _log.WarnFormat(format, this.GetFormatedMsg(arg0), this.GetFormatedMsg(arg1), this.GetFormatedMsg(arg2));
        }

        /// <summary>
        /// Custom Agent warn log method overload which accepts exception as a parameter.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void WarnFormat(Exception exception, string format, params object[] args)
        {
            if (this.IsWarnEnabled)
                _log.Warn(string.Format(format, this.GetFormatedMsg(args)), exception);
        }
        #endregion 

        /// <summary>
        /// Log a message object at Info logging level.
        /// </summary>
        /// <param name="message">Log Message object.</param>
        public void Info(object message)
        {
            if (this.IsInfoEnabled)
                _log.Info(this.GetFormatedMsg(message));
        }

        /// <summary>
        /// Log a message object and exception at Info logging level.
        /// </summary>
        /// <param name="message">Log Message object.</param>
        /// <param name="exception">The exeption to raise with the message</param>
        public void Info(object message, Exception exception)
        {
            if (this.IsInfoEnabled)
                _log.Info(this.GetFormatedMsg(message), exception);
        }

        #region Agent information log overloads for ILog

        /// <summary>
        /// Agent information log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        public void InfoFormat(string format, object arg0)
        {
            if (this.IsInfoEnabled)
                _log.InfoFormat(format, this.GetFormatedMsg(arg0));
        }


        /// <summary>
        /// Agent information log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void InfoFormat(string format, params object[] args)
        {
            if (this.IsInfoEnabled)
                _log.InfoFormat(format, args);
        }

        /// <summary>
        /// Agent information log overload.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void InfoFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (this.IsInfoEnabled)
                _log.InfoFormat(provider, format, args);
        }

        /// <summary>
        /// Agent information log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        public void InfoFormat(string format, object arg0, object arg1)
        {
            if (this.IsInfoEnabled)
                _log.InfoFormat(format, this.GetFormatedMsg(arg0), this.GetFormatedMsg(arg1));
        }

        /// <summary>
        /// Agent information log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            if (this.IsInfoEnabled)
                _log.InfoFormat(format, this.GetFormatedMsg(arg0), this.GetFormatedMsg(arg1), this.GetFormatedMsg(arg2));
        }

        /// <summary>
        /// Custom Agent information log method overload which accepts exception as a parameter.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void InfoFormat(Exception exception, string format, params object[] args)
        {
            if (this.IsInfoEnabled)
                _log.Info(string.Format(format, this.GetFormatedMsg(args)), exception);
        }
        #endregion 

        /// <summary>
        /// Log a message object at Debug logging level.
        /// </summary>
        /// <param name="message">Log Message object.</param>
        public void Debug(object message)
        {

            // Debug output is passed on as given, without GetFormatedMsg, unlike the other levels.
            if (this.IsDebugEnabled)
                _log.Debug(message);
        }

        /// <summary>
        /// Log a message object and exception at Debug logging level.
        /// </summary>
        /// <param name="message">Log Message object.</param>
        /// <param name="exception">The exeption to raise with the message</param>
        public void Debug(object message, Exception exception)
        {

            if (this.IsDebugEnabled)
                _log.Debug(message, exception);
        }

        #region Agent debug log overloads for ILog

        /// <summary>
        /// Agent debug log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        public void DebugFormat(string format, object arg0)
        {
            if (this.IsDebugEnabled)
                _log.DebugFormat(format, arg0);
        }

        /// <summary>
        /// Agent debug log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void DebugFormat(string format, params object[] args)
        {
            if (this.IsDebugEnabled)
                _log.DebugFormat(format, args);
        }

        /// <summary>
        /// Agent debug log overload.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (this.IsDebugEnabled)
                _log.DebugFormat(provider, format, args);
        }

        /// <summary>
        /// Agent debug log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        public void DebugFormat(string format, object arg0, object arg1)
        {
            if (this.IsDebugEnabled)
                _log.DebugFormat(format, arg0, arg1);
        }

        /// <summary>
        /// Agent debug log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        public void DebugFormat(string format, object arg0, object arg1, object arg2)
        {
            if (this.IsDebugEnabled)
                _log.DebugFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// Custom Agent debug log method overload which accepts exception as a parameter.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void DebugFormat(Exception exception, string format, params object[] args)
        {
            if (this.IsDebugEnabled)
                _log.Debug(string.Format(format, this.GetFormatedMsg(args)), exception);
        }
        #endregion 

        /// <summary>
        /// Set the logging output layout to a specific format which itemizes
        /// the breakdown of system performance.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        public void Trace(object message)
        {
            // Trace writes at Debug level through log4net but does not check IsDebugEnabled, so
            // the appliance LogLevel does not filter it.
            SetTraceLayout();

            // The layout is swapped on an appender shared by every logger that uses it. A message
            // written by another thread between the swap and the reset is laid out with the trace
            // pattern.
            _log.Debug(message);

            // The reset is not in a finally block; if writing throws, the appender keeps the trace
            // layout until the next trace call finishes.
            ResetTraceLayout();
        }

        /// <summary>
        /// Set the logging output layout to a specific format which itemizes
        /// the breakdown of system performance.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="exception">The exeption to raise with the message</param>
        public void Trace(object message, Exception exception)
        {
            SetTraceLayout();

            _log.Debug(message, exception);

            ResetTraceLayout();
        }

        #region Agent trace log overloads for ILog

        /// <summary>
        /// Agent trace log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        public void TraceFormat(string format, object arg0)
        {
            SetTraceLayout();

            _log.DebugFormat(format, arg0);

            ResetTraceLayout();
        }

        /// <summary>
        /// Agent trace log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void TraceFormat(string format, params object[] args)
        {
            SetTraceLayout();

            _log.DebugFormat(format, args);

            ResetTraceLayout();
        }

        /// <summary>
        /// Agent trace log overload.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void TraceFormat(IFormatProvider provider, string format, params object[] args)
        {
            SetTraceLayout();

            _log.DebugFormat(provider, format, args);

            ResetTraceLayout();
        }

        /// <summary>
        /// Agent trace log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        public void TraceFormat(string format, object arg0, object arg1)
        {
            SetTraceLayout();

            _log.DebugFormat(format, arg0, arg1);

            ResetTraceLayout();
        }

        /// <summary>
        /// Agent trace log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        public void TraceFormat(string format, object arg0, object arg1, object arg2)
        {
            SetTraceLayout();

            _log.DebugFormat(format, arg0, arg1, arg2);

            ResetTraceLayout();
        }

        /// <summary>
        /// Set the logging output layout to a specific format which itemizes
        /// the breakdown of system performance.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void TraceFormat(Exception exception, string format, params object[] args)
        {
            SetTraceLayout();

            _log.Debug(string.Format(format, this.GetFormatedMsg(args)), exception);

            ResetTraceLayout();
        }
        #endregion 

        #region Agent global trace log overloads for ILog

        /// <summary>
        /// Agent global trace log overload.
        /// </summary>
        /// <param name="message"></param>
        public void GlobalTrace(object message)
        {
            this.Trace( message );
            // The message is written twice: once to this logger with the trace layout, and once to
            // the GlobalTrace logger prefixed with the name of the calling method.
            this._globalLog.Debug(this.GetCallingMethod() + message);
        }

        /// <summary>
        /// Agent global trace log overload.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void GlobalTrace(object message, Exception exception)
        {
            this.Trace( message,exception );
            this._globalLog.Debug(this.GetCallingMethod() + message, exception);
        }

        /// <summary>
        /// Agent global trace log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        public void GlobalTraceFormat(string format, object arg0)
        {
            this.TraceFormat(format, arg0);
            // The caller's name is joined onto the format string, so any braces in a type or
            // method name would be read as format placeholders.
            this._globalLog.DebugFormat(this.GetCallingMethod() + format, arg0);
        }

        /// <summary>
        /// Agent global trace log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void GlobalTraceFormat(string format, params object[] args)
        {
            this.TraceFormat( format, args );
            this._globalLog.DebugFormat(this.GetCallingMethod() + format, args);
        }

        /// <summary>
        /// Agent global trace log overload.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void GlobalTraceFormat(IFormatProvider provider, string format, params object[] args)
        {
            this.TraceFormat( provider, format, args );
            this._globalLog.DebugFormat(provider, this.GetCallingMethod() + format, args);
        }

        /// <summary>
        /// Agent global trace log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        public void GlobalTraceFormat(string format, object arg0, object arg1)
        {
            this.TraceFormat( format, arg0, arg1 );
            this._globalLog.DebugFormat(this.GetCallingMethod() + format, arg0, arg1);
        }

        /// <summary>
        /// Agent global trace log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        public void GlobalTraceFormat(string format, object arg0, object arg1, object arg2)
        {
            this.TraceFormat( format, arg0, arg1, arg2 );
            this._globalLog.DebugFormat(this.GetCallingMethod() + format, arg0, arg1, arg2);
        }

        /// <summary>
        /// Custom Agent global trace log method overload which accepts exception as a parameter.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void GlobalTraceFormat(Exception exception, string format, params object[] args)
        {
            this.TraceFormat(exception, format, args);
            this._globalLog.Debug(string.Format(this.GetCallingMethod() + format, this.GetFormatedMsg(args)), exception);
        }
        #endregion
        #region Agent remote control global trace log overloads for ILog

        /// <summary>
        /// Agent remote control global trace log overload.
        /// </summary>
        /// <param name="message"></param>
        public void RemoteControlGlobalTrace( object message )
        {
            // Remote-control traces skip the local logger and the level checks and go only to
            // RemoteControlGlobalTrace, mostly at Info level.
            this._remoteControlGlobalTrace.Info( this.GetCallingMethod() + message );
        }

        /// <summary>
        /// Agent  remote control global trace log overload.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void RemoteControlGlobalTrace( object message, Exception exception )
        {
            this._remoteControlGlobalTrace.Info( this.GetCallingMethod() + message, exception );
        }

        /// <summary>
        /// Agent  remote control global trace log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        public void RemoteControlGlobalTraceFormat( string format, object arg0 )
        {
            _remoteControlGlobalTrace.InfoFormat( this.GetCallingMethod() + format, arg0 );
        }

        /// <summary>
        /// Agent  remote control global trace log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void RemoteControlGlobalTraceFormat( string format, params object[] args )
        {
            _remoteControlGlobalTrace.InfoFormat( this.GetCallingMethod() + format, args );
        }

        /// <summary>
        /// Agent  remote control global trace log overload.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void RemoteControlGlobalTraceFormat( IFormatProvider provider, string format, params object[] args )
        {
            _remoteControlGlobalTrace.InfoFormat( provider, this.GetCallingMethod() + format, args );
        }

        /// <summary>
        /// Agent global trace log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        public void RemoteControlGlobalTraceFormat( string format, object arg0, object arg1 )
        {
            _remoteControlGlobalTrace.InfoFormat( this.GetCallingMethod() + format, arg0, arg1 );
        }

        /// <summary>
        /// Agent  remote control global trace log overload.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg0"></param>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        public void RemoteControlGlobalTraceFormat( string format, object arg0, object arg1, object arg2 )
        {
            _remoteControlGlobalTrace.DebugFormat( this.GetCallingMethod() + format, arg0, arg1, arg2 );
        }

        /// <summary>
        /// Custom Agent global trace log method overload which accepts exception as a parameter.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void RemoteControlGlobalTraceFormat( Exception exception, string format, params object[] args )
        {
            _remoteControlGlobalTrace.Debug( string.Format( this.GetCallingMethod() + format, this.GetFormatedMsg( args ) ), exception );
        }
        #endregion

        private object GetFormatedMsg(object obj)
        {
            // Every message object is run through NLocalMsg.Convert_String before being logged.
            return NLocalMsg.Convert_String(obj);
        }

        private string GetCallingMethod()
        {
            // Frame 2 skips this method and the public logging method that called it, so it names
            // the code that made the logging call. Calling this from any other depth, or letting a
            // method be inlined, names the wrong frame.
            StackFrame stackFrame = new StackFrame( 2 );
            MethodBase methodBase = stackFrame.GetMethod();
            // Example of the prefix: "Ns.Type.Method() ".
            return methodBase.ReflectedType.FullName + "." + methodBase.Name + "() ";
        }

        /// <summary>
        /// Builds the logger to appender map from the log4net config file.
        /// </summary>
        private static void ConstructAppenderMap()
        {
            // The flag is set before the file is read, so a missing config or a read failure is
            // never retried within the process.
            if (_LoggerToAppenderInitialized)
                return;

            _LoggerToAppenderInitialized = true;

            _LoggerToAppender = new Dictionary<string, string>();
            string configFile = Path.Combine(Utility.GetBinFolder(), "log4net.config");
            if (!File.Exists(configFile))
            {
                // If the config file is missing, a note is written to a fixed file and the map is
                // left empty. Every lookup then falls back to "RollingFile".
                string logFile = @"c:\temp\branovik.log";
                using (StreamWriter sw = new StreamWriter(logFile, false))
                {
                    sw.WriteLine("BRANOVIK LOGGING ERROR: cannot find file [{0}]. NO LOGGING AVAILABLE", configFile);
                    sw.Flush();
                }
                return;
            }

            // log4net itself is configured from the same file, once, before any AgentLog writes.
            log4net.Config.XmlConfigurator.Configure(new FileInfo(configFile));

            //read the log4net file for default configration for N-Agent and save that to a dictionary for retrival.
            string loggerName = string.Empty;
            string appenderName = string.Empty;
            XmlTextReader xtReader = new XmlTextReader(configFile);
            // Setting XmlResolver to null stops the reader from resolving external entities or
            // DTDs referenced by the config file.
            xtReader.XmlResolver = null;
            while (xtReader.Read())
            {
                switch (xtReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (xtReader.Name == "logger")
                        {
                            loggerName = xtReader.GetAttribute("name");
                        }
                        if (xtReader.Name == "appender-ref")
                        {
                            // If a logger has several appender-ref elements, only the last one is
                            // kept.
                            appenderName = xtReader.GetAttribute("ref");
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (xtReader.Name == "logger")
                        {
                            if (!string.IsNullOrEmpty(loggerName) && !string.IsNullOrEmpty(appenderName))
                            {
                                // Add throws if the same logger name appears twice in the config,
                                // and that exception escapes the static constructor.
                                _LoggerToAppender.Add(loggerName, appenderName);
                            }
                            loggerName = string.Empty;
                            appenderName = string.Empty;
                        }
                        break;
                }
            }
            //close reader
            xtReader.Close();
        }

        /// <summary>
        /// Recursive appender function which uses log4net xml appender map to assign a proper logger to appender.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private string GetAppender(string name)
        {
            ConstructAppenderMap();

            try
            {
                // A lookup miss throws and is caught below, so a name with no entry of its own
                // falls back to its parent namespace.
                return _LoggerToAppender[name];
            }
            catch (Exception)
            {
                // The last dotted segment is dropped before retrying. For example, "a.b.c" is
                // looked up, then "a.b", then "a". When nothing is left, the result is
                // "RollingFile".
                string[] split = name.Split('.');
                StringBuilder logger = new StringBuilder();
                for (int i = 0; i < (split.Length - 1); i++)
                {
                    if (i == 0)
                        logger.Append(split[i]);
                    else
                    logger.Append(string.Format(".{0}",split[i]));
                }

                return (string.IsNullOrEmpty(logger.ToString())) ? "RollingFile" : GetAppender(logger.ToString());
            }
        }

        private void SetTraceLayout()
        {
            if (_rollingAppender != null)
            {
                _rollingAppender.Layout = _traceLayout;
            }
        }

        private void ResetTraceLayout()
        {
            if (_rollingAppender != null)
            {
                _rollingAppender.Layout = _regularLayout;
            }
        }
    }
}
