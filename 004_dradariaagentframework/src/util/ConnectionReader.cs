using System;
using System.IO;
using System.Xml;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Reads the backup of the server endpoint and the appliance identity that ConnectionWriter
    /// keeps in ProgramData (ConnectionString_Agent.xml or ConnectionString_Probe.xml).
    /// </summary>
    public class ConnectionReader
    {
        public string ServerIP;
        public string Protocol;
        public string Port;
        public string Proxy;
        public string ApplianceID;
        public string ApplianceVersion;
        public string UpdateTime;
        public string DeployType;

        /// <summary>
        /// False when there is no backup, or, with validate, when it lacks the endpoint, the
        /// version or the update time. A file that is not XML throws.
        /// </summary>
        public bool Read(bool validate)
        {
            string file = RecoverConfigFile.GetConnectionStringFile();
            if (!File.Exists(file))
            {
                return false;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlElement root = doc.DocumentElement;
            ServerIP = Text(root, ConnectionWriter.SERVER_IP);
            Protocol = Text(root, ConnectionWriter.PROTOCOL);
            Port = Text(root, ConnectionWriter.PORT);
            Proxy = Text(root, ConnectionWriter.PROXY);
            ApplianceID = Text(root, ConnectionWriter.APPLIANCE_ID);
            ApplianceVersion = Text(root, ConnectionWriter.APPLIANCE_VERSION);
            UpdateTime = Text(root, ConnectionWriter.UPDATE_TIME);
            DeployType = Text(root, ConnectionWriter.DEPLOY_TYPE);
            return !validate || !(String.IsNullOrEmpty(ServerIP) || String.IsNullOrEmpty(ApplianceVersion) || String.IsNullOrEmpty(UpdateTime));
        }

        private static string Text(XmlElement root, string name)
        {
            XmlElement element = root[name];
            return element == null ? null : element.InnerText;
        }
    }
}
