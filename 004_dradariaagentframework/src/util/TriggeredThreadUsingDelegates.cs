using System;
using System.Collections;
using System.Threading;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// A named worker thread with a queue: each queued item is handed to ExecuteTask on that
    /// thread, one at a time in queue order. An item beyond MaxQueueSize is dropped.
    /// </summary>
    public class TriggeredThreadUsingDelegates
    {
        public event ExecuteTaskDelegate ExecuteTask;

        private AgentLog logger;
        public AgentLog Logger
        {
            get { return logger; }
            set { logger = value; }
        }

        private int maxQueueSize = int.MaxValue;
        public int MaxQueueSize
        {
            get { return maxQueueSize; }
            set { maxQueueSize = value; }
        }

        private Queue queue = new Queue();
        private Thread thread;
        private bool stop = false;

        public TriggeredThreadUsingDelegates(string name)
        {
            thread = new Thread(new ThreadStart(Run));
            thread.Name = name;
            thread.IsBackground = true;
        }

        public void Start()
        {
            thread.Start();
        }

        /// <summary>
        /// The thread ends after the item in hand; items still queued are not run.
        /// </summary>
        public void Stop()
        {
            lock (queue)
            {
                stop = true;
                Monitor.Pulse(queue);
            }
        }

        public void Enqueue(object item)
        {
            lock (queue)
            {
                if (queue.Count >= maxQueueSize)
                {
                    if (logger != null && logger.IsDebugEnabled)
                        logger.DebugFormat("{0}: queue full ({1}), item dropped", thread.Name, maxQueueSize);
                    return;
                }
                queue.Enqueue(item);
                Monitor.Pulse(queue);
            }
        }

        private void Run()
        {
            while (true)
            {
                object item;
                lock (queue)
                {
                    while (!stop && queue.Count == 0)
                        Monitor.Wait(queue);
                    if (stop)
                        break;
                    item = queue.Dequeue();
                }
                try
                {
                    ExecuteTaskDelegate task = ExecuteTask;
                    if (task != null)
                        task(item);
                }
                catch (Exception e)
                {
                    if (logger != null && logger.IsErrorEnabled)
                        logger.Error(thread.Name + ": ExecuteTask failed", e);
                }
            }
            if (logger != null && logger.IsInfoEnabled)
                logger.Info(thread.Name + ": stopped");
        }
    }
}
