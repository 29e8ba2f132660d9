using dradaria.agent.framework;
using log4net;

namespace dradaria.agent.framework
{
    /// <summary>
    /// Agent logging class for outputing messages to the console.
    /// </summary>
    public class AgentConsoleLogger : AgentLog
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="Log"></param>
        public AgentConsoleLogger( ILog Log )
            : base( Log )
        {

        }

        /// <summary>
        /// Console always has all logging levels enabled.
        /// </summary>
        public override bool IsDebugEnabled
        {
            // These overrides bypass the LogLevel check in AgentLog, so console output does not
            // depend on the appliance configuration being readable.
            get
            {
                return true;
            }
        }

        /// <summary>
        ///  Console always has all logging levels enabled.
        /// </summary>
        public override bool IsErrorEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        ///  Console always has all logging levels enabled.
        /// </summary>
        public override bool IsFatalEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        ///  Console always has all logging levels enabled.
        /// </summary>
        public override bool IsInfoEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        ///  Console always has all logging levels enabled.
        /// </summary>
        public override bool IsWarnEnabled
        {
            get
            {
                return true;
            }
        }
    }
}
