/*
 * Contract for a client that starts, sends XMPPMessage objects, receives strings and stops.
 */
namespace dradaria.agent.framework.xmpp
{
    interface IHttpBindClient
    {
        void Start();
        void SendMessage(XMPPMessage msg);
        void Stop();
        void OnReceive(string msg);
        IXMPPEvents GetXMPPEventHandler();
    }
}
