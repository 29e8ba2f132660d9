/*
 * Plain data holders for SNMP discovery settings. SnmpProperties carries the version 1/2 fields
 * plus a nested SNMPV3Properties, and SnmpDiscoveryConfig names a profile with separate v3 and
 * v1/v2 sections. The numeric defaults are port 161, timeout 500 and retry 3 in every class. No
 * class here validates or links its fields.
 */
namespace dradaria.agent.framework.AssetDiscovery
{

    public class SnmpProperties
    {
        public string SNMPCommunity = "public";
        public string SNMPVersion = "1";
        public int SNMPPort = 161;
        public int SNMPTimeout = 500;
        public int SNMPRetry = 3;
        public bool isSnmpEnabled = false;
        public bool validProperties = false;
        /// <summary>
        /// Created with the object, so v3 is never null on a new SnmpProperties.
        /// </summary>
        public SNMPV3Properties v3 = new SNMPV3Properties();
    }
    public class SNMPV3Properties
    {
        public string snmpV3UserName;
        public string snmpContextName;
        public string snmpV3AuthType;
        public string snmpV3AuthPassword;
        public string snmpV3EncryptionType;
        public string snmpV3EncryptionPassword;
        public uint snmpV3Timeout = 500;
        public uint snmpV3Retry = 3;
        public uint snmpV3Port = 161;
    }

    public class SnmpV1V2Properties
    {
        public string SNMPCommunity = "public";
        public string SNMPVersion = "1";
        public int SNMPPort = 161;
        public int SNMPTimeout = 500;
        public int SNMPRetry = 3;
        public bool isSnmpEnabled = false;
    }

    public class SnmpDiscoveryConfig
    {
        public int ID;
        public string Name = ("Profile");
        public string Type = ("SNMP");
        public string Version = ("3");
        /// <summary>
        /// Unlike SnmpProperties.v3, both sections stay null until a caller assigns them.
        /// </summary>
        public SNMPV3Properties snmpV3Properties;
        public SnmpV1V2Properties snmpV1V2Properties;
    }
}
