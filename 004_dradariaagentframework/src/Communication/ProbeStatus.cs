namespace dradaria.agent.framework.Communication
{
    /// <summary>
    /// One probe's result in a ranking pass (AbstractDownloader.PrioritizeProbes): its host, whether
    /// it answered the test, how long the test took and its configured priority.
    /// </summary>
    public class ProbeStatus<THost, TValid, TElapsed, TPriority>
    {
        public THost Host { get; private set; }
        public TValid Isvalid { get; private set; }
        public TElapsed ElapsedTime { get; private set; }
        public TPriority Priority { get; private set; }

        public ProbeStatus(THost host, TValid isValid, TElapsed elapsedTime, TPriority priority)
        {
            Host = host;
            Isvalid = isValid;
            ElapsedTime = elapsedTime;
            Priority = priority;
        }
    }
}
