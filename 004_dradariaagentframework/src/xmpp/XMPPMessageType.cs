/*
 * Internal enum of four message kinds. DeepPing is zero, the default value.
 */
namespace dradaria.agent.framework.xmpp
{
   internal enum XmppMessageType
    {
        DeepPing,
        Ping,
        Subscribe,
        Ack
    }
}
