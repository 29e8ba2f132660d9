/*
 * Runs the Elapsed handlers repeatedly on a worker thread registered with CriticalThreads,
 * sleeping Interval milliseconds between passes. Control methods signal the loop through the
 * shared skipNextIteration flag and by interrupting its sleep. RunNow wakes the thread so handlers
 * run at once, while ResetInterval, enabling and changing Interval set the flag so the woken pass
 * is skipped and a full interval begins. Close aborts the thread.
 */
using System;
using System.Threading;

using dradaria.agent.framework.rpc;

namespace dradaria.agent.framework.util
{
	public class TimerReplacement : IDisposable
	{
		/// <summary>
		/// Handlers are combined and removed under a lock on this instance; the loop invokes the
		/// combined delegate.
		/// </summary>
		public event IntervalElapsedEventHandler Elapsed { add { lock (this) { elapsedHandlers =  (IntervalElapsedEventHandler)System.Delegate.Combine(elapsedHandlers, value);} } remove { lock(this) { elapsedHandlers = (IntervalElapsedEventHandler)Delegate.Remove(elapsedHandlers, value); } } }

		int interval = -1;
		public int Interval 
		{
			get {return interval; }
			set 
			{
				if (value != interval)
				{
					// Timeout.Infinite is -1, so the negative check already covers it; zero is
					// allowed and makes the loop sleep 0 ms between passes.
					if (value < 0 ||
						value == System.Threading.Timeout.Infinite)
						throw new System.ApplicationException("Negative or infinite values are not allowed");

					interval = value;
					if (workerThread != null)
					{
						// E.g. an interval of 5000 ms gives a ping maximum of 3,605,000 ms, the
						// same formula the constructor uses.
						workerThread.PingMaxIntervalMilliseconds = value + 3600000;

						// Skip is set only if Interrupt reports success, so the woken thread waits
						// out the new interval instead of firing handlers.
						if (workerThread.Interrupt())
							skipNextIteration = true;
					}
				}
			}
		}

		bool enabled = false;
		public bool Enabled 
		{ 
			get { return enabled; } 
			set 
			{	
				enabled = value;

				if (enabled)
				{
					// skip the next iteration since maybe just done a run now so the interval timer should start at 0 now
					skipNextIteration = true;
					workerThread.StartWatching();
				}
			}
		}

		bool autoReset = false;
		public bool AutoReset 
		{ 
			get { return autoReset; } 
			set
			{
				autoReset = value;
			} 
		}

		IAgentLog logger = null;
		IThreadInfo workerThread = null;
		bool skipNextIteration = false;
		IntervalElapsedEventHandler elapsedHandlers = null;

		public TimerReplacement(string threadName, IAgentLog logger, int intervalMilliseconds)
		{
			// Runs while workerThread is still null, so the setter only validates and stores the
			// value here.
			Interval = intervalMilliseconds;

            int pingmax = intervalMilliseconds + 3600000;
			
			this.logger = logger;
			workerThread = CriticalThreads.Instance.AddThread(new ParameterizedThreadStart(ThreadMethod), threadName, pingmax);
		}

		~TimerReplacement()
		{
			Dispose();
		}

		public void Dispose()
		{
			if (workerThread != null)
				Close();
		}

		public void Close()
		{
			try
			{
				// Abort errors are swallowed and workerThread is nulled in finally, so a second
				// Close or Dispose, including the finalizer's, does nothing.
				if (workerThread != null)
					workerThread.Abort();
			}
			catch (Exception ) {}
			finally{ workerThread = null; }
		}

		public void RunNow()
		{
			try
			{
				if (logger != null && logger.IsInfoEnabled)
					logger.Info("RunNow - begin");
				// No skip flag is set, so the sleep ends early and the next pass pings and runs
				// handlers at once.
				workerThread.Interrupt();
			}
			finally
			{
				if (logger != null && logger.IsInfoEnabled)
					logger.Info("RunNow - end");
			}
		}

