/*
 * Declares ten events for subscribers, plus four callbacks that take raw message XML, an error, a
 * success and a shutdown reason. Which events each callback raises is left to the implementer.
 */
namespace dradaria.agent.framework.xmpp
{
    public interface IXMPPEvents
    {
        event NewSessionIdReceivedOverXMPPEventHandler NewSessionIdReceived;
        event XMPPEvents.ReactiveManagementXMPPHandler reactiveXmppUpdate;
        event XMPPEvents.RefreshPatchApprovalsHandler RefreshPatchApprovals;
        event XMPPEvents.XMPPCheckConfigMessageReceivedEventHandler XMPPCheckConfigMessageReceived;
        event XMPPEvents.XmppErrorHandler XmppError;
        event XMPPEvents.XmppShutdownHandler XmppShutdown;
        event XMPPEvents.XmppSuccessHandler XmppSuccess;
        event XMPPEvents.XmppUpdateHandler XmppUpdate;
        event XMPPEvents.AVDefenderHandler ResetInstallCounters; 
        event XMPPEvents.AsyncSubmissionCompletedHandler AsyncSubmissionCompleted;

        /// <summary>
        /// Takes the whole message as an XML string, not as a parsed XMPPMessage.
        /// </summary>
        void OnMessage(string xmppMessageXml);
        void OnError();
        void OnSucess();
        void OnShutdown(string reason);
    }
}
