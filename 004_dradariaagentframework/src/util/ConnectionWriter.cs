using System;
using System.Globalization;
using System.Xml;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Writes the live server endpoint and appliance identity, with the time of writing, to the
    /// ProgramData backup that ConnectionReader reads.
    /// </summary>
    public class ConnectionWriter
    {
        public const string ROOT = "ConnectionString";
        public const string SERVER_IP = "ServerIP";
        public const string PROTOCOL = "Protocol";
        public const string PORT = "Port";
        public const string PROXY = "Proxy";
        public const string APPLIANCE_ID = "ApplianceID";
        public const string APPLIANCE_VERSION = "ApplianceVersion";
        public const string UPDATE_TIME = "UpdateTime";
        public const string DEPLOY_TYPE = "DeployType";

        public void Write()
        {
            ServerConfig server = ServerConfig.InstanceNoLoad();
            ApplianceConfig appliance = ApplianceConfig.InstanceNoLoad();
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(ROOT);
            doc.AppendChild(root);
            Add(root, SERVER_IP, server.ServerIP);
            Add(root, PROTOCOL, server.Protocol);
            Add(root, PORT, server.Port.ToString(CultureInfo.InvariantCulture));
            Add(root, PROXY, server.Proxy);
            Add(root, APPLIANCE_ID, appliance.ApplianceID.ToString(CultureInfo.InvariantCulture));
            Add(root, APPLIANCE_VERSION, appliance.ApplianceVersion);
            Add(root, UPDATE_TIME, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
            Add(root, DEPLOY_TYPE, appliance.DeployType.ToString());
            doc.Save(RecoverConfigFile.GetConnectionStringFile());
        }

        private static void Add(XmlElement root, string name, string value)
        {
            root.AppendChild(root.OwnerDocument.CreateElement(name)).InnerText = value;
        }
    }
}
