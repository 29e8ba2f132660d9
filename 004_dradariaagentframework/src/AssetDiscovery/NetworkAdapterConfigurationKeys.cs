/*
 * Describes the NetworkAdapterConfiguration table's eight columns and keys each row on three
 * columns together: MAC address, IP addresses and adapter type.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class NetworkAdapterConfigurationKeys
    {
        public const string TABLE_NAME = "NetworkAdapterConfiguration";
        
        public const string FIELD_DESCRIPTION = "Description";
        /// <summary>
        /// The column text is the plural IPAddresses, and this column is part of the key.
        /// </summary>
        public const string FIELD_IP_ADDRESS = "IPAddresses";
        public const string FIELD_HOST_NAME = "HostName";
        public const string FIELD_MAC_ADDRESS = "MACAddress";
        public const string FIELD_GATEWAY = "Gateway";
        /// <summary>
        /// The column text is DNSServer, which differs from the constant's name.
        /// </summary>
        public const string FIELD_DNS_DOMAIN = "DNSServer";
        public const string FIELD_DHCP_SERVER = "DHCPServer";
        public const string FIELD_ADAPTERTYPE = "AdapterType";


        /// <summary>
        /// The MAC address column is listed first, ahead of the declaration order.
        /// </summary>
        public static readonly string[] FIELDS = new string[]
        {
           FIELD_MAC_ADDRESS,
            FIELD_IP_ADDRESS,
            FIELD_DESCRIPTION,
            FIELD_HOST_NAME,            
            FIELD_GATEWAY,
            FIELD_DNS_DOMAIN,
             FIELD_DHCP_SERVER,
             FIELD_ADAPTERTYPE
        };
        /// <summary>
        /// This is a three-part compound key, and each part is passed with true.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]{
            new CimKey(FIELD_MAC_ADDRESS, true),
            new CimKey(FIELD_IP_ADDRESS, true),
            new CimKey(FIELD_ADAPTERTYPE, true)
        };
       
    }
}
