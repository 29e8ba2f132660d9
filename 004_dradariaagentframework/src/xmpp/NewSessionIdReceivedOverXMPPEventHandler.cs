namespace dradaria.agent.framework.xmpp

{
    /// <summary>
    /// Carries the appliance and session ids as plain ints.
    /// </summary>
    public delegate void NewSessionIdReceivedOverXMPPEventHandler(int applianceID, int sessionID);
}
