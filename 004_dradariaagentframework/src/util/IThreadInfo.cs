/*
 * Controls one named thread: start, interrupt or abort it, and watch it with a maximum ping
 * interval in milliseconds.
 */
namespace dradaria.agent.framework.util
{
    using System;

    public interface IThreadInfo
    {
        void Abort();
        Boolean Interrupt();
        string Name { get; }
        void StartThread();

        void StartWatching();
		void StopWatching();
		
		int PingMaxIntervalMilliseconds
		{
			get;
			set;
		}
	}

	public delegate void IntervalElapsedEventHandler();
}
