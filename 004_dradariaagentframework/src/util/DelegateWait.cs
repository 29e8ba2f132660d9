using System;
using System.Threading;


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
    public class DelegateWait
    {
        private volatile bool completed;
        private AutoResetEvent eventTrigger = new AutoResetEvent(false);

        /// <summary>
        /// Signals first and then sets the flag, so a later Wait returns at once.
        /// </summary>
        public void Completed()
        {
            if (eventTrigger != null)
            {
                eventTrigger.Set();
            }
            this.completed = true;
        }

        public bool Wait(int millisecondsTimeout)
        {
            if (completed) return true;
            // The event is cleared by Reset, not here: a Completed landing between the check
            // above and a clear here would be lost.
            return this.eventTrigger.WaitOne(millisecondsTimeout, false);
        }

        public bool Wait()
        {
            if (completed) return true;
            // -1 means wait with no timeout.
            return this.eventTrigger.WaitOne(-1, false);
        }

        /// <summary>
        /// Clears the flag and any signal still pending from an earlier Completed or Stop.
        /// </summary>
        public void Reset()
        {
            this.completed = false;
            this.eventTrigger.Reset();
        }

        /// <summary>
        /// Wakes a waiter without marking completion, so Wait returns true while completed stays
        /// false.
        /// </summary>
        protected void Stop()
        {
            if (eventTrigger != null)
            {
                this.eventTrigger.Set();
            }
        }

        private class DelegateWaitTest
        {
            static void Main(string[] args)
            {
                Console.WriteLine("Test Started");
                DelegateWait waiter = new DelegateWait();
                waiter.Completed();
                waiter.Wait(5000);
                Console.WriteLine("Done");
                Console.ReadLine();
            }
        }
    }

    public class DelegateWait<TReturn> : DelegateWait
    {
        public TReturn ReturnValue { get; set; }

        public void Completed(TReturn returnValue)
        {
            this.ReturnValue = returnValue;
            Completed();
        }
    }
}
