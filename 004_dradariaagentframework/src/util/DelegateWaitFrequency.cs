/*
 * Waits out a timeout by splitting it into repeated shorter Wait calls from the base class. It
 * uses one-second slices from 10 s to one hour, one-minute slices above an hour, and a single
 * slice below 10 s. The loop stops once the slice count reaches the computed frequency or Wait
 * returns true, and any exception is logged rather than thrown.
 */
using System;

namespace dradaria.agent.framework.util
{
    public class DelegateWaitFrequency : DelegateWait
    {
        private const int OneSecondInMilliseconds = 1000;
        private const int OneMinuteInMilliseconds = 60000;
        private const int OneHourInMilliseconds = 3600000;

        /// <summary>
        /// Static, so every instance shares one logger and each new instance replaces it.
        /// </summary>
        protected static AgentLog Logger;

        public DelegateWaitFrequency(AgentLog log)
        {
            Logger = log;
        }

        public void WaitFrequency(int millisecondsTimeout)
        {
            try
            {
                int frequency = 1;
                int divider = millisecondsTimeout;

                try
                {
                    if (millisecondsTimeout >= 10000 && millisecondsTimeout <= OneHourInMilliseconds)
                    {
                        divider = OneSecondInMilliseconds; //second
                    }    
                    else if (millisecondsTimeout > OneHourInMilliseconds)
                    {
                        divider = OneMinuteInMilliseconds; // minute
                    }

                    // Integer division drops the remainder: 90500 ms gives 90 one-second waits,
                    // and 7200000 ms gives 120 one-minute waits. A zero timeout divides by zero
                    // here, and the catch leaves frequency at 1 and divider at 0.
                    frequency = millisecondsTimeout / divider;
                }
                catch (Exception ex)
                {
                    if (Logger != null && Logger.IsErrorEnabled)
                    {
                        Logger.ErrorFormat("WaitFrequency=> Calculate for frequency. Caught exception: {0}", ex.Message);
                    }                    
                }
             
                if (Logger != null)
                {
                    Logger.TraceFormat("WaitFrequency=> Start waiting for: {0} {1}.", frequency, (divider == OneSecondInMilliseconds?"seconds":"minutes"));
                }

                int count = 0;

                bool isElapsedFinish;

                do
                {                                                                           
                    // A true result ends the loop before all frequency slices have passed.
                    isElapsedFinish = this.Wait(divider);
                    count++;

                    if (Logger != null && Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("WaitFrequency=> Time passed: {0} {1}", count, (divider == OneSecondInMilliseconds ? "seconds" : "minutes"));
                    }

                    // Forces exit after the planned number of slices even when Wait keeps
                    // returning false.
                    if (count >= frequency)
                    {
                        isElapsedFinish = true;
                    }

                }
                while (!isElapsedFinish);

                if (Logger != null)
                {
                    Logger.TraceFormat("WaitFrequency=> Finish waiting for: {0} {1}", count, (divider == OneSecondInMilliseconds ? "seconds" : "minutes"));
                }
            }
            catch (Exception ex)
            {
                if (Logger != null && Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("WaitFrequency=> Caught exception: {0}", ex.Message);
                }
            }
        }
    }
}
