/*
 * Waits like DelegateWait for a callback's Completed, but keeps its timeout running only while the
 * machine is awake. WaitPowerResume subscribes to SystemEvents.PowerModeChanged and repeats
 * base.Wait while a power event has interrupted the current wait. On suspend the handler saves the
 * remaining time and switches to an infinite wait. On resume it restores the saved time, and each
 * event calls Stop to wake the pending wait. The loop ends on Completed, on an exception, or when
 * a wait times out with no power event, and the handler is always unsubscribed in finally.
 */
using System;
using Microsoft.Win32;


namespace dradaria.agent.framework.util
{
    /// <summary>
    /// 
    /// <remarks>
    /// Used to help with asynchronous callback methods in which we have to 
    /// suspend the execution of the current method being called until the 
    /// callback returns.
    /// </remarks>
    /// </summary>
    public class DelegateWaitWithPowerMode : DelegateWait
    {
        /// <summary>
        /// Static, so every instance's constructor overwrites the logger used by all instances.
        /// </summary>
        protected static AgentLog Logger;
        private DateTime _waitStarTime;
        private bool _isPowerchange = false;
        private int _waitTime = 0;
        private int _resumeWaitTime = 0;

        public DelegateWaitWithPowerMode(AgentLog log)
        {
            Logger = log;
        }

        public void WaitPowerResume(int millisecondsTimeout)
        {
            try
            {
                if (Logger != null && Logger.IsDebugEnabled) Logger.DebugFormat("WaitPowerResume=> Start. Total wait for: {0} seconds", (millisecondsTimeout / 1000));
                SystemEvents.PowerModeChanged += OnPowerModeChange;
                _waitTime = millisecondsTimeout;
                // Each pass clears the flag and restarts the clock, so a suspend during a resumed
                // wait measures remaining time from that pass's start.
                do
                {
                    _isPowerchange = false;
                    _waitStarTime = DateTime.Now;
                    if (Logger != null && Logger.IsDebugEnabled) Logger.DebugFormat("WaitPowerResume=> Start wait for: {0} seconds.", (_waitTime > 0 ? _waitTime / 1000 : _waitTime));
                    // The return value is not checked; the loop exit depends only on whether a
                    // power event set _isPowerchange.
                    base.Wait(_waitTime);
                    if (Logger != null && Logger.IsDebugEnabled) Logger.DebugFormat("WaitPowerResume=> Done. _isPowerchange: {0}", _isPowerchange);
                } while (_isPowerchange);
            }
            catch (Exception ex)
            {
                if (Logger != null && Logger.IsErrorEnabled) Logger.ErrorFormat("WaitPowerResume=> Caught exception: {0}", ex.Message);
            }
            finally
            {
                SystemEvents.PowerModeChanged -= OnPowerModeChange;
                if (Logger != null && Logger.IsDebugEnabled) Logger.DebugFormat("WaitPowerResume=> End.");
            }
        }

        private void OnPowerModeChange(object sender, PowerModeChangedEventArgs changedEvent)
        {
            try
            {
                if (changedEvent == null) return;
                switch (changedEvent.Mode)
                {
                    case PowerModes.Suspend:
                        // Remaining time is the current timeout minus time already waited. For
                        // example a 60000 ms wait suspended after 20000 ms stores 40000, and the
                        // next pass waits with -1, meaning no timeout, until resume.
                        _resumeWaitTime = _waitTime - (int)DateTime.Now.Subtract(_waitStarTime).TotalMilliseconds;
                        _waitTime = -1;
                        _isPowerchange = true;
                        if (Logger != null) Logger.TraceFormat("OnPowerModeChange=> [{0}], waitTime changed to: {1}", changedEvent.Mode, _waitTime);
                        Stop();
                        break;
                    case PowerModes.Resume:
                        // Restores the saved remainder, so in the example the pass after resume
                        // waits up to 40000 ms more.
                        _waitTime = _resumeWaitTime;
                        _isPowerchange = true;
                        if (Logger != null) Logger.TraceFormat("OnPowerModeChange=> [{0}], waitTime changed to: {1} seconds", changedEvent.Mode, _waitTime / 1000);
                        Stop();
                        break;
                    case PowerModes.StatusChange:
                    default:
                        if (Logger != null && Logger.IsDebugEnabled) Logger.DebugFormat("OnPowerModeChange=> [{0}]", changedEvent.Mode);
                        break;
                }
            }
            catch (Exception ex)
            {
                if (Logger != null && Logger.IsErrorEnabled) Logger.ErrorFormat("OnPowerModeChange=> Caught exception: {0}", ex.Message);
            }
        }
    }
}
