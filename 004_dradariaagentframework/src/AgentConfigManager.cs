using System.Collections.Generic;
using System.Xml;
using dradaria.agent.framework.xmpp;
using log4net;

namespace dradaria.agent.framework
{
    /// <summary>
    /// Settings the server pushes to the agent. A part registers the key of a setting it follows.
    /// The server's ApplianceCfg message on the XMPP channel (id 1) carries settings as its
    /// parameters (name: the key, value: the setting), and each one registered is handed to its
    /// callbacks with the value it had before (null the first time).
    /// </summary>
    public static class AgentConfigManager
    {
        public delegate void ConfigItemReceived(string key, string value, string oldValue);

        private static readonly AgentLog Logger = new AgentLog(LogManager.GetLogger(typeof(AgentConfigManager)));
        private static readonly Dictionary<string, ConfigItemReceived> callbacks = new Dictionary<string, ConfigItemReceived>();
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        static AgentConfigManager()
        {
            HttpBindClient.Instance.GetXMPPEventHandler().XMPPCheckConfigMessageReceived += OnApplianceCfgMessage;
        }

        public static void RegisterConfigItem(string key, ConfigItemReceived callback)
        {
            lock (callbacks)
            {
                ConfigItemReceived registered;
                callbacks.TryGetValue(key, out registered);
                callbacks[key] = registered + callback;
            }
        }

        private static void OnApplianceCfgMessage(string xmppMsg)
        {
            foreach (XmlNode parameter in new XMPPHelper().GetXMLDoc(xmppMsg).SelectNodes("//parameters/parameter[name]"))
            {
                string key = parameter["name"].InnerText;
                string value = parameter["value"] == null ? null : parameter["value"].InnerText;
                ConfigItemReceived callback;
                string oldValue;
                lock (callbacks)
                {
                    if (!callbacks.TryGetValue(key, out callback))
                        continue;
                    values.TryGetValue(key, out oldValue);
                    values[key] = value;
                }
                if (Logger.IsInfoEnabled)
                    Logger.InfoFormat("Setting \"{0}\" pushed: {1} (was {2})", key, value, oldValue);
                callback(key, value, oldValue);
            }
        }
    }
}
