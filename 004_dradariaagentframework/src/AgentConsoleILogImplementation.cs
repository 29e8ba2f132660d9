/*
 * Implements the log4net ILog interface by printing each call straight to standard output, with no
 * levels, appenders or layouts in between. All five levels behave alike: a plain message becomes
 * one line, a message with an exception becomes two lines, and each Format overload passes its
 * format string and arguments to the matching Console.WriteLine overload. The Is*Enabled
 * properties are constant true, so a caller that checks them before logging always goes on to
 * write. No state is held, so calls may come in any order.
 */
using dradaria.agent.framework;
using log4net;
using System;

namespace dradaria.agent.framework
{
    /// <summary>
    /// Wrapper used by console applications as a quick way of outputing messages that would normally be sent to log files.
    /// </summary>
    public class AgentConsoleILogImplementation : ILog
    { 
        public void Debug( object message, Exception exception )
        {
            // The message goes on its own line first and the exception's text on the next; a null
            // exception still adds an empty second line, because Console.WriteLine writes only the
            // line terminator for null.
            Console.WriteLine( message );
            Console.WriteLine( exception );
                
        }

        /// <summary>
        /// One line holding the message's ToString text; a null message prints an empty line.
        /// </summary>
        public void Debug( object message )
        {
            Console.WriteLine( message );
		}
        /// <summary>
        /// The provider argument is not used. The text is built by Console.WriteLine's own
        /// formatting, so numbers and dates follow the console writer's culture rather than
        /// provider.
        /// </summary>
        public void DebugFormat( IFormatProvider provider, string format,
            params object[] args )
        {
            Console.WriteLine( format, args );
        }

        public void DebugFormat( string format, object arg0, object arg1,
            object arg2 )
        {
            // Placeholders index the arguments in order, so DebugFormat("{0}/{1}/{2}", 1, 2, 3)
            // prints 1/2/3. A placeholder past the last argument, such as {3} here, makes
            // Console.WriteLine throw FormatException.
            Console.WriteLine( format, arg0, arg1, arg2 );
        }

        public void DebugFormat( string format, object arg0, object arg1 )
        {
            Console.WriteLine( format, arg0, arg1 );
        }

        public void DebugFormat( string format, object arg0 )
        {
            Console.WriteLine( format, arg0 );
        }

        public void DebugFormat( string format, params object[] args )
        {
            // The args array is the argument list for the format, so DebugFormat("{0} of {1}", 3,
            // 5) prints "3 of 5". A null format string makes the call throw ArgumentNullException.
            Console.WriteLine( format, args );
        }

        public void Error( object message, Exception exception )
        {
            // This is the same two-line output as Debug. Nothing in the text marks the level, so
            // an error line looks the same as a debug or info line.
            Console.WriteLine( message );
            Console.WriteLine( exception );
        }

        public void Error( object message )
        {
            Console.WriteLine( message );
		}
        public void ErrorFormat( IFormatProvider provider, string format,
            params object[] args )
        {
            Console.WriteLine( format, args );
        }

        public void ErrorFormat( string format, object arg0, object arg1,
            object arg2 )
        {
            Console.WriteLine( format, arg0, arg1, arg2 );
        }

        public void ErrorFormat( string format, object arg0, object arg1 )
        {
            Console.WriteLine( format, arg0, arg1 );
        }

        public void ErrorFormat( string format, object arg0 )
        {
            Console.WriteLine( format, arg0 );
        }

        public void ErrorFormat( string format, params object[] args )
        {
            Console.WriteLine( format, args );
        }

        public void Fatal( object message, Exception exception )
        {
            Console.WriteLine( message );
            Console.WriteLine( exception );
        }

        public void Fatal( object message )
        {
            Console.WriteLine( message );
		}

        public void FatalFormat( IFormatProvider provider, string format, params object[] args )
        {
            Console.WriteLine( format, args );
        }

        public void FatalFormat( string format, object arg0, object arg1, object arg2 )
        {
            Console.WriteLine( format, arg0, arg1, arg2 );
        }

        public void FatalFormat( string format, object arg0, object arg1 )
        {
            Console.WriteLine( format, arg0, arg1 );
        }

        public void FatalFormat( string format, object arg0 )
        {
            Console.WriteLine( format, arg0 );
        }

        public void FatalFormat( string format, params object[] args )
        {
            Console.WriteLine( format, args );
        }

        public void Info( object message, Exception exception )
        {
            Console.WriteLine( message );
            Console.WriteLine( exception );
            
        }

        public void Info( object message )
        {
            Console.WriteLine( message );
            
		}

        public void InfoFormat( IFormatProvider provider, string format, params object[] args )
        {
            Console.WriteLine( format, args );
        }

        public void InfoFormat( string format, object arg0, object arg1, object arg2 )
        {
            Console.WriteLine( format, arg0, arg1, arg2 );
        }

        public void InfoFormat( string format, object arg0, object arg1 )
        {
            Console.WriteLine( format, arg0, arg1 );
        }

        public void InfoFormat( string format, object arg0 )
        {
            Console.WriteLine( format, arg0 );
        }

        public void InfoFormat( string format, params object[] args )
        {
            Console.WriteLine( format, args );
        }
        /// <summary>
        /// Each of the five Is*Enabled properties returns a constant true. No level can be switched
        /// off here, and a guard check in a caller never skips work against this logger.
        /// </summary>
        public bool IsDebugEnabled
        {
            get
            {
                return true;
            }
        }

        public bool IsErrorEnabled
        {
            get
            {
                return true;
            }
        }

        public bool IsFatalEnabled
        {
            get
            {
                return true; 
            }
        }

        public bool IsInfoEnabled
        {
            get
            {
                return true;
            }
        }

        public bool IsWarnEnabled
        {
            get
            {
                return true;               
            }
        }
        public void Warn( object message, Exception exception )
        {
            Console.WriteLine( message );
            Console.WriteLine( exception );
        }

        public void Warn( object message )
        {
            Console.WriteLine( message );
		}
        public void WarnFormat( IFormatProvider provider, string format, params object[] args )
        {
            Console.WriteLine( format, args );
        }

        public void WarnFormat( string format, object arg0, object arg1, object arg2 )
        {
            Console.WriteLine( format, arg0, arg1, arg2 );
        }

        public void WarnFormat( string format, object arg0, object arg1 )
        {
            Console.WriteLine( format, arg0, arg1 );
        }

        public void WarnFormat( string format, object arg0 )
        {
            Console.WriteLine( format, arg0 );
        }

        public void WarnFormat( string format, params object[] args )
        {
            Console.WriteLine( format, args );
        }

        public log4net.Core.ILogger Logger
        {
            get { throw new NotImplementedException( "The method or operation is not implemented." ); }
        }
    }
    
}
