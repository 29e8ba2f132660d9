/*
 * Internal enum of quit kinds. Unknown is zero, so it is the default value.
 */
namespace dradaria.agent.framework.xmpp
{
    internal enum XmppQuitType
    {
        Unknown,
        XmppMessage,
        ClientStop,
        URLChange,
        UnManaged
    }
}
