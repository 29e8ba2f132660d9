/*
 * Keeps agent settings in one shared instance whose attributed fields are handled by the inherited
 * ConfigurationFile code, with the file name and folder given in the class attribute. The static
 * field builds the instance, and the private constructor calls Load after the field defaults are
 * set. The two properties wrap private fields: one turns the stored text into a Guid, and the
 * other keeps the heartbeat at 30 or more.
 */
#pragma warning disable CS1591
using System;
using dradaria.agent.framework.Configuration;

namespace dradaria.agent.framework
{
    [ConfigurationFile("AMTSupportConfig.xml", "../config")]
    public class AMTSupportConfig : ConfigurationFile
    {
        public static AMTSupportConfig Instance { get { return instance; } }

        [ConfigurationItem] private String GUID = "1CCBC65E-50BF-11DC-95E4-59B256D89593";
        [ConfigurationItem] private ushort HeartbeatTime = 60;
        [ConfigurationItem] public ushort AgentStartupTime = 240;
        [ConfigurationItem] public string EnterpriseName = "Branovik Technologies Inc.";
        [ConfigurationItem] public string VendorName = "Branovik Technologies Inc.";
        [ConfigurationItem] public string AppName = "Windows Agent";
        [ConfigurationItem] public bool SaveTo3PDS = true;
        [ConfigurationItem] public ushort MaxSoapRetries = 6;

        private AMTSupportConfig()
        {
            this.Load();
        }

        public Guid AgentID
        {
            // new Guid throws FormatException if the stored text is not a valid Guid string.
            get { return new Guid(GUID); }
            set { GUID = value.ToString(); }
        }

        public ushort AgentHeartbeatTime 
        { 
            get 
            { 
                return HeartbeatTime; 
            } 
            set 
            {
                // Any value of 30 or less, 0 included, is stored as 30. For example, 45 is kept as
                // 45 and 10 becomes 30.
                if (value > 30)
                {
                    HeartbeatTime = value;
                }
                else
                {
                    HeartbeatTime = 30;
                }
            } 
        }

        private static readonly AMTSupportConfig instance = new AMTSupportConfig();
    }
}
