using System;
using System.Collections.Generic;
using System.Threading;
using log4net;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Watchdog of the agent's critical threads. A thread is registered under a unique name with
    /// the longest time it may go without a ping; a parameterized thread gets a PingDelegate for
    /// itself as its start argument, and any thread can ping by name. Threads registered before
    /// Start() start with it, later ones at once. A watched thread that goes longer than its
    /// interval without a ping is reported as hung in the log.
    /// </summary>
    public class CriticalThreads
    {
        public delegate void PingDelegate();

        private const int DefaultPingMaxIntervalMilliseconds = 3600000;
        private const int MonitorIntervalMilliseconds = 1000;

        private static AgentLog Logger = new AgentLog(LogManager.GetLogger(typeof(CriticalThreads)));
        private static readonly CriticalThreads instance = new CriticalThreads();

        private Dictionary<string, ThreadInfo> threads = new Dictionary<string, ThreadInfo>();
        private bool started = false;

        private CriticalThreads()
        {
        }

        public static CriticalThreads Instance
        {
            get { return instance; }
        }

        public IThreadInfo AddThread(ParameterizedThreadStart start, string name, int pingMaxIntervalMilliseconds)
        {
            return Add(new ThreadInfo(this, new Thread(start), name, pingMaxIntervalMilliseconds, true));
        }

        public IThreadInfo AddThread(ThreadStart start, string name)
        {
            return Add(new ThreadInfo(this, new Thread(start), name, DefaultPingMaxIntervalMilliseconds, false));
        }

        private IThreadInfo Add(ThreadInfo info)
        {
            lock (threads)
            {
                if (threads.ContainsKey(info.Name))
                    throw new ArgumentException("The thread name " + info.Name + " is already used");
                threads.Add(info.Name, info);
                if (started)
                    info.StartThread();
            }
            return info;
        }

        private void Remove(ThreadInfo info)
        {
            lock (threads)
            {
                ThreadInfo registered;
                if (threads.TryGetValue(info.Name, out registered) && registered == info)
                    threads.Remove(info.Name);
            }
        }

        /// <summary>
        /// Starts the registered threads and the monitor; a second call does nothing.
        /// </summary>
        public void Start()
        {
            lock (threads)
            {
                if (started)
                    return;
                started = true;
                foreach (ThreadInfo info in threads.Values)
                    info.StartThread();
            }
            Thread monitor = new Thread(new ThreadStart(WatchThreads));
            monitor.Name = "CriticalThreads";
            monitor.IsBackground = true;
            monitor.Start();
        }

        /// <summary>
        /// A name that is not registered is ignored.
        /// </summary>
        public void Ping(string name)
        {
            ThreadInfo info = null;
            lock (threads)
            {
                if (name != null)
                    threads.TryGetValue(name, out info);
            }
            if (info != null)
                info.Ping();
        }

        private void WatchThreads()
        {
            while (true)
            {
                Thread.Sleep(MonitorIntervalMilliseconds);
                lock (threads)
                {
                    foreach (ThreadInfo info in threads.Values)
                        info.Check();
                }
            }
        }

        private class ThreadInfo : IThreadInfo
        {
            private CriticalThreads owner;
            private Thread thread;
            private string name;
            private bool parameterized;
            private bool threadStarted = false;
            private bool watching = false;
            private bool reported = false;
            private long lastPingTicks;
            private int pingMaxIntervalMilliseconds;

            public ThreadInfo(CriticalThreads owner, Thread thread, string name, int pingMaxIntervalMilliseconds, bool parameterized)
            {
                this.owner = owner;
                this.thread = thread;
                this.name = name;
                this.pingMaxIntervalMilliseconds = pingMaxIntervalMilliseconds;
                this.parameterized = parameterized;
                thread.Name = name;
                thread.IsBackground = true;
            }

            public string Name
            {
                get { return name; }
            }

            public int PingMaxIntervalMilliseconds
            {
                get { return pingMaxIntervalMilliseconds; }
                set { pingMaxIntervalMilliseconds = value; }
            }

            public void StartThread()
            {
                lock (this)
                {
                    if (threadStarted)
                        return;
                    threadStarted = true;
                }
                Ping();
                if (parameterized)
                    thread.Start(new PingDelegate(Ping));
                else
                    thread.Start();
            }

            /// <summary>
            /// Unregisters the thread, so its name can be used again, and aborts it.
            /// </summary>
            public void Abort()
            {
                watching = false;
                owner.Remove(this);
                if (threadStarted)
                    thread.Abort();
            }

            /// <summary>
            /// Wakes the thread from a sleep or wait; false when it is not running.
            /// </summary>
            public bool Interrupt()
            {
                if (!threadStarted || !thread.IsAlive)
                    return false;
                thread.Interrupt();
                return true;
            }

            public void StartWatching()
            {
                Ping();
                watching = true;
            }

            public void StopWatching()
            {
                watching = false;
            }

            public void Ping()
            {
                Interlocked.Exchange(ref lastPingTicks, DateTime.UtcNow.Ticks);
                reported = false;
            }

            public void Check()
            {
                if (!watching || reported)
                    return;
                long sincePing = (DateTime.UtcNow.Ticks - Interlocked.Read(ref lastPingTicks)) / TimeSpan.TicksPerMillisecond;
                if (sincePing > pingMaxIntervalMilliseconds)
                {
                    reported = true;
                    if (Logger.IsErrorEnabled)
                        Logger.ErrorFormat("Critical thread {0} is hung: no ping for {1} ms (at most {2} ms allowed)", name, sincePing, pingMaxIntervalMilliseconds);
                }
            }
        }
    }
}
