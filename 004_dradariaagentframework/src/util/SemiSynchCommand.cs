/*
 * Runs a derived class's Execute on a new background thread and makes the caller wait only up to a
 * timeout, recording success, error text and timing. Run starts the thread, joins it for Timeout
 * milliseconds, aborts it if it is still running, then calls OnExecutionEnd, clears IsRunning and
 * counts the run. The worker and Run both write m_Success and m_LastError: the worker stores
 * Execute's result, and Run marks the run failed on timeout. HasExecutionTerminated lets another
 * thread wait on a run that is still in progress.
 */
using System;
using System.Threading;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Allows command that has use less return, or a return that needs to be checked at a different time to be executed by returning immediately
    /// </summary>
    /// <example>
    ///     SemiSynchCommand command = CommandRepository.WmiInitTimeOut;
    ///     if(command.Run(250))
    ///     {
    ///         command.HasExecutionTerminated(new TimeSpan(0, 0, 4));
    ///         if( ! command.SuccessLastRun )
    ///         {
    ///             WmiExec.Timeout = true;
    ///         }
    ///     }
    ///     else
    ///     {
    ///         _log.Info(String.Format("{0} did not successfully execute within the given timeout", command.Name));
    ///     }
    /// </example>
    public abstract class SemiSynchCommand
    {
        protected bool m_Success;
        private string m_LastError;
        private string m_CommandName;
        private int m_StartTicks;
        /// <summary>
        /// -1 equals Timeout.Infinite, so Join waits with no limit until Run(int) or the setter
        /// sets a value.
        /// </summary>
        private int m_Timeout = -1;
        private int m_EndTicks;
        protected DateTime m_CreationTime;
        /// <summary>
        /// Holds the worker only while Run is active; Run sets it back to null before it returns.
        /// </summary>
        protected Thread m_currThread;
        protected bool m_IsRunning;
        private int _NrRuns = 0;

        protected SemiSynchCommand(string CommandName, int timeout)
        {
            m_CreationTime = DateTime.Now;
            m_CommandName = CommandName;
            m_Timeout = timeout;
        }

        public string Name
        {
            get
            {
                return m_CommandName;
            }
        }

        public string LastError
        {
            get
            {
                return m_LastError;
            }
        }

        public bool SuccessLastRun
        {
            get
            {
                return m_Success;
            }
        }

        public int NrRuns
        {
            get
            {
                return _NrRuns;
            }
        }

        public DateTime CreationTime
        {
            get
            {
                return m_CreationTime;
            }
        }

        public int Timeout
        {
            get
            {
                return m_Timeout;
            }
            set
            {
                m_Timeout = value;
            }
        }

        public bool HasExecutionTerminated(TimeSpan waitTime)
        {
            bool ret = false;
            if (IsRunning)
            {
                try
                {
                    // If Run has already cleared m_currThread, this throws, and the catch below
                    // reports the run as ended.
                    ret = m_currThread.Join(waitTime);
                }
                catch
                {
                    ret = true;
                }
            }
            else
            {
                ret = true;
            }
            return ret;
        }

        public bool IsRunning
        {
            get
            {
                return m_IsRunning;
            }
        }

        public int StartTicks
        {
            get
            {
                return m_StartTicks;
            }
        }

        public int ElapsedTicks
        {
            get
            {
                // Tick subtraction wraps in unchecked int arithmetic, so the difference stays
                // right across one TickCount wrap; start 1000 and now 1300 give 300 ms.
                return Environment.TickCount - m_StartTicks;
            }
        }

        public bool HasTimedOut
        {
            get
            {
                // Measures the last completed run: start 1000, end 1300 and timeout 250 give 300
                // >= 250, so true.
                return (m_EndTicks - m_StartTicks) >= m_Timeout;
            }
        }

        public bool Run(int timeout)
        {
            // The new timeout is kept and also applies to later calls of Run().
            m_Timeout = timeout;
            return Run();
        }

        public bool Run()
        {
            m_currThread = new Thread(new ThreadStart(ExecuteAsynch));
            // A background thread does not keep the process alive if the command hangs.
            m_currThread.IsBackground = true;
            m_currThread.Name = this.m_CommandName;
            m_IsRunning = true;
            // Reset before the worker starts so results from an earlier run cannot show; Execute
            // then overwrites both fields.
            m_Success = true;
            m_LastError = "Success";
            m_currThread.Start();
            m_StartTicks = Environment.TickCount;
            try
            {
                // Blocks the caller for at most m_Timeout ms; false means the worker was still
                // running.
                if (!m_currThread.Join(m_Timeout))
                {
                    try
                    {
                        // Any exception from Abort is swallowed, and the run is marked failed
                        // either way.
                        m_currThread.Abort();
                    }
                    catch { /* avoid threadAbortException */}
                    m_Success = false;
                    m_LastError = "Operation : " + m_CommandName + " has timed out after " + m_Timeout.ToString() + " ms";
                }
            }
            catch (Exception ex)
            {
                m_Success = false;
                m_LastError = ex.Message;
            }

            m_currThread = null;

            m_EndTicks = Environment.TickCount;

            //call derived class's method
            OnExecutionEnd();
            m_IsRunning = false;
            _NrRuns++;

            return m_Success;
        }

        protected virtual void OnExecutionEnd()
        {
        }

        private void ExecuteAsynch()
        {
            try
            {
                //call derived method
                m_Success = Execute(out m_LastError);
            }
            catch (Exception ex)
            {
                m_LastError = ex.Message;
                if (ex.InnerException != null)
                {
                    // The inner message is appended so the recorded error shows the underlying
                    // cause too.
                    m_LastError += " InnerException : " + ex.InnerException.Message;
                }
                m_Success = false;
            }
        }

        /// <summary>
        /// Derived classes do the actual work here; its return value becomes SuccessLastRun unless
        /// the run times out.
        /// </summary>
        protected abstract bool Execute(out String errorMessage);
    }
}
