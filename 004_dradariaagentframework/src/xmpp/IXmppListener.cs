namespace dradaria.agent.framework.xmpp
{
    /// <summary>
    /// Callback contract for code that reacts to XMPP messages, errors, shutdown and success.
    /// </summary>
    public interface IXmppListener
    {
        void onXmppUpdate(string strXMPPMsg);
        void onXmppError();
        void onXmppShutdown(string strXMPP);
        void onXmppSuccess();
    }
}
