/*
 * Interface that bundles a random delay within a range, a sleep call and an AgentStatus lookup.
 */
using dradaria.agent.framework.rpc;

namespace dradaria.agent.framework.xmpp
{
    public interface IXMPPRetryDelayHelper
    {
        int GetRandomDelay(int startSeconds, int finishSeconds, int millisecondsMultiplier);
        void Sleep(int milliseconds);
        AgentStatus GetAgentStatus();
    }
}
