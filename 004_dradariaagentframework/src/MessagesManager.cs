/*
 * Process-wide singleton, built eagerly by its static field, that turns a finished
 * SoapMessageMonitor into an AgentSoapMessage, saves it to disk and counts saved messages so that
 * the settings' cleanup runs on every 20th one. It also owns the MessageMonitorSettings whose
 * SaveFolder AgentSoapMessage uses to name its files, so the singleton must exist before any
 * message is built.
 */
using System;
using System.Reflection;

namespace dradaria.agent.framework
{

    internal class MessagesManager
    {
        static private MessagesManager _Instance = new MessagesManager();
        ///////////////////////////////////////////////////////////////////////
        public static MessagesManager Instance
        {
            get
            {
                return _Instance;
            }
        }

        Assembly _EntryAssembly = null;
        ///////////////////////////////////////////////////////////////////////
        private MessagesManager()
        {
            _Settings = new MessageMonitorSettings();
            _EntryAssembly = Assembly.GetEntryAssembly();
        }

        ///////////////////////////////////////////////////////////////////////
        public void AddMessage(SoapMessageMonitor msg)
        {
            // Save runs before the counter increments, so a Save that throws is not counted.
            // DivRem gives remainder 0 at counts 20, 40, 60 and so on, and each of those calls
            // CleanupOldMessages.
            AgentSoapMessage agentMsg = new AgentSoapMessage(
                                                msg.MessageMethodInfo.InParameters,
                                                msg.MessageMethodInfo.OutParameters,
                                                msg.InParamsValues,
                                                msg.OutParamsValues,
                                                msg.MessageMethodInfo.IsVoid,
                                                msg.ReturnValue,
                                                msg.MessageMethodInfo.Name);
            agentMsg.Save();

            _NrMessages++;
            int remainder;
            Math.DivRem(_NrMessages, 20, out remainder);
            if (remainder == 0)
            {
                _Settings.CleanupOldMessages();
            }
        }

        MessageMonitorSettings _Settings = null;
        public MessageMonitorSettings Settings
        {
            get { return _Settings; }
        }


        public string SerializingAssemblyPath
        {
            get { return _EntryAssembly.Location; }
        }

        private int _NrMessages = 0;
    }
}
