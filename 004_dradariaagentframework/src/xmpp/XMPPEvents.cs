using System;
using System.Threading;
using System.Xml;

namespace dradaria.agent.framework.xmpp
{
    /// <summary>
    /// Inbound dispatcher of the XMPP channel. OnMessage takes each reply of the connection
    /// manager: every message in it from ncentral carries a Base64 body with its message id and
    /// sequence number. The sequence number is acknowledged, then the id goes to its handler: the
    /// file retrieval and code drop on a thread of their own (they take minutes), the shutdown to
    /// HttpBindClient's quit path, the others to the events below. Subscribers attach before the
    /// channel starts.
    /// </summary>
    public class XMPPEvents : IXMPPEvents
    {
        public delegate void ReactiveManagementXMPPHandler(string xmppMsg);
        public delegate void RefreshPatchApprovalsHandler(string xmppMsg);
        public delegate void XMPPCheckConfigMessageReceivedEventHandler(string xmppMsg);
        public delegate void XmppErrorHandler();
        public delegate void XmppShutdownHandler(string reason);
        public delegate void XmppSuccessHandler();
        public delegate void XmppUpdateHandler(string xmppMsg);
        public delegate void AVDefenderHandler(string xmppMsg);
        public delegate void AsyncSubmissionCompletedHandler(string xmppMsg);

        public event NewSessionIdReceivedOverXMPPEventHandler NewSessionIdReceived;
        public event ReactiveManagementXMPPHandler reactiveXmppUpdate;
        public event RefreshPatchApprovalsHandler RefreshPatchApprovals;
        public event XMPPCheckConfigMessageReceivedEventHandler XMPPCheckConfigMessageReceived;
        public event XmppErrorHandler XmppError;
        public event XmppShutdownHandler XmppShutdown;
        public event XmppSuccessHandler XmppSuccess;
        public event XmppUpdateHandler XmppUpdate;
        public event AVDefenderHandler ResetInstallCounters;
        public event AsyncSubmissionCompletedHandler AsyncSubmissionCompleted;

        private AgentLog Logger;
        private XMPPHelper helper;

        public XMPPEvents(AgentLog logger)
        {
            Logger = logger;
            helper = new XMPPHelper(logger);
        }

        public void OnMessage(string xmppMessageXml)
        {
            string validation = helper.ValidateXMPPResponse(xmppMessageXml);
            if (validation != "Success")
            {
                if (Logger.IsWarnEnabled)
                    Logger.WarnFormat("OnMessage: {0}: {1}", validation, xmppMessageXml);
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xmppMessageXml);
            foreach (XmlElement presence in doc.SelectNodes("//*[local-name()='presence']"))
            {
                if (presence.GetAttribute("type") == "subscribe")
                    HttpBindClient.Instance.Send(XmppMessageType.Subscribe);
            }
            foreach (XmlNode body in doc.SelectNodes("//*[local-name()='message']/*[local-name()='body']"))
            {
                try
                {
                    Dispatch(helper.base64Decode(body.InnerText));
                }
                catch (Exception e)
                {
                    if (Logger.IsErrorEnabled)
                        Logger.ErrorFormat("OnMessage: message not handled: {0}", e);
                }
            }
        }

        private void Dispatch(string message)
        {
            XmlDocument doc = helper.GetXMLDoc(message);
            XmlNode sequence = doc.SelectSingleNode("//sequencenumber");
            if (sequence != null)
                HttpBindClient.Instance.Send(XmppMessageType.Ack, helper.AckMessage(sequence.InnerText, HttpBindClient.Instance.XMPPUserName));
            XmlNode id = doc.SelectSingleNode("//messageid");
            int messageId = id == null ? -1 : int.Parse(id.InnerText);
            if (Logger.IsInfoEnabled)
                Logger.InfoFormat("OnMessage: message id {0}", messageId);

            switch (messageId)
            {
                case XMPPHelper.ApplianceCfgMessageID:
                    if (XMPPCheckConfigMessageReceived != null)
                        XMPPCheckConfigMessageReceived(message);
                    break;
                case XMPPHelper.ShutdownMessageID:
                    HttpBindClient.Instance.QuitMessageReceived(XmppQuitType.XmppMessage, message);
                    return;
                case XMPPHelper.SessionIDMessageID:
                    if (NewSessionIdReceived != null)
                        NewSessionIdReceived(int.Parse(Parameter(doc, "applianceid")), int.Parse(Parameter(doc, "sessionid")));
                    break;
                case XMPPHelper.FileRetrievalMessageID:
                    ThreadPool.QueueUserWorkItem(new WaitCallback(FileSubmit.ProcessFileRetrieval), message);
                    break;
                case XMPPHelper.RefreshPatchApprovalsMessageID:
                    if (RefreshPatchApprovals != null)
                        RefreshPatchApprovals(message);
                    break;
                case XMPPHelper.CodeDropMessageID:
                    ThreadPool.QueueUserWorkItem(new WaitCallback(CodeDrop.ProcessCodeDrop), message);
                    break;
                case XMPPHelper.ResetInstallCountersMessageID:
                    if (ResetInstallCounters != null)
                        ResetInstallCounters(message);
                    break;
                case XMPPHelper.AsyncResponseMessageID:
                    if (AsyncSubmissionCompleted != null)
                        AsyncSubmissionCompleted(message);
                    break;
                default:
                    // A remote execution task (2) is an update of what the agent gets from the server.
                    if (helper.IsApplianceOrRemoteTask(message) && XmppUpdate != null)
                        XmppUpdate(message);
                    else if (Logger.IsWarnEnabled)
                        Logger.WarnFormat("OnMessage: no handler for message id {0}", messageId);
                    break;
            }
        }

        /// <summary>
        /// The value of the message's parameter of that name, as FileSubmit and CodeDrop read theirs.
        /// </summary>
        private static string Parameter(XmlDocument doc, string name)
        {
            return doc.SelectSingleNode("//parameters/parameter[name='" + name + "']/value").InnerText;
        }

        public void OnError()
        {
            if (XmppError != null)
                XmppError();
        }

        public void OnSucess()
        {
            if (XmppSuccess != null)
                XmppSuccess();
        }

        public void OnShutdown(string reason)
        {
            if (XmppShutdown != null)
                XmppShutdown(reason);
        }
    }
}