		public void ResetInterval()
		{
			try
			{
				if (logger != null && logger.IsInfoEnabled)
					logger.Info("ResetInterval - begin");

				// skip the next iteration since this is a reset interval call
				skipNextIteration = true;			
				workerThread.Interrupt();
			}
			finally
			{
				if (logger != null && logger.IsInfoEnabled)
					logger.Info("ResetInterval - end");
			}
		}

		void ThreadMethod(Object obj)
		{
			// A ping is sent only when the start argument is a CriticalThreads.PingDelegate.
			CriticalThreads.PingDelegate pd = null;
			
			if (obj is CriticalThreads.PingDelegate)
				pd = (CriticalThreads.PingDelegate)obj;
			
			try
			{		
				while (true)
				{
					try
					{
						// A skipped pass also skips the ping, and clearing the flag means only one
						// pass is lost.
						if (!skipNextIteration)
						{
							if (pd != null)
								pd();

							if (enabled && elapsedHandlers != null)
								elapsedHandlers();
						}
						else
							skipNextIteration = false;
					}
					catch (Exception e)
					{
                        if (StatusMachine.Instance.Status != AgentStatus.Stop)
						    if (logger != null && logger.IsErrorEnabled)
							    logger.Error("TimerReplacement Exception:", e);
					}

					// The interval is waited out after a failing handler too, so the loop cannot
					// spin. An interrupt only cuts the sleep short. Any other exception from
					// sleeping waits one second.
					try
					{
						Thread.Sleep(interval);
					}
					catch (ThreadInterruptedException ) {}
					catch (Exception ) 
					{
						Thread.Sleep(1000);
					}
				}
			}
			finally
			{
                // Reached only when an exception escapes the endless loop, such as the abort from
                // Close.
                if (logger != null && logger.IsErrorEnabled)
					logger.Error("TimerReplacement ThreadMethod() is terminating");
			}
		}

		/// <summary>
		/// Console harness: a 5000 ms timer whose handler logs the time until Enter is pressed.
		/// </summary>
		class TimerReplacementTest
		{
			static AgentConsoleLogger logger = new AgentConsoleLogger(new AgentConsoleILogImplementation());

			static TimerReplacement tr;
			static void Main(string[] args)
			{	
				CriticalThreads.Instance.Start();
				tr = new TimerReplacement("Test Thread", logger, 5000);
				
				tr.Elapsed += new IntervalElapsedEventHandler(tr_Elapsed);

				tr.Enabled = true;

				Console.WriteLine("just set Enabled to true at " + DateTime.Now.ToString("s"));

				Console.WriteLine("Done");
				Console.ReadLine();
			}

			static void tr_Elapsed()
			{
				logger.Debug("Elapsed begin");
				logger.Debug(DateTime.Now.Second );

				logger.Debug("Elapsed end");
			}
		}

		/// <summary>
		/// Console harness for ResetInterval: pressing Enter restarts the 5000 ms wait, so the next
		/// Elapsed line prints about five seconds after the reset.
		/// </summary>
		class TestResetInterval
		{
			static AgentConsoleLogger logger = new AgentConsoleLogger(new AgentConsoleILogImplementation());

			static TimerReplacement tr;
			static void Main(string[] args)
			{	
				CriticalThreads.Instance.Start();
				tr = new TimerReplacement("Test Thread", logger, 5000);
				
				tr.Elapsed += new IntervalElapsedEventHandler(tr_Elapsed);

				tr.Enabled = true;

				Console.WriteLine("Press enter to restart the interval");
				Console.ReadLine();
				Console.WriteLine("Interval reset at " + DateTime.Now.ToString("s") + " " + DateTime.Now.Millisecond.ToString());
				tr.ResetInterval();

				Console.WriteLine("Done");
				Console.ReadLine();
			}

			static void tr_Elapsed()
			{
				Console.WriteLine("Elapsed " + DateTime.Now.ToString("s") + " " + DateTime.Now.Millisecond.ToString());
			}
		}
	}
}
