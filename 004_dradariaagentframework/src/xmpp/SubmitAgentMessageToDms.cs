namespace dradaria.agent.framework.xmpp
{
    /// <summary>
    /// Delegate that takes the message text as a single string.
    /// </summary>
    public delegate void SubmitAgentMessageToDms(string message);
}
