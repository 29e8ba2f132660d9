using dradaria.agent.framework.Communication.APC;

namespace dradaria.agent.framework.Communication
{
    /// <summary>
    /// What a download carries between its attempts: the probe it is being tried on. A new payload
    /// has none, so AbstractDownloader starts from the ranked current probe.
    /// </summary>
    public class WorkPayload
    {
        public ProbeRepositoryEndpoint Endpoint;

        public WorkPayload()
        {
        }
    }
}
