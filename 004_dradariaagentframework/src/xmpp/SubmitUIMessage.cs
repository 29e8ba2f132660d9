/*
 * Delegate type for a callback that receives a single message string.
 */
namespace dradaria.agent.framework.xmpp
{
    public delegate void SubmitUIMessage(string message);
}
